/*
 * One purpose of visit (POV) of the encounter, from a BGOVPOV GET row: piece 1 the POV IEN, 5 the
 * ICD, 16 PRIMARY for the primary POV, 20 "asthma IEN;control", 22 the provider text, 24 the
 * problem IEN, 28 the finding flag, 30 the fracture healing ("text|SNOMED concept"); the
 * episodicity is the episode term the row names. ReloadInitialState goes back to the row's values.
 */
using NORVOTRO.Util;

namespace NORVOTRO.Model
{
    public class POVRecord
    {
        private static readonly string[] EpisodicityTerms = { "First episode", "New episode", "Old episode", "Ongoing episode", "Undefined episodicity" };
        private readonly string _row;

        public POVRecord()
        {
            FindingFlag = "";
            SelectedHealing = new HealingRecord("");
            Episodicity = new QualifierRecord();
        }

        public POVRecord(string row) : this()
        {
            _row = row;
            ReloadInitialState();
        }

        public long POVIEN { get; set; }
        public long ProblemIEN { get; set; }
        public string ICD { get; set; }
        public bool IsPrimaryPOV { get; set; }
        public string POVProviderText { get; set; }
        public string EpisodicityTerm { get; set; }
        public QualifierRecord Episodicity { get; set; }
        public string FindingFlag { get; set; }
        public string AsthmaControl { get; set; }
        public int AsthmaIEN { get; set; }
        public HealingRecord SelectedHealing { get; set; }

        /// <summary>The fracture healing entry of the POV; -1 when there is none.</summary>
        public long FractureHealingIEN { get; set; } = -1;

        /// <summary>The problem the POV is for (its IEN).</summary>
        public StringId Problem => new StringId("", ProblemIEN);

        /// <summary>Sets every value again from the row the record was read from; a record made without one keeps its values.</summary>
        public void ReloadInitialState()
        {
            if (_row == null)
                return;
            POVIEN = _row.Piece("^", 1).ToLongDef(0);
            ICD = _row.Piece("^", 5);
            IsPrimaryPOV = _row.Piece("^", 16) == "PRIMARY";
            var asthma = _row.Piece("^", 20);
            AsthmaIEN = asthma.Piece(";", 1).ToIntDef(0);
            AsthmaControl = asthma.Piece(";", 2);
            POVProviderText = _row.Piece("^", 22);
            ProblemIEN = _row.Piece("^", 24).ToLongDef(0);
            FindingFlag = _row.Piece("^", 28);
            SelectedHealing = new HealingRecord(_row.Piece("^", 30));
            EpisodicityTerm = "";
            foreach (var term in EpisodicityTerms)
            {
                if (_row.Contains(term))
                {
                    EpisodicityTerm = term;
                    break;
                }
            }
            Episodicity = new QualifierRecord { Type = "E", Term = EpisodicityTerm };
        }
    }
}
