/*
 * Holds a clinical indicator's narrative, origin, ICD and SNOMED codes and its problem IEN, and
 * builds display text from the narrative and ICD code.
 */
using System;

namespace sydeLor.Model
{
    public class ClinicalIndicator
    {
        private string _narrativeText;
        private string _origin;
        private string _icdCode;
        private string _snomedCode;
        private string _problemIen;

        public string NarrativeText
        {
            get { return _narrativeText; }
            set { _narrativeText = value; }
        }

        public string Origin
        {
            get { return _origin; }
            set { _origin = value; }
        }

        public string ICDCode
        {
            get { return _icdCode; }
            set { _icdCode = value; }
        }

        public string SNOMEDCode
        {
            get { return _snomedCode; }
            set { _snomedCode = value; }
        }

        public string ProblemIen
        {
            get { return _problemIen; }
            set { _problemIen = value; }
        }

        public string DisplayText
        {
            get
            {
                // TrimEnd with an empty array strips trailing whitespace. For example, "Cough "
                // with ICDCode "A1" gives "Cough | A1", and with no ICD code gives just "Cough".
                // NarrativeText must be non-null here.
                return NarrativeText.TrimEnd(new char[] { }) + (String.IsNullOrEmpty(ICDCode) ? "" : " | " + ICDCode);
            }
        }

        public override string ToString()
        {
            return NarrativeText ?? base.ToString();
        }
    }
}
