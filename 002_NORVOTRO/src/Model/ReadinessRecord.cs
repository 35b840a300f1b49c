/*
 * Holds one readiness entry as an IEN and a term, both plain strings that stay null until set.
 */
namespace NORVOTRO.Model
{
    public class ReadinessRecord
    {
        private int _ien;
        public int IEN
        {
            get { return _ien; }
            set { _ien = value; }
        }

        private string _term;
        public string Term
        {
            get { return _term; }
            set { _term = value; }
        }
    }
}
