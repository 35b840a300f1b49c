/*
 * Dialog listing allergy issues found for accepting, with OK and Cancel. The constructor fills its
 * list through AllergyRpcCalls.GetAllergyIssues and shows the distinct entries. ProceedWithAccept
 * starts true only when no issues were found; afterwards OK sets it true and Cancel false, and
 * both close the hosting window, so callers read it after the dialog closes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using sydeLor.Service;
using sydeLor.ViewModel.Allergies;
using MSC.VC.Common.Extensions;

namespace sydeLor.Views.Allergies
{
    /// <summary>
    /// Interaction logic for AllergyCheck.xaml
    /// </summary>
    public partial class AllergyCheck : UserControl
    {
        private readonly List<AllergyCheckViewModel> _allergyCheckViewModels = new List<AllergyCheckViewModel>();

        public AllergyCheck()
        {
            InitializeComponent();
            AllergyRpcCalls.GetAllergyIssues(_allergyCheckViewModels);
            // Duplicates are removed by AllergyCheckViewModel's own equality; the lazy query is
            // evaluated by the ListBox.
            var distinct = _allergyCheckViewModels.Distinct();
            this.AllergyIssues.ItemsSource = distinct;
            ProceedWithAccept = (_allergyCheckViewModels.Count == 0);
        }

        //True if problems were found
        public bool HasOrderChecks => _allergyCheckViewModels.Count > 0;
        public bool ProceedWithAccept { get; private set; }

        private void AllergyCheck_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ProceedWithAccept = false;
            CloseWindow();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            ProceedWithAccept = true;
            CloseWindow();

        }

        void CloseWindow()
        {
            var window = Window.GetWindow(this);
            if (window != null)
                window.Close();
        }
    }
}
