/*
 * Code-behind for a dialog on BaseDialogView; the constructor only loads its XAML content via
 * InitializeComponent.
 */
namespace sydeLor.Views
{
    /// <summary>
    /// Interaction logic for InvalidOrderActionView.xaml
    /// </summary>
    public partial class InvalidOrderActionView : BaseDialogView
    {
        public InvalidOrderActionView()
        {
            InitializeComponent();
        }
    }
}
