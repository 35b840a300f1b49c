/*
 * Parses one delimited posting record into an IEN, acronym, category, modifier and entry date,
 * reading fields by position with MFunctions.Piece on MFunctions.U. The record constructor parses
 * at once, and the empty one leaves all fields unset.
 */
namespace sydeLor.Model
{
    using MSC.VC.Common;
    using System;

    public class PatientPostingsModel
    {
        private string _Ien;
        private string _Acronym;
        private string _Category;
        private string _Modifier;
        private string _EntryDate;

        public PatientPostingsModel()
        {

        }

        public PatientPostingsModel(string Record)
        {
            FromRecord(Record);
        }

        public string Ien
        {
            get { return this._Ien; }
            set { this._Ien = value; }
        }

        public string Acronym
        {
            get { return this._Acronym; }
            set { this._Acronym = value; }
        }

        public string Category
        {
            get { return this._Category; }
            set { this._Category = value; }
        }

        public string Modifier
        {
            get { return this._Modifier; }
            set { this._Modifier = value; }
        }

        public string EntryDate
        {
            get { return this._EntryDate; }
            set { this._EntryDate = value; }
        }

        public void FromRecord(string Record)
        {
            // Reset first so that a record without a date piece leaves EntryDate empty rather than
            // holding a value from an earlier parse.
            this.EntryDate = string.Empty;
            this.Ien = MFunctions.Piece(Record, MFunctions.U);
            this.Acronym = MFunctions.Piece(Record, MFunctions.U, 2);
            // With more than three pieces, category, modifier and date come from positions 3, 4
            // and 5. With exactly three, position 3 is the date, and Category and Modifier keep
            // their prior values.
            if (MFunctions.PieceCount(Record, MFunctions.U) > 3)
            {
                Category = MFunctions.Piece(Record, MFunctions.U, 3);
                this.Modifier = MFunctions.Piece(Record, MFunctions.U, 4);
                this.EntryDate = MFunctions.Piece(Record, MFunctions.U, 5);
            }
            else
            {
                if (MFunctions.PieceCount(Record, MFunctions.U) > 2)
                    this.EntryDate = MFunctions.Piece(Record, MFunctions.U, 3);
            }

            if (!string.IsNullOrEmpty(this.EntryDate))
                this.EntryDate = DateFunctions.FMDateToDate(Convert.ToDouble(this.EntryDate)).ToString("MMM dd,yy");
        }
    }
}
