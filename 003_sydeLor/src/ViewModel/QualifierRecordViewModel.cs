/*
 * Wraps a QualifierRecord for binding. Every property reads and writes straight through to the
 * wrapped record, so changes made in the view land on that same object and are seen by anyone else
 * holding it. Only the Term and IsSelected setters raise change notifications.
 */
using System;
using NORVOTRO.Model;
using CDACommon.ViewModel;


namespace sydeLor.ViewModel
{
    public class QualifierRecordViewModel : BaseViewModel
    {
        private QualifierRecord _qualifierRecord;

        public QualifierRecord QualRecord
        {
            get { return _qualifierRecord; }
            set { _qualifierRecord = value; }
        }

        /// <summary>
        /// qr must not be null, since every property dereferences QualRecord without a check.
        /// </summary>
        public QualifierRecordViewModel(QualifierRecord qr)
        {
            QualRecord = qr;
        }

        public String Term
        {
            get { return QualRecord.Term; }
            // Raises the Term and IsSelected notifications, so bindings on either re-read after a
            // term edit.
            set { QualRecord.Term = value;
            NotifyPropertyChanged("Term");
            NotifyPropertyChanged("IsSelected");
            }
        }

        public String Type
        {
            get { return QualRecord.Type; }
            // This setter and the ones after it (all but IsSelected) raise no notification, so a
            // bound view does not refresh when they change.
            set { QualRecord.Type = value; }
        }

        public int IEN
        {
            get { return QualRecord.IEN; }
            set { QualRecord.IEN = value; }
        }

        public String SNOMEDConceptID
        {
            get { return QualRecord.SNOMEDConceptID; }
            set { QualRecord.SNOMEDConceptID = value; }
        }

        public String SNOMEDDescID
        {
            get { return QualRecord.SNOMEDDescID; }
            set { QualRecord.SNOMEDDescID = value; }
        }

        public String EnteredBy
        {
            get { return QualRecord.EnteredBy; }
            set { QualRecord.EnteredBy = value; }
        }

        public String EnteredDate
        {
            get { return QualRecord.EnteredDate; }
            set { QualRecord.EnteredDate = value; }
        }

        public String Delete
        {
            get { return QualRecord.Delete; }
            set { QualRecord.Delete = value; }
        }



        public bool IsSelected
        {
            get { return QualRecord.IsSelected; }
            set
            {
                QualRecord.IsSelected = value;
                NotifyPropertyChanged("IsSelected");
             }
        }
    }
}
