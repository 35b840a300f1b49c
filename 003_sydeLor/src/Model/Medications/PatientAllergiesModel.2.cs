/*
 * Builds an allergy entry from one delimited record string by reading fields by position through
 * MFunctions.Piece; the constructor parses right away.
 */
using FENLEVEL.VC.Common;

namespace sydeLor.Model.Medications
{
   public class PatientAllergiesModel
   {
      public PatientAllergiesModel(string record)
      {
         FromRecord(record);
      }

      public string IEN { get; set; }
      public string CausativeAgent { get; set; }
      public string Severity { get; set; }
      public string Symptoms { get; set; }

      public void FromRecord(string record)
      {
         IEN = MFunctions.Piece(record, MFunctions.U);
         CausativeAgent = MFunctions.Piece(record, MFunctions.U, 2);
         
         // With two or fewer pieces, Severity and Symptoms are not assigned, so they stay null on
         // a new object or keep earlier values if FromRecord is called again.
         if (MFunctions.PieceCount(record, MFunctions.U) > 2)
         {
            Severity = MFunctions.Piece(record, MFunctions.U, 3);
            Symptoms = MFunctions.Piece(record, MFunctions.U, 4);
         }
      }
   }
}
