/*
 * Code-behind for a quick-pick manager dialog that only loads its XAML layout, an empty grid,
 * adding no logic to BaseDialogView.
 */
using System.Windows;
using System.Windows.Controls;
using sydeLor.ViewModel;
using sydeLor.ViewModel.PickList;

namespace sydeLor.Views.PickList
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
    }
}
