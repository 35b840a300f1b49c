/*
 * The yes/no confirmation dialog; its view model supplies the texts, the optional comment and the answer.
 */
using NORVOTRO.Base;

namespace NORVOTRO.View
{
    /// <summary>
    /// Interaction logic for ConfirmDialogView.xaml
    /// </summary>
    public partial class ConfirmDialogView : BaseDialogView
    {
        public ConfirmDialogView()
        {
            InitializeComponent();
        }
    }
}
