/*
 * Code-behind for a pick list dialog. On load it focuses the SNOMED list. While the mouse is over
 * the list or the items grid, that control takes focus and turns Cornsilk, and its earlier
 * background returns when the mouse leaves. Ticking a checkbox makes its bound record the view
 * model's selected item.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using sydeLor.ViewModel.PickList;
using sydeLor.Model;

namespace sydeLor.Views.PickList
{
    /// <summary>
    /// Interaction logic for PickListView.xaml
    /// </summary>
    public partial class PickListView : BaseDialogView
    {
        /// <summary>
        /// One slot shared by both controls, so each leave restores whatever the most recent enter
        /// saved.
        /// </summary>
        Brush _oldColor;
        public PickListView()
        {
            InitializeComponent();
        }
        private PickListViewModel VM
        {
            // Fetched through PickListViewModel.Get() on every access rather than taken from this
            // view's DataContext.
            get { return (PickListViewModel.Get()); }
        }

        void BaseDialogView_Loaded(object sender, RoutedEventArgs e)
        {
            SNOMEDPickList.Focus();
        }

        void SNOMEDPickList_MouseEnter(object sender, MouseEventArgs e)
        {
            SNOMEDPickList.Focus();
            _oldColor = SNOMEDPickList.Background;
            SNOMEDPickList.Background = Brushes.Cornsilk;
        }
        void SNOMEDPickList_MouseLeave(object sender, MouseEventArgs e)
        {
            SNOMEDPickList.Background = _oldColor;
        }

        void PickListItemsGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            PickListItemsGrid.Focus();
            _oldColor = PickListItemsGrid.Background;
            PickListItemsGrid.Background = Brushes.Cornsilk;
        }
        void PickListItemsGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            PickListItemsGrid.Background = _oldColor;
        }
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            // The sender must be a CheckBox whose DataContext is a PickListItemRecord, or this
            // line throws.
            PickListItemRecord dc = (PickListItemRecord)cb.DataContext;
            VM.SelectedPickListItem = dc;
        }
    }
}
