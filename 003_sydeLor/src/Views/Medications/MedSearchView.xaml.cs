/*
 * Code-behind for the medication search dialog, with focus starting in the search box. Keys typed
 * there can move the result list's selection by one or ten items, and double-clicking a result
 * closes the dialog through the view model's CloseCommand.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using sydeLor.ViewModel;

namespace sydeLor.Views.Medications
{
    public partial class MedSearchView : BaseDialogView
    {
        public MedSearchView()
        {
            InitializeComponent();
            txtMedSearch.Focus();
        }

        private void BaseDialogView_Loaded(object sender, RoutedEventArgs e)
        {
            // Any prefilled search text is selected on load, so typing replaces it.
            if (!string.IsNullOrEmpty(txtMedSearch.Text))
            {
                //Put caret at end of string.
                txtMedSearch.CaretIndex = txtMedSearch.Text.Length;
                // Reselect whatever was in the search box (whatever maybe the current med.)
                txtMedSearch.SelectAll();
            }
        }

        private void ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is MedSearchViewModel vm) vm.CloseCommand.Execute(null);
        }

        private void txtMedSearch_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // With nothing selected every key goes to the text box, so arrow and page keys start
            // working only once a result is selected.
            if (listSearchResults.SelectedIndex == -1) {e.Handled = false; return;}

            if (e.Key == Key.Down)
            {
                if (listSearchResults.SelectedIndex != listSearchResults.Items.Count - 1)
                    listSearchResults.SelectedIndex += 1;
            }
            else if (e.Key == Key.Up)
            {
                if (listSearchResults.SelectedIndex != 0)
                    listSearchResults.SelectedIndex -= 1;
            }
            else if (e.Key == Key.PageDown)
            {
                //press pagedown to scroll down 10 items
                listSearchResults.SelectedIndex
                    = Math.Min(listSearchResults.Items.Count - 1, listSearchResults.SelectedIndex + 10);
            }
            else if (e.Key == Key.PageUp)
            {
                //press pageup to scroll up 10 items
                listSearchResults.SelectedIndex
                    = Math.Max(0, listSearchResults.SelectedIndex - 10);
            }
            else
            {
                e.Handled = false;
                return;
            }

            // Keeps the new selection visible, then marks the key handled so the caret in the text
            // box does not move.
            listSearchResults.ScrollIntoView(listSearchResults.SelectedItem);
            e.Handled = true;
        }
    }
}
