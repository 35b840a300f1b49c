/*
 * Shows, by section, the reconciled items that could not be saved after signing
 * (AcceptErrorsViewModel.Execute).
 */
namespace sydeLor.Views
{
    public partial class AcceptErrorsView : BaseDialogView
    {
        public AcceptErrorsView()
        {
            InitializeComponent();
        }
    }
}
