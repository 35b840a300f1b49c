/*
 * Takes new provider text for a purpose of visit.
 */
using NORVOTRO.Base;

namespace NORVOTRO.View
{
    /// <summary>
    /// Interaction logic for AddProviderTextView.xaml
    /// </summary>
    public partial class AddProviderTextView : BaseDialogView
    {
        public AddProviderTextView()
        {
            InitializeComponent();
        }
    }
}
