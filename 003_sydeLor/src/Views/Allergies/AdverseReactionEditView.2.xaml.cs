/*
 * Code-behind for an adverse-reaction edit dialog. It sends double-clicks on the symptom lists to
 * the AdverseReactionEditViewModel held in DataContext, keeps the symptom list scrolled to its
 * selection and records scroll extremes. Adding and removing a symptom each check the view model's
 * Can method first, so the view model decides whether the move is allowed. Closing goes through
 * the hosting Window.
 */
namespace sydeLor.Views.Allergies
{
    using System;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using sydeLor.ViewModel.Allergies;
    using FENLEVEL.Chameleon.Views.Dialogs;

    /// <summary>
    /// Interaction logic for AdverseReactionEditView.xaml
    /// </summary>
    public partial class AdverseReactionEditView : BaseDialogView
    {
        /// <summary>
        /// Largest vertical offset reported by the symptom list's scroll viewer; it only grows, so
        /// offsets 3, 10, 4 leave it at 10.
        /// </summary>
        private double _maxOffset;
        private double _verticalChange;


        /// <summary>
        /// Initializes a new instance of the <see cref="AdverseReactionEditView"/> class.
        /// </summary>
        public AdverseReactionEditView()
        {
            InitializeComponent();
        }

        private void AddSymptom_Click(object sender, MouseButtonEventArgs e)
        {
            // Requires DataContext to be an AdverseReactionEditViewModel, because the as-cast
            // yields null for any other type.
            AdverseReactionEditViewModel vm = DataContext as AdverseReactionEditViewModel;
            // ReSharper disable once PossibleNullReferenceException
            if (vm.CanAddPatientSymptom()) vm.PatientSymptomAdd();
        }

        private void RemoveSymptom_Click(object sender, MouseButtonEventArgs e)
        {
            AdverseReactionEditViewModel vm = DataContext as AdverseReactionEditViewModel;
            // ReSharper disable once PossibleNullReferenceException
            if (vm.CanRemovePatientSymptom()) vm.PatientSymptomRemove();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        private void CloseWindow()
        {
            Window parentWindow = Window.GetWindow(this);
            if (parentWindow != null) parentWindow.Close();
        }

        private void LstSymptoms_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lstSymptoms = (ListBox)sender;
            object selectedValue = lstSymptoms.SelectedItem;
            // SelectedItem is null when the selection is cleared, so scrolling is skipped then.
            if (selectedValue != null) lstSymptoms.ScrollIntoView(selectedValue);
        }

        private void LstSymptoms_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            AdverseReactionEditViewModel viewModel = DataContext as AdverseReactionEditViewModel;

            _maxOffset = Math.Max(_maxOffset, e.VerticalOffset);
            // Keeps only the largest single change, so upward scrolls, whose change is negative,
            // never lower it.
            _verticalChange = Math.Max(_verticalChange, e.VerticalChange);
        }
    }
}
