/*
 * Wraps a QualifierRecord for binding, with every property reading and writing straight through to
 * the wrapped record, so the view model keeps no copy of its own. Only IsSelected and Term raise
 * change notifications, so bound controls refresh for those two and for no other property.
 */
using NORVOTRO.Model;
using ViewModelCore = CDACommon.ViewModel.BaseViewModel;
namespace sydeLor.ViewModel.Problems {
    public class QualifierRecordViewModel : ViewModelCore {
        public QualifierRecord QualRecord { get; set; }
        /// <summary>
        /// The record is kept by reference, so edits through this view model land on the caller's
        /// object; a null record makes every getter and setter throw.
        /// </summary>
        public QualifierRecordViewModel(QualifierRecord qr) {
            QualRecord = qr;
        }
        public string Delete {
            get {
                return QualRecord.Delete; 
            }
            set {
                QualRecord.Delete = value;
            }
        }
        public string EnteredBy {
            get {
                return QualRecord.EnteredBy;
            }
            set {
                QualRecord.EnteredBy = value;
            }
        }
        public string EnteredDate {
            get {
                return QualRecord.EnteredDate; 
            }
            set {
                QualRecord.EnteredDate = value;
            }
        }
        public int IEN {
            get {
                return QualRecord.IEN; 
            }
            set {
                QualRecord.IEN = value;
            }
        }
        /// <summary>
        /// Raises a notification, unlike Delete, IEN and the other plain pass-through properties,
        /// so a bound check box follows changes made in code.
        /// </summary>
        public bool IsSelected { 
            get {
                return QualRecord.IsSelected; 
            }
            set {
                QualRecord.IsSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }
        public string SNOMEDConceptID {
            get {
                return QualRecord.SNOMEDConceptID;
            }
            set {
                QualRecord.SNOMEDConceptID = value;
            }
        }
        public string SNOMEDDescID {
            get {
                return QualRecord.SNOMEDDescID; 
            }
            set {
                QualRecord.SNOMEDDescID = value;
            }
        }
        /// <summary>
        /// Raises a notification so a displayed or sorted term updates when it is changed in code.
        /// </summary>
        public string Term {
            get {
                return QualRecord.Term; 
            }
            set {
                QualRecord.Term = value;
                NotifyPropertyChanged("Term");
            }
        }
        public string Type {
            get {
                return QualRecord.Type;
            }
            set {
                QualRecord.Type = value;
            }
        }
    }
}
