/*
 * Code-behind for the dialog that edits an adverse reaction and its symptoms. On each new
 * AdverseReactionEditViewModel it may focus the search box and binds Return in that box to the
 * view model's allergy search command. Double-clicks on the two symptom lists add or remove a
 * symptom through the view model, each guarded by its Can* check. Selecting a symptom scrolls it
 * into view, and scroll events keep running maximums of offset and change.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using sydeLor.Model;
using sydeLor.ViewModel.Allergies;

namespace sydeLor.Views.Allergies
{
    /// <summary>
    /// Interaction logic for AdverseReactionEditView.xam
    /// </summary>
    public partial class AdverseReactionEditView : BaseDialogView
    {
        public AdverseReactionEditView()
        {
            InitializeComponent();
            DataContextChanged += AdverseReactionEditView_DataContextChanged;
        }

        /// <summary>
        /// Largest vertical offset and vertical change seen in the symptom list; never reset.
        /// </summary>
        double _maxOffset;
        double _verticalChange;

        void AdverseReactionEditView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var vm = e.NewValue as AdverseReactionEditViewModel;
            if (vm == null)
                return;

            // focus from "change allergen" mode
            if (vm.IsNotChange && string.IsNullOrEmpty(vm.SearchText))
                txtSearchBox.Focus();

            var keyBinding = new KeyBinding();
            keyBinding.Key = Key.Return;
            keyBinding.Command = vm.AllergySearchCommand;

            // Return in the search box runs the view model's search command.
            txtSearchBox.InputBindings.Add(keyBinding);
        }

        private void AddSymptom_Click(object sender, MouseButtonEventArgs e)
        {
            var vm = this.DataContext as AdverseReactionEditViewModel;
            if (vm.CanAddPatientSymptom())
                vm.PatientSymptomAdd();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        /// <summary>
        /// Closes the hosting window; does nothing when the view is not in a window.
        /// </summary>
        void CloseWindow()
        {
            var window = Window.GetWindow(this);
            if (window != null)
                window.Close();
        }

        private void LstSymptoms_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var vm = this.DataContext as AdverseReactionEditViewModel;

            _maxOffset = Math.Max(_maxOffset, e.VerticalOffset);
            _verticalChange = Math.Max(_verticalChange, e.VerticalChange);
        }

        private void LstSymptoms_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = (ListBox)sender;
            var selected = list.SelectedItem;

            if(selected != null)
                list.ScrollIntoView(selected);
        }

        private void RemoveSymptom_Click(object sender, MouseButtonEventArgs e)
        {
            var vm = this.DataContext as AdverseReactionEditViewModel;
            if (vm.CanRemovePatientSymptom())
                vm.PatientSymptomRemove();
        }
    }
}
