/*
 * Code-behind for a dialog with allergies and postings grids stacked in two rows; it only loads
 * the layout.
 */
using System.Windows;
using System.Windows.Controls;
using sydeLor.ViewModel.Medications;

namespace sydeLor.Views.Medications
{
    public partial class PatientPostingsView : BaseDialogView
    {
        public PatientPostingsView()
        {
            InitializeComponent();
        }
    }
}
