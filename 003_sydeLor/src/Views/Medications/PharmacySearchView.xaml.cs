/*
 * Code-behind for a pharmacy search dialog that loads its XAML and keeps a typed reference to its
 * current data context.
 */
using System.Windows;
using System.Windows.Controls;
using sydeLor.ViewModel.Medications;

namespace sydeLor.Views.Medications
{
    public partial class PharmacySearchView : BaseDialogView
    {
        private PharmacySearchViewModel _viewModel;

        public PharmacySearchView()
        {
            InitializeComponent();

            // Runs on every DataContext change; the field becomes null whenever the new context is
            // not a PharmacySearchViewModel.
            DataContextChanged += (o, e) =>
            {
                _viewModel = e.NewValue as PharmacySearchViewModel;
            };
        }
    }
}
