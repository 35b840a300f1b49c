/*
 * Shows a message and reports OK or Cancel.
 */
using NORVOTRO.Base;

namespace NORVOTRO.View
{
    /// <summary>
    /// Interaction logic for OKCancelMessageView.xaml
    /// </summary>
    public partial class OKCancelMessageView : BaseDialogView
    {
        public OKCancelMessageView()
        {
            InitializeComponent();
        }
    }
}
