/*
 * Code-behind for a discontinue dialog that only loads its XAML layout, a single DataGrid, adding
 * nothing else.
 */
using System.Windows.Controls;
using sydeLor.ViewModel.Medications;

namespace sydeLor.Views.Medications
{
    /// <summary>
    /// Interaction logic for DiscontinueView.xaml
    /// </summary>
    public partial class DiscontinueView : BaseDialogView
    {
        public DiscontinueView()
        {
            InitializeComponent();
        }
    }
}
