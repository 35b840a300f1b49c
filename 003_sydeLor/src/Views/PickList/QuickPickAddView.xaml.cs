/*
 * Code-behind for a quick-pick add dialog that only loads its XAML layout, an empty grid, adding
 * nothing to BaseDialogView.
 */
using System.Windows;
using sydeLor.ViewModel;
using sydeLor.ViewModel.PickList;

namespace sydeLor.Views.PickList
{
    /// <summary>
    /// Interaction logic for QuickPickAddView.xaml
    /// </summary>
    public partial class QuickPickAddView : BaseDialogView
    {
        public QuickPickAddView()
        {
            InitializeComponent();
        }
    }
}
