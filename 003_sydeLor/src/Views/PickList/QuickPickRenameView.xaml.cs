/*
 * Code-behind for a quick-pick rename dialog that only loads its XAML layout, an empty grid,
 * adding nothing to BaseDialogView.
 */
using System.Windows;
using sydeLor.ViewModel;
using sydeLor.ViewModel.PickList;

namespace sydeLor.Views.PickList
{
    /// <summary>
    /// Interaction logic for QuickPickRenameView.xaml
    /// </summary>
    public partial class QuickPickRenameView : BaseDialogView
    {
        public QuickPickRenameView()
        {
            InitializeComponent();
        }
    }
}
