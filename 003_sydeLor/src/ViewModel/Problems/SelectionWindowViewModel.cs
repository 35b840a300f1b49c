/*
 * Holds an observable collection of ProblemUnitInfo, created empty in the constructor, for a
 * selection window to fill.
 */
using NORVOTRO.Model;
using System.Collections.ObjectModel;
namespace sydeLor.ViewModel.Problems {
    public class SelectionWindowViewModel {
        public ObservableCollection<ProblemUnitInfo> FilterableOwners;

        public SelectionWindowViewModel() {
            FilterableOwners = new ObservableCollection<ProblemUnitInfo>();
        }
    }
}
