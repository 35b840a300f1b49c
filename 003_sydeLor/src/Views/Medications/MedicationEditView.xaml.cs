/*
 * Code-behind for the medication edit dialog that gives each dose, route and schedule text box
 * type-ahead completion against a view-model list, with a paired list box kept in step. Typing
 * runs handleTextChange, which finds the best name match, writes it into the box with the untyped
 * tail selected, scrolls the list to it and stores it on the Medication. Up and Down in a box move
 * the paired list's selection, and picking in a list copies the name into the box. All these paths
 * share the _ignoreTextChanges flag so that programmatic text and selection changes do not trigger
 * each other. Losing focus settles the box on a concrete value, and each OP/OU pair writes to the
 * same Medication property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using sydeLor.Model.Medications;
using sydeLor.ViewModel.Medications;
using MSC.VC.Common.Extensions;

namespace sydeLor.Views.Medications
{
    public partial class MedicationEditView : BaseDialogView
    {
        /// <summary>
        /// Re-entrancy guard; while true, TextChanged only does exact-match highlighting and list
        /// SelectionChanged handlers leave the text boxes alone.
        /// </summary>
        private bool _ignoreTextChanges = false;
        /// <summary>
        /// Cached from DataContextChanged; null when the context is not a MedicationViewModel.
        /// </summary>
        private MedicationViewModel _viewModel;

        public MedicationEditView()
        {
            InitializeComponent();
            DataContextChanged += (o, e) => _viewModel = e.NewValue as MedicationViewModel;
            // Only the OP dosage box gets a paste hook.
            DataObject.AddPastingHandler( txtMedDosageOP, txtMedDosageOP_OnPaste);
            txtMedName.Focus();
        }

        private void ComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var combo = (ComboBox) sender;
            // Opens the drop-down as soon as the combo gains focus, so its options are visible
            // without a click.
            combo.IsDropDownOpen = true;
        }

        /// <summary>
        /// An exact case-insensitive name match wins over a prefix match; otherwise the first item
        /// in list order whose name starts with the text is returned. Example: with ["Oral rinse",
        /// "Oral"], "oral" returns "Oral" but "ora" returns "Oral rinse". A null list gives
        /// default(T).
        /// </summary>
        private T FindVmItemStartingWith<T>(string startsWith, Func<IEnumerable<T>> getItems, Func<T, string> getNameOfItem)
        {
            var items = getItems();
            if (items == null) return default(T);

            var exactEqual = items.FirstOrDefault(x => getNameOfItem(x).EqualsI(startsWith));
            return exactEqual != null ? exactEqual : items.FirstOrDefault(x => getNameOfItem(x).StartsWithI(startsWith));
        }

        private void handleTextChange<T>(TextBox tb, Func<IEnumerable<T>> getVmItems, Func<T, String> getItemName,
            Func<T> getVmItem, Action<T> setVmItem,
            TextChangedEventArgs e, ListBox relatedList)
        {
            // Takes the no-completion path when the guard is set, there is no Medication, or every
            // change removed characters and none added them. A null e, as from paste, counts as an
            // insertion.
            var isBackspaceOrDelete =
                _ignoreTextChanges
                || _viewModel?.Medication == null
                || (e != null && e.Changes.Any(x => x.RemovedLength > 0) && !e.Changes.Any(x => x.AddedLength > 0));

            //check if edited text exactly equals an option text.
            if (isBackspaceOrDelete)
            {
                // On deletion the text is not extended, because that would put back the characters
                // just removed; only an exact match is shown and scrolled to.
                var exactCaseInsensitiveMatch = (getVmItems() ?? Enumerable.Empty<T>()).FirstOrDefault(x => getItemName(x).EqualsI(tb.Text));
                if (exactCaseInsensitiveMatch != null)
                {
                    // The match is the same length as the typed text, so this only swaps in the
                    // item's own casing and leaves an empty selection.
                    SetTextboxAsMaybeSearchHit(tb, getItemName(exactCaseInsensitiveMatch));
                    relatedList.ScrollIntoView(exactCaseInsensitiveMatch);
                }
                return;
            }

            try
            {
                // Set before the box is rewritten so the TextChanged raised by that rewrite, and
                // any list selection change, does not run a second completion.
                _ignoreTextChanges = true;

                // Example: typing "asp" with "Aspirin" in the list turns the box into "Aspirin"
                // with "irin" selected, so the next keystroke overwrites the suggestion.
                var prevVmItem = FindVmItemStartingWith( tb.Text, getVmItems, getItemName);
                if (prevVmItem != null)
                {
                    SetTextboxAsMaybeSearchHit(tb, getItemName(prevVmItem));
                    relatedList.ScrollIntoView(prevVmItem);
                }

                var vmItem = getVmItem();
                // When nothing matches, this stores default(T), clearing the Medication property
                // until the text matches again.
                if (!Equals(prevVmItem, vmItem)) setVmItem(prevVmItem);
            }
            finally
            {
                _ignoreTextChanges = false;
            }
        }

        /// <summary>
        /// Returns true only for Up and Down so the caller marks just those keys handled, and every
        /// other key reaches the text box.
        /// </summary>
        private bool handleUpDownSelection(TextBox textReceiver, ListBox target, Key k)
        {
            try
            {
                // Keeps the text written by setSelectionToItemAtOffset from being autocompleted
                // and stops the list's SelectionChanged handler from writing it a second time.
                _ignoreTextChanges = true;

                if (k == Key.Up) setSelectionToItemAtOffset(textReceiver, target, -1);
                else if (k == Key.Down) setSelectionToItemAtOffset(textReceiver, target, 1);
                else return false;

                return true;
            }
            finally
            {
                _ignoreTextChanges = false;
            }
        }

        private void lstMedDosageOP_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_ignoreTextChanges) return;
            // A list pick made by the user is copied into the box; that text change then runs
            // completion normally, since the guard is off.
            txtMedDosageOP.Text = ((ListBox) sender).SelectedValue?.ToString();
        }

        private void lstMedDosageOU_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_ignoreTextChanges) return;
            txtMedDosageOU.Text = ((ListBox) sender).SelectedValue?.ToString();
        }

        private void lstMedRouteOP_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_ignoreTextChanges) return;
            txtMedRouteOP.Text = ((ListBox) sender).SelectedValue?.ToString();
        }

        private void lstMedRouteOU_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_ignoreTextChanges) return;
            txtMedRouteOU.Text = ((ListBox) sender).SelectedValue?.ToString();
        }

        private void lstMedSchedOP_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_ignoreTextChanges) return;
            txtMedSchedOP.Text = ((ListBox) sender).SelectedValue?.ToString();
        }

        private void lstMedSchedOU_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_ignoreTextChanges) return;
            txtMedSchedOU.Text = ((ListBox) sender).SelectedValue?.ToString();
        }

        private void setSelectionToItemAtOffset(TextBox sender, ListBox lst, int offset)
        {
            // With no selection (-1), Down moves to item 0 and Up does nothing; moves past either
            // end are ignored.
            var newIdx = lst.SelectedIndex + offset;
            if (newIdx <= -1) return;
            if (newIdx >= lst.Items.Count) return;

            lst.SelectedIndex = newIdx;
            sender.Text = lst.SelectedValue?.ToString();
            // The caret goes to the end so further typing appends to the chosen name.
            sender.CaretIndex = sender.Text.Length;
        }

        /// <summary>
        /// Puts potentialHit in the box, leaving the caret after the originally typed characters
        /// and selecting the rest. The guard's previous value is restored, not cleared, so a caller
        /// that had already set it stays protected.
        /// </summary>
        private void SetTextboxAsMaybeSearchHit(TextBox tb, string potentialHit)
        {
            var wasIgnoring = _ignoreTextChanges;
            try
            {
                _ignoreTextChanges = true;
                // Only the length of the old text is used, as the caret and selection start.
                var orgLen = tb.Text;

                tb.Text = potentialHit;
                tb.CaretIndex = orgLen.Length;
                tb.SelectionStart = orgLen.Length;
                tb.SelectionLength = potentialHit.Length - orgLen.Length;
            }
            finally
            {
                _ignoreTextChanges = wasIgnoring;
            }
        }

        private void SIGViewer_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {
            // True for a scroll event of type Last or one that reaches the bar's maximum; any other
            // scroll event resets it to false.
            var scrollBar = e.OriginalSource as System.Windows.Controls.Primitives.ScrollBar;
            _viewModel.HasSeenItAll = e.ScrollEventType == System.Windows.Controls.Primitives.ScrollEventType.Last
                || (scrollBar != null && e.NewValue >= scrollBar.Maximum);
        }

        private void txtDosageOP_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = handleUpDownSelection((TextBox) sender, lstMedDosageOP, e.Key);
        }

        private void txtDosageOU_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = handleUpDownSelection((TextBox) sender, lstMedDosageOU, e.Key);
        }

        private void txtMedDosageOP_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = (TextBox) sender;
            // Whatever FindOrAddDoseByName returns for the typed text becomes the dose.
            if (_viewModel?.Medication != null) _viewModel.Medication.Dosage = _viewModel.FindOrAddDoseByName(tb.Text);
        }

        private void txtMedDosageOP_OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // Runs the completion with no change details, so the insertion path is taken.
            txtMedDosageOP_TextChanged(sender, null);
        }

        private void txtMedDosageOP_TextChanged(object sender, TextChangedEventArgs e)
        {
            handleTextChange((TextBox) sender, 
                () => _viewModel?.Dosages,
                x => x.Name,
                () => _viewModel.Medication.Dosage,
                x => _viewModel.Medication.Dosage = x, e, lstMedDosageOP);
        }

        private void txtMedDosageOU_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = (TextBox) sender;
            if (_viewModel?.Medication != null) _viewModel.Medication.Dosage = _viewModel.FindOrAddDoseByName(tb.Text);
        }

        private void txtMedDosageOU_TextChanged(object sender, TextChangedEventArgs e)
        {
            handleTextChange((TextBox) sender, 
                () => _viewModel?.Dosages, 
                x => x.Name, 
                () => _viewModel.Medication.Dosage, 
                x => _viewModel.Medication.Dosage = x, e, lstMedDosageOU);
        }

        private void txtMedRouteOP_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = (TextBox) sender;
            // An exact case-insensitive route name is taken; otherwise the current route is kept.
            var route = _viewModel?.Routes?.FirstOrDefault(x => x.Name.EqualsI(tb.Text)) ?? _viewModel?.Medication?.Route;
            if (route != null)
            {
                if(_viewModel.Medication != null) _viewModel.Medication.Route = route;
            }

            // Rewrites the box to the chosen route's own name, or empties it when there is none.
            tb.Text = route?.Name;
        }

        private void txtMedRouteOP_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = handleUpDownSelection((TextBox) sender, lstMedRouteOP, e.Key);
        }

        private void txtMedRouteOP_TextChanged(object sender, TextChangedEventArgs e)
        {
            handleTextChange((TextBox) sender,
                () => _viewModel?.Routes,
                x => x.Name,
                () => _viewModel.Medication.Route,
                x => _viewModel.Medication.Route = x, e, lstMedRouteOP);
        }

        private void txtMedRouteOU_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = (TextBox) sender;
            var route = _viewModel?.Routes?.FirstOrDefault(x => x.Name.EqualsI(tb.Text)) ?? _viewModel?.Medication?.Route;
            if (route != null)
            {
                if(_viewModel.Medication != null) _viewModel.Medication.Route = route;
            }

            tb.Text = route?.Name;
        }

        private void txtMedRouteOU_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = handleUpDownSelection((TextBox) sender, lstMedRouteOU, e.Key);
        }

        private void txtMedRouteOU_TextChanged(object sender, TextChangedEventArgs e)
        {
            handleTextChange((TextBox) sender,
                () => _viewModel?.Routes,
                x => x.Name,
                () => _viewModel.Medication.Route,
                x => _viewModel.Medication.Route = x, e, lstMedRouteOU);
        }

        private void txtMedSchedOP_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = (TextBox) sender;
            // Same rule as routes: an exact name match, otherwise the schedule already on the
            // Medication.
            var schedule = _viewModel?.Schedules?.FirstOrDefault(x => x.Name.EqualsI(tb.Text)) ?? _viewModel?.Medication?.Schedule;
            if (schedule != null)
            {
                if(_viewModel.Medication != null) _viewModel.Medication.Schedule = schedule;
            }

            // Normalises the box to the schedule's name, or empties it when no schedule is set.
            tb.Text = schedule?.Name;
        }

        private void txtMedSchedOP_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = handleUpDownSelection((TextBox) sender, lstMedSchedOP, e.Key);
        }

        private void txtMedSchedOP_TextChanged(object sender, TextChangedEventArgs e)
        {
            handleTextChange((TextBox) sender, 
                () => _viewModel?.Schedules, 
                x => x.Name, 
                () => _viewModel.Medication.Schedule, 
                x => _viewModel.Medication.Schedule = x, e, lstMedSchedOP);
        }

        /// <summary>
        /// Same settling as the OP schedule box, writing the same Medication.Schedule.
        /// </summary>
        private void txtMedSchedOU_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = (TextBox) sender;
            var schedule = _viewModel?.Schedules?.FirstOrDefault(x => x.Name.EqualsI(tb.Text)) ?? _viewModel?.Medication?.Schedule;
            if (schedule != null)
            {
                if(_viewModel.Medication != null) _viewModel.Medication.Schedule = schedule;
            }

            tb.Text = schedule?.Name;
        }

        private void txtMedSchedOU_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = handleUpDownSelection((TextBox) sender, lstMedSchedOU, e.Key);
        }

        private void txtMedSchedOU_TextChanged(object sender, TextChangedEventArgs e)
        {
            handleTextChange((TextBox) sender, 
                () => _viewModel?.Schedules, 
                x => x.Name, 
                () => _viewModel.Medication.Schedule, 
                x => _viewModel.Medication.Schedule = x, e, lstMedSchedOU);
        }
    }
}
