/*
 * Code-behind for a dialog with two lists: an upper ListView and a lower ListBox whose items show
 * as checkboxes. On load, focus goes to the upper list. Hovering either list focuses it and turns
 * its background Cornsilk, and leaving restores the saved brush. Checking an item stores it as the
 * selected item of the view model from PickListViewModel.Get().
 */
using System.Windows;
using System.Windows.Controls;
using sydeLor.Model;
using System.Windows.Media;
using System.Windows.Input;
using sydeLor.ViewModel.PickList;

namespace sydeLor.Views.PickList
{
    /// <summary>
    /// Interaction logic for PickListView.xaml
    /// </summary>
    public partial class PickListView : BaseDialogView
    {
        /// <summary>
        /// Background saved on mouse entry; both lists share it, so it holds the brush of whichever
        /// list was entered last.
        /// </summary>
        Brush _oldColor;

        private PickListViewModel VM
        {
            get
            {
                return PickListViewModel.Get();
            }
        }

        public PickListView()
        {
            InitializeComponent();
        }

        private void BaseDialogView_Loaded(object sender, RoutedEventArgs e)
        {
            this.SNOMEDPickList.Focus();
        }

        /// <summary>
        /// Wired to the Checked event, so only checking an item sets the selection; the cast
        /// expects every list item to be a PickListItemRecord.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox CheckBox1 = sender as CheckBox;
            object Record1 = CheckBox1.DataContext;
            VM.SelectedPickListItem = (PickListItemRecord)Record1;
        }

        private void PickListItemsGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            this.PickListItemsGrid.Focus();
            _oldColor = (Brush)this.PickListItemsGrid.Background;
            this.PickListItemsGrid.Background = Brushes.Cornsilk;
        }

        private void PickListItemsGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            this.PickListItemsGrid.Background = this._oldColor;
        }

        private void SNOMEDPickList_MouseEnter(object sender, MouseEventArgs e)
        {
            this.SNOMEDPickList.Focus();
            _oldColor = (Brush)this.SNOMEDPickList.Background;
            this.SNOMEDPickList.Background = Brushes.Cornsilk;
        }

        private void SNOMEDPickList_MouseLeave(object sender, MouseEventArgs e)
        {
            this.SNOMEDPickList.Background = this._oldColor;
        }
    }
}
