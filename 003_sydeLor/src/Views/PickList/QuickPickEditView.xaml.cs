/*
 * Code-behind for a quick-pick edit dialog that only loads its XAML layout, a single DataGrid,
 * adding no logic to BaseDialogView.
 */
using System.Windows;
using System.Windows.Controls;
using sydeLor.ViewModel;
using sydeLor.ViewModel.PickList;

namespace sydeLor.Views.PickList
{
    /// <summary>
    /// Interaction logic for QuickPickEditView.xaml
    /// </summary>
    public partial class QuickPickEditView : BaseDialogView
    {
        public QuickPickEditView()
        {
            InitializeComponent();
        }
    }
}
