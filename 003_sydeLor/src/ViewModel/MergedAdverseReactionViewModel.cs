/*
 * Display record for one adverse reaction, laid out as label and value pairs. Each fixed label
 * comes from Keys.AdverseReactionVmTitles, while the values, the Title and the drug label are set
 * by the caller.
 */
using sydeLor.Util;

namespace sydeLor.ViewModel
{
    public class MergedAdverseReactionViewModel
    {
        private string _drugTitle;
        public string Title { get; set; }
        public string TypeOfAllergy { get; set; }
        public string TypeOfAllergyTitle { get { return Keys.AdverseReactionVmTitles.TypeOfAllergy; } }
        /// <summary>
        /// Unlike the other labels, the drug label is a settable value with no default, so it stays
        /// null until assigned.
        /// </summary>
        public string DrugTitle { get { return _drugTitle; } set { _drugTitle = value; } }
        public string Drug { get; set; }
        public string ReactionTitle { get { return Keys.AdverseReactionVmTitles.Reaction; } }
        public string Reaction { get; set; }
        public string SeverityTitle { get { return Keys.AdverseReactionVmTitles.Severity; } }
        public string Severity { get; set; }
        public string MedicationInformationTitle { get { return Keys.AdverseReactionVmTitles.MedicationInformation; } }
        public string MedicationInformation { get; set; }
        public string RouteOfAdministrationTitle { get { return Keys.AdverseReactionVmTitles.RouteOfAdministration; } }
        public string RouteOfAdministration { get; set; }
        public string ProductFormTitle { get { return Keys.AdverseReactionVmTitles.ProductForm; } }
        public string ProductForm { get; set; }
        public string NarrativeTitle { get { return Keys.AdverseReactionVmTitles.Narrative; } }
        public string Narrative { get; set; }
        public string SigTitle { get { return Keys.AdverseReactionVmTitles.Sig; } }
        public string Sig { get; set; }
    }
}
