using System.Windows;
using sydeLor.ViewModel.Medications;

namespace sydeLor.Views.Medications
{
    /// <summary>
    /// Interaction logic for PharmacySearchView.xaml
    /// </summary>
    public partial class PharmacySearchView
    {

        private PharmacySearchViewModel _viewModel;
        
        public PharmacySearchView()
        {
            InitializeComponent();
            // The "as" cast sets _viewModel to null whenever the new DataContext is not a
            // PharmacySearchViewModel.
            DataContextChanged += (o, e) =>
                {
                    _viewModel = e.NewValue as PharmacySearchViewModel;
                };
        }
    }
}
