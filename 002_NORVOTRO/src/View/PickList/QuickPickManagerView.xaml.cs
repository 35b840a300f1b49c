/*
 * Manages the items of the quick-pick lists. The grid's selection cannot be bound, so each change
 * of it is handed to the view model, whose delete, group, status and frequency commands work on it.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using NORVOTRO.Base;
using NORVOTRO.Model;
using NORVOTRO.ViewModel.PickList;

namespace NORVOTRO.View.PickList
{
    /// <summary>
    /// Interaction logic for QuickPickManagerView.xaml
    /// </summary>
    public partial class QuickPickManagerView : BaseDialogView
    {
        public QuickPickManagerView()
        {
            InitializeComponent();
        }

        private void ItemsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((QuickPickManagerViewModel)DataContext).SelectedItems = new ObservableCollection<ItemRecord>(ItemsGrid.SelectedItems.Cast<ItemRecord>());
        }
    }
}
