/*
 * The details dialog of a reconciliation section (ReconcilableBase.ShowSelectedDetails): the
 * chosen rows of the patient's record beside the chosen rows of the incoming document, each with
 * its details, and the section's row commands; its view model is the section's DetailsViewModel.
 */
namespace sydeLor.Views
{
    public partial class DetailsView : BaseDialogView
    {
        public DetailsView()
        {
            InitializeComponent();
        }
    }
}
