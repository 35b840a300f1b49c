/*
 * Code-behind for a dialog deriving from BaseDialogView; the constructor only loads its XAML
 * content.
 */
namespace sydeLor.Views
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
