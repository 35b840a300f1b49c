/*
 * Code-behind for an invalid-order-action dialog showing bad orders above good orders in two
 * grids; it only loads the layout.
 */
using System.Windows;
using System.Windows.Controls;
using sydeLor.ViewModel.Medications;

namespace sydeLor.Views.Medications
{
    /// <summary>
    /// Interaction logic for InvalidOrderActionView.xaml
    /// </summary>
    public partial class InvalidOrderActionView : BaseDialogView
    {
        public InvalidOrderActionView()
        {
            InitializeComponent();
        }
    }
}
