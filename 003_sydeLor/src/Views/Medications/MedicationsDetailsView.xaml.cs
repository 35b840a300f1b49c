/*
 * Code-behind for two medication grids: opening a context menu on either one clears the selection
 * in the other, so only the grid under the menu keeps selected rows.
 */
using System.Windows.Controls;

namespace sydeLor.Views.Medications
{
    public partial class MedicationsDetailsView
    {
        public MedicationsDetailsView()
        {
            InitializeComponent();
        }

        private void SourceMedicationsGrid_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            RpmsMedicationDetailsGrid.UnselectAll();
        }

        private void RpmsMedicationsGrid_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            SourceMedicationDetailsGrid.UnselectAll();
        }
    }
}
