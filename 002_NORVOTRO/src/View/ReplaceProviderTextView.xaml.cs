/*
 * Shows a purpose of visit's provider text and takes its replacement.
 */
using NORVOTRO.Base;

namespace NORVOTRO.View
{
    /// <summary>
    /// Interaction logic for ReplaceProviderTextView.xaml
    /// </summary>
    public partial class ReplaceProviderTextView : BaseDialogView
    {
        public ReplaceProviderTextView()
        {
            InitializeComponent();
        }
    }
}
