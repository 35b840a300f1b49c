/*
 * The reconciliation window that CIRCtrl opens for the patient: the incoming documents, and a tab
 * per section (allergies, problems; medications join as their section comes) with the patient's
 * items, the document's and the reconciled result. Everything it shows and does is its view
 * model's, CIRPaneViewModel.
 */
using System.Windows;
using sydeLor.ViewModel;

namespace sydeLor.Views
{
    public partial class CIRPane : Window
    {
        public CIRPane(CIRPaneViewModel viewModel)
        {
            InitializeComponent();
            CirPaneVM = viewModel;
        }

        public CIRPaneViewModel CirPaneVM { get; set; }
    }
}
