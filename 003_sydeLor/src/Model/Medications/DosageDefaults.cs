/*
 * Builds the default dose for a medication from either one delimited record or separate name and
 * dosage strings. In both cases the dosage text is split on '&' and handed to Dose. Dose needs at
 * least eight pieces from that split.
 */
using MSC.VC.Common;

namespace sydeLor.Model.Medications
{
    public class DosageDefaults
    {
        public DosageDefaults(string data)
        {
            // Empty data leaves MedicationName and Dosage null; null data throws when Length is
            // read.
            if (data.Length > 0)
            {
                // The name comes from MFunctions.Piece with no position given. The dosage comes
                // from position 4 of the same record.
                this.MedicationName = MFunctions.Piece(data, MFunctions.U);
                string[] dosageParts = MFunctions.Piece(data, MFunctions.U, 4).Split('&');

                Dosage = new Dose(dosageParts);
            }
        }

        public DosageDefaults(string medName, string dosageParts, string unitAlias)
        {
            this.MedicationName = medName;
            // UnitAlias is set after the Dose constructor has filled the eight dosage fields.
            Dosage = new Dose(dosageParts.Split('&')) { UnitAlias = unitAlias };
        }

        public Dose Dosage { get; private set; }

        public string MedicationName { get; private set; }
    }
}
