/*
 * Pairs a country's display name with its two-letter code, both set through the constructor and
 * freely changeable afterwards; no format check is made on the code.
 */
namespace sydeLor.Model.Problems
{
    public class Country
    {
        private string _name;
        private string _twoLetterCode;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string TwoLetterCode
        {
            get { return _twoLetterCode; }
            set { _twoLetterCode = value; }
        }

        public Country(string name, string twoLetterCode)
        {
            Name = name;
            TwoLetterCode = twoLetterCode;
        }
    }
}
