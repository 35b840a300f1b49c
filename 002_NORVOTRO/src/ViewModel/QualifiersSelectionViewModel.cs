/*
 * Backs a qualifier picker dialog. Assigning QualifierRecords wraps the list in a new
 * CollectionViewSource and turns search on for long lists; setting SearchFilter attaches a term
 * filter and refreshes that view. Close reports null to CloseCallback, and Save reports the list;
 * the owner must set CloseCallback for either to have an effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORVOTRO.Base;
using NORVOTRO.Model;
using NORVOTRO.Interface.ViewModel;
using System.Windows.Input;
using System.Windows.Data;
using NORVOTRO.ViewModel;

namespace NORVOTRO.ViewModel
{
    public class QualifiersSelectionViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        private List<QualifierRecord> _qualifierRecords;
        private string _searchFilter;
        private bool _enableSearch;
        public Action<List<QualifierRecord>> CloseCallback { get; set; }

        public CollectionViewSource FilteredQualifierRecords { get; set; }

        public List<QualifierRecord> QualifierRecords
        {
            get { return _qualifierRecords; }
            set { 
                _qualifierRecords = value;
                // Each assignment builds a new view source over the list, so any earlier filter is
                // dropped. Search turns on only above 30 records: 30 leave it off, 31 turn it on.
                FilteredQualifierRecords = new CollectionViewSource() { Source = _qualifierRecords };
                EnableSearch = _qualifierRecords.Count > 30;
            }
        }

        public string SearchFilter
        {
            get { return _searchFilter; }
            set
            {
                _searchFilter = value;
                // The handler is attached only for non-empty text, but the view is refreshed
                // either way. Once attached, empty text passes every record, since every string
                // contains the empty string.
                if (!string.IsNullOrEmpty(SearchFilter))
                    AddFilter();
                FilteredQualifierRecords.View.Refresh(); 
            }
        }

        public bool EnableSearch
        {
            get { return _enableSearch; }
            set
            {
                _enableSearch = value;
                NotifyPropertyChanged("EnableSearch");
            }
        }

        void AddFilter()
        {
            // Removing before adding keeps a single handler attached however often the text
            // changes.
            FilteredQualifierRecords.Filter -= Filter;
            FilteredQualifierRecords.Filter += Filter;
        }

        private void Filter(object sender, FilterEventArgs e)
        {
            QualifierRecord p = e.Item as QualifierRecord;

            // Non-record items are rejected and records with a null Term pass; all others need
            // Term to contain the text, matched case-sensitively.
            if (p == null)
                e.Accepted = false;
            else if (p.Term != null && !p.Term.Contains(SearchFilter))
                e.Accepted = false;
        }

        public bool IsClosing { get; private set; }

        public ICommand CloseCommand
        {
            get
            {

                return GetCommand("CloseCommand", _ =>
                {
                    IsClosing = true;
                    if (CloseCallback != null)
                    {
                        // Close reports null rather than a list.
                        CloseCallback(null);
                    }
                }, _ => true);
            }
        }

        public ICommand SaveCommand
        {
            get
            {

                return GetCommand("SaveCommand", _ =>
                {

                    if (CloseCallback != null)
                    {
                        // Save hands back the whole QualifierRecords list, not just the filtered
                        // view.
                        CloseCallback(QualifierRecords);
                    }
                }, _ => true);
            }
        }
    }
}
