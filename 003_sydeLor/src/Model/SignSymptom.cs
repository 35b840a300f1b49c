/*
 * Holds a sign or symptom's IEN, name and a selectable flag for lists.
 */
namespace sydeLor.Model
{
    public class SignSymptom
    {
        private string myIEN;
        private string myName;
        private bool _isSelectable;

        public string IEN
        {
            get { return myIEN; }
            set { myIEN = value; }
        }

        public string Name
        {
            get { return myName; }
            set { myName = value; }
        }

        public bool IsSelectable
        {
            get { return _isSelectable; }
            set { _isSelectable = value; }
        }

        /// <summary>The choice that maps a document's symptom to none of the patient's (it is left out).</summary>
        public static SignSymptom NoEquivalent()
        {
            return new SignSymptom { IEN = "0", Name = "<No Equivalent>", IsSelectable = true };
        }

        public override string ToString()
        {
            // Lists show the name; when Name is null, the type name from object.ToString appears
            // instead.
            return Name ?? base.ToString();
        }
    }
}
