/*
 * Backs a qualifier picker. Setting QualifierRecords wraps the list in a collection view sorted by
 * Term and turns on search when there are more than 30 records. A non-empty SearchFilter attaches
 * a filter that hides records whose Term lacks that text, then refreshes the view. Save hands the
 * whole list back through CloseCallback, and the records' IsSelected flags carry the choice. Close
 * passes null and sets IsClosing, so the receiver tells save from cancel by checking for null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Linq.Expressions;
using System.ComponentModel;
using sydeLor.Model.Problems;
using System.Windows.Data;

namespace sydeLor.ViewModel.Problems
{
    public class QualifiersSelectionViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        private List<QualifierRecord> _qualifierRecords;
        private string _searchFilter;
        private bool _enableSearch;

        public System.Action<List<QualifierRecord>> CloseCallback { get; set; }

        public CollectionViewSource FilteredQualifierRecords { get; set; }


        public List<QualifierRecord> QualifierRecords
        {
            get { return _qualifierRecords; }
            set
            {
                _qualifierRecords = value;
                // A new view source is built on each assignment, so a filter handler attached to
                // an earlier source is not carried over. No change notice is raised for
                // FilteredQualifierRecords, so QualifierRecords should be set before a view reads
                // it.
                FilteredQualifierRecords = new CollectionViewSource
                {
                    Source = _qualifierRecords
                };
                FilteredQualifierRecords.SortDescriptions.Clear();
                FilteredQualifierRecords.SortDescriptions.Add(new SortDescription("Term", ListSortDirection.Ascending));

                // Worked example: 31 records turns search on and 30 turns it off. A null list
                // throws here on Count.
                EnableSearch = _qualifierRecords.Count > 30;
            }
        }

        public string SearchFilter
        {
            get { return _searchFilter; }
            set
            {
                _searchFilter = value;

                // Once attached, the handler stays even after the filter is cleared. An empty
                // filter then lets every record through, since every string contains the empty
                // string.
                if (!String.IsNullOrEmpty(SearchFilter))
                    AddFilter();

                // Refresh reruns the filter over every item. It throws if QualifierRecords was
                // never set, because FilteredQualifierRecords is still null.
                FilteredQualifierRecords.View.Refresh();
            }
        }

        private void AddFilter()
        {
            // Removing before adding keeps exactly one subscription, since both delegates wrap the
            // same method on the same instance. Without the removal, each keystroke would add
            // another handler and the filter would run repeatedly per item.
            FilteredQualifierRecords.Filter -= new FilterEventHandler(Filter);
            FilteredQualifierRecords.Filter += new FilterEventHandler(Filter);
        }

        /// <summary>
        /// An item stays accepted unless rejected here, so records with a null Term always show.
        /// Contains is case-sensitive: with the filter "pain", "Chest pain" shows and "Pain,
        /// chronic" is hidden.
        /// </summary>
        private void Filter(object sender, FilterEventArgs e)
        {
            QualifierRecord qr = e.Item as QualifierRecord;
            if (qr == null)
                e.Accepted = false;
            else if (qr.Term != null && !qr.Term.Contains(SearchFilter))
                e.Accepted = false;
        }

        public bool EnableSearch
        {
            get { return _enableSearch; }
            set { _enableSearch = value; NotifyPropertyChanged("EnableSearch"); }
        }

        public bool IsClosing { get; private set; }
        public ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand",
                  (_) =>
                  {
                      // IsClosing is set before the callback runs, so the callback can already see
                      // that the dialog is closing.
                      IsClosing = true;

                      if (CloseCallback != null)
                      {
                          CloseCallback(null);
                      }

                  },
                  (_) => true
                  );
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                return GetCommand("SaveCommand",
                  (_) =>
                  {
                      if (CloseCallback != null)
                      {
                          // The full list is passed, not only the chosen records; the receiver
                          // must read IsSelected on each one.
                          CloseCallback(QualifierRecords);
                      }
                  },
                  (_) => true
                  );
            }
        }


    }
}
