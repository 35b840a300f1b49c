/*
 * Code-behind for a dispense-drug selection dialog that only loads its XAML layout, an empty grid,
 * adding no logic.
 */
using System.Windows;
using System.Windows.Controls;
using sydeLor.ViewModel.Medications;

namespace sydeLor.Views.Medications
{
    /// <summary>
    /// Interaction logic for SelectDispenseDrugView.xaml
    /// </summary>
    public partial class SelectDispenseDrugView : BaseDialogView
    {
        public SelectDispenseDrugView()
        {
            InitializeComponent();
        }
    }
}
