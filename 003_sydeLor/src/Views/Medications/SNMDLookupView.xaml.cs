/*
 * Code-behind for a lookup dialog that only loads its XAML layout, an empty grid, adding nothing
 * to BaseDialogView.
 */
using System.Windows;
using System.Windows.Controls;
using sydeLor.ViewModel.Medications;

namespace sydeLor.Views.Medications
{
    /// <summary>
    /// Interaction logic for SNMDLookupView.xaml
    /// </summary>
    public partial class SNMDLookupView : BaseDialogView
    {
        public SNMDLookupView()
        {
            InitializeComponent();
        }
    }
}
