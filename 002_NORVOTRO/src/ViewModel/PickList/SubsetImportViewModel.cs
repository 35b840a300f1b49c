/*
 * Backs a dialog that imports a pick-list subset as a new pick list. The constructor loads the
 * available subset names from PickListRepos.GetSubSets("PICK") and keeps the existing pick lists
 * so that names can be checked against them. Choosing a subset proposes a NewName, and every
 * NewName change recomputes Warning. Save hands the subset and name to CloseCallback, and Close
 * passes (null, null). The owner therefore tells a cancel from a save by the null arguments.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;

namespace NORVOTRO.ViewModel.PickList
{
    internal class SubsetImportViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        public System.Action<string, string> CloseCallback { get; set; }

        public SubsetImportViewModel(ObservableCollection<PickListRecord> pickLists)
        {
            Subsets = PickListRepos.GetSubSets("PICK");
            _pickLists = pickLists;
        }

        private ObservableCollection<string> _subsets;

        /// <summary>
        /// Read-only snapshot reference used only for the name-collision check in NewName; it is
        /// never modified here.
        /// </summary>
        private readonly ObservableCollection<PickListRecord> _pickLists;

        /// <summary>
        ///     PickList Subsets
        /// </summary>
        public ObservableCollection<string> Subsets
        {
            get => _subsets;
            set
            {
                _subsets = value;
                NotifyPropertyChanged("Subsets");
            }
        }

        private string _selectedSubset;
        public string SelectedSubset
        {
            get => _selectedSubset;
            set
            {
                _selectedSubset = value;
                // Proposes a name with the first five characters dropped when the name starts with
                // PICK in any case followed by a separator, e.g. "Pick Cardiology" gives "Cardiology",
                // while "Cardiology" is kept whole. Assigning NewName here also runs its duplicate
                // check before SelectedSubset is announced.
                NewName = _selectedSubset != null && _selectedSubset.Length > 4 && _selectedSubset.ToUpper().StartsWith("PICK") && !char.IsLetterOrDigit(_selectedSubset[4]) ? _selectedSubset.Substring(5) : _selectedSubset;
                NotifyPropertyChanged("SelectedSubset");
            }
        }

        private string _newName;
        /// <summary>
        /// New PickList name
        /// </summary>
        public string NewName
        {
            get => _newName;
            set
            {
                _newName = value;
                // A name counts as taken if an existing record text equals it exactly or equals it
                // followed by " *". For example, "ABC" matches both "ABC" and "ABC *". Comparison
                // is case-sensitive.
                if (_pickLists.Any(pl => pl.Record.Str == _newName || pl.Record.Str == NewName + " *"))
                    Warning = "Name already exists and will add new items or previously deleted items.";
                else Warning = "";
                NotifyPropertyChanged("NewName");
            }
        }

        private string _warning;
        /// <summary>
        /// Warning message
        /// </summary>
        public string Warning
        {
            get => _warning;
            set
            {
                _warning = value;
                NotifyPropertyChanged("Warning");
            }
        }

        /// <summary>
        ///     True if CloseCommand invoked
        /// </summary>
        public bool IsClosing { get; private set; }

        /// <summary>
        ///     Cancel editing
        /// </summary>
        public ICommand CloseCommand =>
            GetCommand("CloseCommand",
                _ =>
                {
                    IsClosing = true;
                    CloseCallback?.Invoke(null, null);
                },
                _ => true);

        public ICommand SaveCommand =>
            GetCommand("SaveCommand", _ =>
                {
                    if (CloseCallback != null)
                    {
                        // Warning does not block saving; the command only needs a selected subset
                        // and a non-empty name.
                        CloseCallback(SelectedSubset, NewName);
                    }
                },
                _ => !string.IsNullOrEmpty(SelectedSubset) && !string.IsNullOrEmpty(NewName));
    }
}
