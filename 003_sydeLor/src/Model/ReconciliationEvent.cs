/*
 * Holds one stored reconciliation event: when the outside document was stored, its source and
 * image, who was responsible and when allergies, problems and medications were reconciled. It is
 * filled either from separate values or by splitting a caret-delimited M string.
 * ToCdaDocumentRecord then turns it into a document record for display.
 */
using sydeLor.Model.Document;
using MSC.VC.Common;
using System;

namespace sydeLor.Model
{
    public class ReconciliationEvent
    {
        public ReconciliationEvent(string mString)
        {
            FromMString(mString);
        }

        public ReconciliationEvent(string ien, DateTime? dateStored, string source, string responsibleParty, 
            string imageIEN, DateTime? allergyReconciled, DateTime? problemsReconciled, DateTime? medicationsReconciled, string newIEN)
        {
            IEN = ien;
            DateStored = dateStored;
            Source = source;
            ResponsibleParty = responsibleParty;
            ImageIEN = imageIEN;
            AllergyReconciled = allergyReconciled;
            ProblemsReconciled = problemsReconciled;
            MedicationsReconciled = medicationsReconciled;
            NewIEN = newIEN;
        }

        public DateTime? AllergyReconciled { get; set; }
        public DateTime? DateStored { get; set; }
        /// <summary>
        /// Null when DateStored is null.
        /// </summary>
        public string EncounterDate
        {
            get { return DateStored?.ToString("MM/dd/yyyy"); }
        }

        public string IEN { get; set; }
        public string ImageIEN { get; set; }
        public DateTime? MedicationsReconciled { get; set; }
        public string NewIEN { get; set; }
        public DateTime? ProblemsReconciled { get; set; }
        public string ResponsibleParty { get; set; }
        public string Source { get; set; }

        /// <summary>
        /// Reads caret pieces by position: 1 IEN, 2 stored date, 3 source, 5 image IEN, 6 to 8
        /// reconciled dates; piece 4 is skipped. Dates arrive with '@' between date and time, so it
        /// is replaced with a space before Convert.ToDateTime. An empty piece leaves the property
        /// unchanged, and unparseable text throws FormatException.
        /// </summary>
        public void FromMString(string mString)
        {
            IEN = mString.Piece(MFunctions.U);

            var dateStr = mString.Piece(MFunctions.U, 2).Replace('@', ' ').Trim();
            if(!string.IsNullOrEmpty(dateStr))
                DateStored = Convert.ToDateTime(dateStr);

            Source = mString.Piece(MFunctions.U, 3);
            ImageIEN = mString.Piece(MFunctions.U, 5);
            
            dateStr = mString.Piece(MFunctions.U, 6).Replace('@', ' ').Trim();
            if (!string.IsNullOrEmpty(dateStr))
                AllergyReconciled = Convert.ToDateTime(dateStr);

            dateStr = mString.Piece(MFunctions.U, 7).Replace('@', ' ').Trim();
            if (!string.IsNullOrEmpty(dateStr))
                ProblemsReconciled = Convert.ToDateTime(dateStr);

            dateStr = mString.Piece(MFunctions.U, 8).Replace('@', ' ').Trim();
            if (!string.IsNullOrEmpty(dateStr))
                MedicationsReconciled = Convert.ToDateTime(dateStr);

            // With exactly ten pieces, piece 9 is NewIEN and piece 10 the responsible party. With
            // any other count, piece 9 is the responsible party and NewIEN is left as it was.
            if (mString.PieceCount(MFunctions.U) == 10)
            {
                ResponsibleParty = mString.Piece(MFunctions.U, 10);
                NewIEN = mString.Piece(MFunctions.U, 9);
            }
            else
                ResponsibleParty = mString.Piece(MFunctions.U, 9);
            
        }

        /// <summary>
        /// DateStored.Value throws InvalidOperationException when no stored date was set. Class and
        /// ImageIen are always blank, whatever ImageIEN holds.
        /// </summary>
        public CdaDocumentRecord ToCdaDocumentRecord()
        {
            var result = new CdaDocumentRecord
            {
                IEN = IEN,
                Class = "",
                ImageIen = "",
                EncounterDate = EncounterDate,
                ResponsibleParty = ResponsibleParty,
                CreatedDate = DateStored.Value,
                Source = Source,
                Select = false,
                AllergyDateTime = AllergyReconciled,
                ProblemDateTime = ProblemsReconciled,
                MedicationDateTime = MedicationsReconciled,
            };

            return result;
        }

    }
}
