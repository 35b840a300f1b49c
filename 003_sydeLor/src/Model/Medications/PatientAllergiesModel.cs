/*
 * Parses one allergy record split on MFunctions.U. Piece 1 is the IEN and piece 2 the causative
 * agent. Pieces 3 and 4, when present, hold severity and symptoms.
 */
#region

using MSC.VC.Common;

#endregion

namespace sydeLor.Model.Medications
{
    public class PatientAllergiesModel
    {
        public string CausativeAgent { get; set; }

        public string IEN { get; set; }

        public string Severity { get; set; }

        public string Symptoms { get; set; }

        public PatientAllergiesModel(string record) { FromRecord(record); }

        public void FromRecord(string record)
        {
            IEN = MFunctions.Piece(record, MFunctions.U);
            CausativeAgent = MFunctions.Piece(record, MFunctions.U, 2);
            // Records with two or fewer pieces stop here, so Severity and Symptoms keep their
            // earlier values, which are null on a new object.
            if (MFunctions.PieceCount(record, MFunctions.U) <= 2) return;
            Severity = MFunctions.Piece(record, MFunctions.U, 3);
            Symptoms = MFunctions.Piece(record, MFunctions.U, 4);
        }
    }
}
