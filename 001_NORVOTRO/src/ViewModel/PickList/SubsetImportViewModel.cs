/*
 * Backs the dialog that imports a subset into a pick list. It lists the subsets that GetSubSets
 * returns for "PICK" and derives NewName from the chosen subset. It warns when that name matches
 * an existing pick list. On save it hands the subset and name to CloseCallback; on close it hands
 * over two nulls.
 */
namespace NORVOTRO.ViewModel.PickList {
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;
    using Base;
    using Interface.ViewModel;
    using Model;
    using Model.Repository;

    class SubsetImportViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider {
        public Action<string, string> CloseCallback { get; set; }

        private ObservableCollection<string> _subsets;

        /// <summary>
        /// The existing pick lists, which the NewName setter reads for its name check. The
        /// collection is held as given, so later changes to it are seen.
        /// </summary>
        private readonly ObservableCollection<PickListRecord> _pickLists;
        public SubsetImportViewModel (ObservableCollection<PickListRecord> pickLists) {
            Subsets = PickListRepos.GetSubSets ("PICK");
            _pickLists = pickLists;
        }

        private string _selectedSubset;

        public string SelectedSubset {
            get { return _selectedSubset; }
            set {
                _selectedSubset = value;
                // A subset starting with "PICK" in any case and a separator loses its first five
                // characters, the prefix and the separator. "PICK ASTHMA" becomes "ASTHMA".
                NewName = _selectedSubset != null && _selectedSubset.Length > 4 && _selectedSubset.ToUpper ().StartsWith ("PICK") && !char.IsLetterOrDigit (_selectedSubset[4]) ? _selectedSubset.Substring (5) : _selectedSubset;
                // NewName is set first, so its warning is already current when SelectedSubset's
                // notice goes out.
                NotifyPropertyChanged ("SelectedSubset");
            }
        }

        public ObservableCollection<string> Subsets {
            get { return _subsets; }
            set {
                _subsets = value;
                NotifyPropertyChanged ("Subsets");
            }
        }

        private string _newName;

        public string NewName {
            get { return _newName; }
            set {
                _newName = value;

                // A list with the same name, or the same name followed by " *", counts as a match:
                // NewName "ASTHMA" matches a list "ASTHMA *".
                if (_pickLists.Any (pl => pl.Record.Str == _newName || pl.Record.Str == NewName + " *"))
                    Warning = "Name already exists and will add new items or previously deleted items.";
                else
                    Warning = "";

                NotifyPropertyChanged ("NewName");
            }
        }

        private string _warning;

        public string Warning {
            get { return _warning; }
            set {
                _warning = value;
                NotifyPropertyChanged ("Warning");
            }
        }

        public bool IsClosing { get; private set; }
        public ICommand CloseCommand {
            get {
                return GetCommand ("CloseCommand",
                    _ => {
                        IsClosing = true;
                        CloseCallback?.Invoke (null, null);
                    },
                    _ => true);
            }
        }

        public ICommand SaveCommand {
            get {
                // Save needs both a subset and a non-empty name.
                return GetCommand ("SaveCommand",
                    _ => {
                        // NewName has a public setter, so it may no longer be the name derived
                        // from the subset.
                        CloseCallback?.Invoke (SelectedSubset, NewName);
                    },
                    _ => !string.IsNullOrEmpty (SelectedSubset) && !string.IsNullOrEmpty (NewName));
            }
        }
    }
}
