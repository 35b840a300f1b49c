/*
 * Keeps the MedicationViewModel from the DataContext and sets its HasSeenItAll flag when the
 * instructions viewer is scrolled to its end.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using sydeLor.ViewModel.Medications;

namespace sydeLor.Views.Medications
{
    /// <summary>
    /// Interaction logic for MedicationEditView.xaml
    /// </summary>
    public partial class MedicationEditView
    {
        private MedicationViewModel _viewModel;

        public MedicationEditView()
        {
            InitializeComponent();
            DataContextChanged += (o, e) =>
                {
                    _viewModel = e.NewValue as MedicationViewModel;
                };
        }

        private void SIGViewer_Scroll(object sender, ScrollEventArgs e)
        {
            var scrollBar = e.OriginalSource as ScrollBar;
            // Each scroll event overwrites the flag: jumping to the last position or reaching the
            // bar's Maximum sets it true, while scrolling back up sets it false again.
            _viewModel.HasSeenItAll = e.ScrollEventType == ScrollEventType.Last
                || (scrollBar != null && e.NewValue >= scrollBar.Maximum);
        }
    }
}
