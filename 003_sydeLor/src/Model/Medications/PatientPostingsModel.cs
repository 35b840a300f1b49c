/*
 * Parses one posting record split on MFunctions.U into IEN, acronym and, depending on the piece
 * count, category, modifier and entry date. It then turns the date into display text.
 */
#region

using System;
using MSC.VC.Common;

#endregion

namespace sydeLor.Model.Medications
{
    public class PatientPostingsModel
    {
        public string Acronym { get; set; }

        public string Category { get; set; }

        public string EntryDate { get; set; }

        public string Ien { get; set; }

        public string Modifier { get; set; }

        public PatientPostingsModel(string record) { FromRecord(record); }

        public void FromRecord(string record)
        {
            EntryDate = string.Empty;
            Ien = record.Piece(MFunctions.U);
            Acronym = record.Piece(MFunctions.U, 2);
            // With more than three pieces, category, modifier and date are pieces 3 to 5. With
            // exactly three, the date is piece 3 and Category and Modifier are left unchanged.
            // With two or fewer, there is no date.
            if (record.PieceCount(MFunctions.U) > 3)
            {
                Category = record.Piece(MFunctions.U, 3);
                Modifier = record.Piece(MFunctions.U, 4);
                EntryDate = record.Piece(MFunctions.U, 5);
            }
            else
            {
                if (record.PieceCount(MFunctions.U) > 2) EntryDate = record.Piece(MFunctions.U, 3);
            }

            if (!string.IsNullOrEmpty(EntryDate)) EntryDate = DateFunctions.FMDateToDate(Convert.ToDouble(EntryDate)).ToString("MMM dd,yy");
        }
    }
}
