/*
 * An indication with narrative text, codes and an origin. DisplayText trims the narrative and adds
 * " | " plus the ICD code when there is one, so "Pain " with "X1" gives "Pain | X1".
 */
namespace sydeLor.Model.Medications
{
    public class ClinicalIndicator
    {
        public string DisplayText
        {
            get { return this.NarrativeText.TrimEnd() + (string.IsNullOrEmpty(this.ICDCode) ? "" : " | " + ICDCode); }
        }

        public string ICDCode { get; set; }

        public string NarrativeText { get; set; }

        public string Origin { get; set; }

        public string ProblemIen { get; set; }

        public string SNOMEDCode { get; set; }

        public override string ToString()
        {
            // Falls back to the type name when NarrativeText is null.
            return NarrativeText ?? base.ToString();
        }
    }
}
