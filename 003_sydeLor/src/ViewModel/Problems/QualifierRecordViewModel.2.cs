/*
 * Wraps one qualifier record for data binding, with every property reading and writing straight
 * through to the wrapped record rather than keeping its own copy. Only Term and IsSelected raise
 * change notices, so a bound view refreshes for those two and not when the other fields are set
 * from code.
 */
namespace sydeLor.ViewModel.Problems
{
    #region Qualifier Record

    public class QualifierRecordViewModel : BaseViewModel
    {
        /// <summary>
        /// The record that every property reads and writes, so changes made here are seen by any
        /// other holder of the same record object.
        /// </summary>
        private Model.Problems.QualifierRecord _qualRecord;

        public Model.Problems.QualifierRecord QualRecord { get => _qualRecord; set => _qualRecord = value; }

        /// <summary>
        /// The record is stored as given; if it is null, the first property read or write throws a
        /// NullReferenceException.
        /// </summary>
        public QualifierRecordViewModel(Model.Problems.QualifierRecord qr)
        {
            QualRecord = qr;
        }

        public string Term
        {
            get { return QualRecord.Term; }
            // Setting Term raises a change notice for Term, so a view bound to
            // Term is told of the new value.
            set { QualRecord.Term = value; NotifyPropertyChanged("Term"); }
        }

        public string Type
        {
            get { return QualRecord.Type; }
            set { QualRecord.Type = value; }
        }

        public string IEN
        {
            get { return QualRecord.IEN; }
            set { QualRecord.IEN = value; }
        }

        public string SNOMEDConceptID
        {
            get { return QualRecord.SNOMEDConceptID; }
            set { QualRecord.SNOMEDConceptID = value; }
        }

        public string SNOMEDDescID
        {
            get { return QualRecord.SNOMEDDescID; }
            set { QualRecord.SNOMEDDescID = value; }
        }

        public string EnteredBy
        {
            get { return QualRecord.EnteredBy; }
            set { QualRecord.EnteredBy = value; }
        }

        public string EnteredDate
        {
            get { return QualRecord.EnteredDate; }
            set { QualRecord.EnteredDate = value; }
        }

        public string Delete
        {
            get { return QualRecord.Delete; }
            set { QualRecord.Delete = value; }
        }

        /// <summary>
        /// Selection state lives on the record itself, so code holding the record list can read
        /// which qualifiers were picked without going through this view model.
        /// </summary>
        public bool IsSelected
        {
            get { return QualRecord.IsSelected; }
            set { QualRecord.IsSelected = value; NotifyPropertyChanged("IsSelected"); }
        }
    }
    #endregion
}
