/*
 * Represents a problem taken from an incoming clinical document, adding source-specific fields
 * such as code system, onset, last date, status and review state to ProblemBase. Most setters
 * store the value and raise a notification under their own name. Selecting the record also marks
 * it reviewed. ToReconciled turns it into a ReconciledProblemRecord through RpmsProblemRecord, and
 * GetRowDetailMap supplies label and value pairs for a details display.
 */
using sydeLor.Model;
using sydeLor.Model.Document;
using sydeLor.Model.Problems;
using System.Collections.Generic;

namespace sydeLor.ViewModel.Problems {
    public class SourceProblemRecord : ProblemBase, ISourceObject {
        /// <summary>
        /// Starts empty, and the StatusText getter also turns null into an empty string, so readers
        /// never get null.
        /// </summary>
        private string _statusText = "";
        private CcdaActions _ccdaAction;
        private CdaDocumentRecord _cdaDocument;
        private string _codeSystemName;
        private string _imageIEN;
        private string _inactiveReason;
        private bool _isActive;
        private string _lastDate;
        private string _lastDateText;
        private string _onset;
        private string _onsetText;
        private string _problemID;
        private bool _reviewed;
        private string _source;
        private string _symptom;
        public CcdaActions CcdaAction {
            get {
                return _ccdaAction;
            }
            set {
                _ccdaAction = value;
                NotifyPropertyChanged("CcdaAction");
            }
        }
        public CdaDocumentRecord CdaDocument {
            get {
                return _cdaDocument;
            }
            set {
                _cdaDocument = value;
                NotifyPropertyChanged("CdaDocument");
            }
        }
        public string CodeSystemName {
            get {
                return _codeSystemName;
            }
            set {
                _codeSystemName = value;
                NotifyPropertyChanged("CodeSystemName");
            }
        }
        public string ImageIEN {
            get {
                return _imageIEN;
            }
            set {
                _imageIEN = value;
                NotifyPropertyChanged("ImageIEN");
            }
        }
        public string InactiveReason {
            get {
                return _inactiveReason;
            }
            set {
                _inactiveReason = value;
                NotifyPropertyChanged("InactiveReason");
            }
        }
        public bool IsActive {
            get {
                return _isActive;
            }
            set {
                _isActive = value;
                NotifyPropertyChanged("IsActive");
            }
        }
        /// <summary>
        /// Selecting sets Reviewed to true, but deselecting leaves Reviewed unchanged, so a record
        /// stays reviewed until Reviewed itself is set back.
        /// </summary>
        public override bool IsSelected {
            get {
                return base.IsSelected;
            }
            set {
                base.IsSelected = value;
                if (value)
                    Reviewed = true;
            }
            
        }
        public string LastDate {
            get {
                return _lastDate;
            }
            set {
                // The chained assignment runs the LastDateText setter first and then stores the
                // same value, so both always hold one value and only LastDateText raises a
                // notification.
                _lastDate = LastDateText = value;
            }
        }
        /// <summary>
        /// The private setter means this can change only through LastDate, which keeps the two in
        /// step.
        /// </summary>
        public string LastDateText {
            get {
                return _lastDateText;
            }
            private set {
                _lastDateText = value;
                NotifyPropertyChanged("LastDateText");
            }
        }
        public string Onset {
            get {
                return _onset;
            }
            set {
                // Like LastDate, this fills OnsetText through its private setter, so only
                // OnsetText notifies and both fields always match.
                _onset = OnsetText = value;
            }
        }
        public string OnsetText {
            get {
                return _onsetText;
            }
            private set {
                _onsetText = value;
                NotifyPropertyChanged("OnsetText");
            }
        }
        public string ProblemID {
            get {
                return _problemID;
            }
            set {
                _problemID = value;
                NotifyPropertyChanged("ProblemID");
            }
        }
        /// <summary>
        /// Besides direct assignment, this is set to true whenever the record is selected.
        /// </summary>
        public bool Reviewed {
            get {
                return _reviewed;
            }
            set {
                _reviewed = value;
                NotifyPropertyChanged("Reviewed");
            }
        }
        public string Source {
            get {
                return _source;
            }
            set {
                _source = value;
                NotifyPropertyChanged("Source");
            }
        }
        public string StatusText {
            get {
                return _statusText ?? "";
            }
            set {
                _statusText = value;
                NotifyPropertyChanged("StatusText");
            }
        }
        public string Symptom {
            get {
                return _symptom;
            }
            set {
                _symptom = value;
                NotifyPropertyChanged("Symptom");
            }
        }
        public ReconciledProblemRecord ToReconciled() {
            // The conversion goes through an RpmsProblemRecord built from this record, and the
            // ReconciledProblemRecord then wraps that intermediate record.
            var rec0 = RpmsProblemRecord.FromSourceRecord(this);
            return new ReconciledProblemRecord(rec0);
        }
        /// <summary>
        /// Each key is a display label and each value is read from the current properties, so
        /// values can be null. ProblemText and SNOMEDConceptID come from ProblemBase, the onset
        /// label draws on OnsetText and the active-period label draws on LastDateText.
        /// </summary>
        protected override Dictionary<string, string> GetRowDetailMap() {
            return new Dictionary<string, string>
            {
                {"Problem ID:",     ProblemID},
                {"Problem:",        ProblemText},
                {"Status:",         StatusText},
                {"Symptom:",        Symptom},
                {"Onset:",          OnsetText},
                {"Active Period:",  LastDateText},
                {"Concept Code:",   SNOMEDConceptID},
                {"Code System:",    CodeSystemName},
                {"Source:",         Source},
                {"Inactive Reason:",InactiveReason}
            };
        }
    }
}
