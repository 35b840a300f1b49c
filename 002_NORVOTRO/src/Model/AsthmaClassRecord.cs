/*
 * Pairs a VAsthmaIEN with a classification string; the constructor sets both to empty strings, so
 * neither is null unless a caller later assigns null.
 */
namespace NORVOTRO.Model
{
    public class AsthmaClassRecord
    {
        private int _vAsthmaIEN;
        public int VAsthmaIEN
        {
            get { return _vAsthmaIEN; }
            set { _vAsthmaIEN = value; }
        }

        private string _classification;
        public string Classification
        {
            get { return _classification; }
            set { _classification = value; }
        }

        public AsthmaClassRecord()
        {
            VAsthmaIEN = 0;
            Classification = "";
        }
    }
}
