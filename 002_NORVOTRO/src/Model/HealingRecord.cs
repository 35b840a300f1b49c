/*
 * One fracture healing choice of a problem, from a "text|SNOMED concept" pair ("NA/Unk|" is the
 * choice for an unknown healing). Problems group their choices by GroupName so that one is picked.
 */
using NORVOTRO.Base;
using NORVOTRO.Util;

namespace NORVOTRO.Model
{
    public class HealingRecord : BaseModel
    {
        private bool _isSelected;

        public HealingRecord(string pair)
        {
            Description = (pair ?? "").Piece("|", 1);
            SNOMEDConceptID = (pair ?? "").Piece("|", 2);
        }

        public string Description { get; set; }
        public string SNOMEDConceptID { get; set; }
        public string GroupName { get; set; }
        public long ProblemIEN { get; set; }

        /// <summary>The healing's entry on the visit (the POV's FractureHealingIEN points at it).</summary>
        public long HMIEN { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        public override string ToString()
        {
            return Description;
        }
    }
}
