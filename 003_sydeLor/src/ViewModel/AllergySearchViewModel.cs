/*
 * Holds the state of an allergy search as plain properties: a drug file name, a match count, a
 * parent, the matched allergy texts, the nature-of-reaction choices and allergy info strings. Each
 * property only reads or writes its backing field. Nothing keeps NumMatches in step with
 * AllergyMatches, and each list stays null until a caller assigns one.
 */
using System.Collections.Generic;
using sydeLor.Model.Allergies;

namespace sydeLor.ViewModel
{
    public class AllergySearchViewModel
    {
        private string _drugFile;
        private int _numMatches;
        private string _parent;
        private List<string> _allergyMatches;
        private List<ReactionType> _natureOfReactions;
        private List<string> _allergyInfoString;

        public string DrugFile
        {
            get { return _drugFile; }
            set { _drugFile = value; }
        }

        public int NumMatches
        {
            get { return _numMatches; }
            set { _numMatches = value; }
        }

        public string Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        public List<string> AllergyMatches
        {
            get { return _allergyMatches; }
            set { _allergyMatches = value; }
        }

        public List<ReactionType> NatureOfReactions
        {
            get { return _natureOfReactions; }
            set { _natureOfReactions = value; }
        }

        public List<string> AllergyInfoString
        {
            get { return _allergyInfoString; }
            set { _allergyInfoString = value; }
        }


    }
}
