/*
 * Code-behind for an accept-order dialog that only loads its XAML layout, a single DataGrid,
 * adding nothing else.
 */
using System.Windows.Controls;
using sydeLor.ViewModel.Medications;

namespace sydeLor.Views.Medications
{
    /// <summary>
    /// Interaction logic for AcceptOrderView.xaml
    /// </summary>
    public partial class AcceptOrderView : BaseDialogView
    {
        public AcceptOrderView()
        {
            InitializeComponent();
        }
    }
}
