/*
 * One candidate of a duplicate or laterality check (BGOPROB2 DUPCHK, BGOVPOV1 LATCHK), from a row
 * "problem IEN^action^description^SNOMED concept^SNOMED description ID^ICD^laterality^exact match
 * (1/0)^lateralized (1/0)". Action says what choosing it does (Add, Select/Edit, ...); IEN 0 is a
 * problem not yet on the list. Rows of the laterality check are lateralized equivalents.
 */
using NORVOTRO.Util;

namespace NORVOTRO.Model
{
    public class LatDupRecord
    {
        public LatDupRecord(string row, bool lateralityCheck)
        {
            IEN = row.Piece("^", 1).ToLongDef(0);
            Action = row.Piece("^", 2);
            Desc = row.Piece("^", 3);
            SNOMEDConceptID = row.Piece("^", 4);
            SNOMEDDescID = row.Piece("^", 5);
            ICD = row.Piece("^", 6);
            Laterality = row.Piece("^", 7);
            ExactMatch = row.Piece("^", 8) == "1";
            Lateralized = lateralityCheck || row.Piece("^", 9) == "1";
        }

        public long IEN { get; set; }
        public string Action { get; set; }
        public string Desc { get; set; }
        public string SNOMEDConceptID { get; set; }
        public string SNOMEDDescID { get; set; }
        public string ICD { get; set; }
        public string Laterality { get; set; }
        public bool ExactMatch { get; set; }
        public bool Lateralized { get; set; }

        public override string ToString()
        {
            return Desc;
        }
    }
}
