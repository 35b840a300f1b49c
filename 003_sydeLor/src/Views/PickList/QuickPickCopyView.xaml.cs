/*
 * Code-behind for a quick-pick copy dialog that only loads its XAML layout, an empty grid, adding
 * nothing to BaseDialogView.
 */
using System.Windows;
using sydeLor.ViewModel;
using sydeLor.ViewModel.PickList;

namespace sydeLor.Views.PickList
{
    /// <summary>
    /// Interaction logic for QuickPickCopyView.xaml
    /// </summary>
    public partial class QuickPickCopyView : BaseDialogView
    {
        public QuickPickCopyView()
        {
            InitializeComponent();
        }
    }
}
