/*
 * Carries one qualifier entry as strings (its type, identifiers, term, entry author and date, and
 * a delete marker), plus a selection flag for lists. DeepCopy and Clone both make a memberwise
 * copy, and since every field is a string or a bool, the copy shares no mutable state with the
 * source.
 */
using System;
using NORVOTRO.Base;
using NORVOTRO.Util;

namespace NORVOTRO.Model
{
    public class QualifierRecord : BaseModel, ICloneable
    {
        private String myType;
        private int myIEN;
        private String mySNOMEDConceptID;
        private String mySNOMEDDescID;
        private String myTerm;
        private String myEnteredBy;
        /// <summary>
        /// Kept as text; no date parsing happens here.
        /// </summary>
        private String myEnteredDate;
        private String myDelete;
        private bool amSelected;

        public String Type
        {
            get { return myType; }
            set { myType = value; }
        }

        public int IEN
        {
            get { return myIEN; }
            set { myIEN = value; }
        }

        public String SNOMEDConceptID
        {
            get { return mySNOMEDConceptID; }
            set { mySNOMEDConceptID = value; }
        }

        public String SNOMEDDescID
        {
            get { return mySNOMEDDescID; }
            set { mySNOMEDDescID = value; }
        }

        public String Term
        {
            get { return myTerm; }
            set { myTerm = value; }
        }

        public String EnteredBy
        {
            get { return myEnteredBy; }
            set { myEnteredBy = value; }
        }

        /// <summary>EnteredBy as a number.</summary>
        public int EnteredByIEN
        {
            get { return EnteredBy.ToIntDef(0); }
            set { EnteredBy = value.ToString(); }
        }

        /// <summary>The group of the qualifier's choices (one of a group is picked).</summary>
        public String GroupName { get; set; }

        public QualifierRecord()
        {
        }

        public QualifierRecord(String term, String groupName)
        {
            Term = term;
            GroupName = groupName;
        }

        public String EnteredDate
        {
            get { return myEnteredDate; }
            set { myEnteredDate = value; }
        }

        public String Delete
        {
            get { return myDelete; }
            set { myDelete = value; }
        }

        public bool IsSelected
        {
            get { return amSelected; }
            set
            {
                amSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Returns the same memberwise copy as Clone, typed as QualifierRecord so callers skip the
        /// cast; changing the copy's IsSelected or Term leaves the original untouched.
        /// </summary>
        public QualifierRecord DeepCopy()
        {
            QualifierRecord qualifierRecord = (QualifierRecord)this.MemberwiseClone();
            return qualifierRecord;
        }

        public object Clone()
        {
            object obj = this.MemberwiseClone();

            return obj;
        }
    }
}
