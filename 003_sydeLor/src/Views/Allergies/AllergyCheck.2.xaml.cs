/*
 * Allergy warning control that loads allergy issues when constructed, lists them without
 * duplicates and reports through ProceedWithAccept whether to go on. With no issues,
 * ProceedWithAccept starts true. Otherwise it stays false unless OK is pressed, including when the
 * window is closed another way.
 */
namespace sydeLor.Views.Allergies
{
    using sydeLor.Service;
    using sydeLor.ViewModel.Allergies;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    public partial class AllergyCheck : UserControl
    {
        public bool ProceedWithAccept { get; private set; }
        /// <summary>
        /// Counts every loaded issue, duplicates included, not only the distinct ones shown.
        /// </summary>
        public bool HasOrderChecks { get { return _allergyCheckViewModels.Count > 0; } }
        private readonly AllergyRpcCalls _allergyRpcCalls = AllergyRpcCalls.Get();
        private readonly List<AllergyCheckViewModel> _allergyCheckViewModels = new List<AllergyCheckViewModel>();

        /// <summary>
        /// Initializes a new instance of the AllergyCheck class.
        /// </summary>
        public AllergyCheck()
        {
            this.InitializeComponent();

            _allergyRpcCalls.GetAllergyIssues(ref _allergyCheckViewModels);
            // ReSharper disable once PossibleMultipleEnumeration
            var distinctAllergyChecks = _allergyCheckViewModels.Distinct();
            // Distinct is deferred and uses the default equality comparer for
            // AllergyCheckViewModel; the list box enumerates it when it binds.
            AllergyIssues.ItemsSource = distinctAllergyChecks;
            ProceedWithAccept = _allergyCheckViewModels.Count == 0;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            ProceedWithAccept = true;
            CloseWindow();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ProceedWithAccept = false;
            CloseWindow();
        }

        private void CloseWindow()
        {
            Window parentWindow = Window.GetWindow(this);
            if (parentWindow != null) parentWindow.Close();

            // Pumps pending Windows Forms messages so the close is processed before the handler
            // returns.
            System.Windows.Forms.Application.DoEvents();
        }

        private void AllergyCheck_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
