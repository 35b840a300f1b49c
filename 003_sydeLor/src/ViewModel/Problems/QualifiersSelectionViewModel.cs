/*
 * Backs a dialog for choosing qualifiers: it takes a list of QualifierRecord, exposes it as a
 * sorted and filterable view, and returns the result through CloseCallback. Setting
 * QualifierRecords builds a fresh CollectionViewSource sorted by Term and decides whether search
 * is offered. Setting SearchFilter attaches the filter handler and refreshes the view. Save hands
 * back the whole list, whose records carry their own selection state, while Close hands back null
 * and sets IsClosing.
 */
using sydeLor.Model.Problems;
using MSC.VC.Common.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;

namespace sydeLor.ViewModel.Problems {
    public class QualifiersSelectionViewModel : ViewModelBase, ICloseCommandProvider, ISaveCommandProvider {
        #region Implementation Of ICloseCommandProvider
        public Action<List<QualifierRecord>> CloseCallback { get; set; }

        public ICommand CloseCommand {
            get {
                return 
                    GetCommand(
                        "CloseCommand",
                        _ => {
                            // Set before the callback runs, so anything reached from the callback
                            // already sees the dialog as closing.
                            IsClosing = true;
                            CloseCallback?.Invoke(null);
                        },
                        _ => true
                    );
            }
        }
        public bool IsClosing { get; private set; }
        #endregion
        #region Implementation Of ISaveCommandProvider
        public ICommand SaveCommand {
            get {
                return 
                    GetCommand(
                        "SaveCommand",
                        _ => {
                            // Passes the entire list rather than only selected records; IsClosing
                            // stays false, so a null argument alone marks a cancel.
                            CloseCallback?.Invoke(QualifierRecords);
                        },
                        _ => true
                    );
            }
        }
        #endregion

        private bool _enableSearch;
        private List<QualifierRecord> _qualifierRecords;
        private string _searchFilter;

        public bool EnableSearch {
            get {
                return _enableSearch;
            }
            set {
                _enableSearch = value;
                NotifyPropertyChanged("EnableSearch");
            }
        }
        public CollectionViewSource FilteredQualifierRecords { get; set; }

        public List<QualifierRecord> QualifierRecords {
            get {
                return _qualifierRecords;
            }
            set {
                    _qualifierRecords = value;
                // A new view source replaces the old one each time, so a filter handler attached
                // earlier is not carried over; SearchFilter must not be set before this runs,
                // because FilteredQualifierRecords is still null then.
                FilteredQualifierRecords = new CollectionViewSource() {
                    Source = _qualifierRecords
                };
                FilteredQualifierRecords.SortDescriptions.Clear();
                FilteredQualifierRecords.SortDescriptions.Add(new SortDescription("Term", ListSortDirection.Ascending));
                // More than 30 records turns search on; for example, 31 records enable it and
                // exactly 30 do not.
                EnableSearch = _qualifierRecords.Count > 30 ? true : false;
            }
        }
        public string SearchFilter {
            get {
                return _searchFilter; 
            }
            set {
                _searchFilter = value;
                // When the filter is cleared, the handler stays attached, but Contains with an
                // empty string matches every term, so all records show again after the refresh.
                if (!string.IsNullOrEmpty(SearchFilter))
                    AddFilter();
                FilteredQualifierRecords.View.Refresh();
            }
        }

        private void AddFilter() {
            // Removing first keeps the handler attached at most once, even though this runs on
            // every non-empty filter change.
            FilteredQualifierRecords.Filter -= Filter;
            FilteredQualifierRecords.Filter += Filter;
        }
        /// <summary>
        /// The match is a case-sensitive substring test, so the filter "left" keeps "left arm" but
        /// hides "Left arm". Records with a null Term always pass, items that are not
        /// QualifierRecord are rejected, and every other item keeps the default acceptance.
        /// </summary>
        private void Filter(Object sender, FilterEventArgs e) {
            var qualifierRecord = e.Item as QualifierRecord;
            if (qualifierRecord == null)
                e.Accepted = false;
            else if (qualifierRecord.Term != null && !qualifierRecord.Term.Contains(this.SearchFilter ?? string.Empty))
                e.Accepted = false;
        }
    }
}
