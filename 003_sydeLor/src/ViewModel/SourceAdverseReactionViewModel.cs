/*
 * Presents one adverse reaction record from an outside source for display and selection. Most data
 * fields are plain properties, each paired with a read-only title taken from
 * Keys.AdverseReactionVmTitles, so labels and values bind side by side. Only IsSelected and
 * cdaDocument raise change notifications. LastDate keeps the raw string and formats it on read.
 * CdaImageIen is derived from the attached CDA document.
 */
using System;
using sydeLor.Model;

namespace sydeLor.ViewModel
{
    public class SourceAdverseReactionViewModel : BaseViewModel
    {
        private bool _isSelected = false;
        private string _lastDate;
        private CdaDocumentRecord _cdaDocument = null;

        public string AllergyId { get; set; }
        public string SymptomSnomedCode { get; set; }
        public string Status { get; set; }
        public string EffectiveTime { get; set; }
        public string TypeOfAllergy { get; set; }
        public String TypeOfAllergyTitle
        {
            get
            {
                // Titles have no setter and are read from Keys on every get.
                return Keys.AdverseReactionVmTitles.TypeOfAllergy;
            }
        }

        private string _drugTitle;

        public string DrugTitle
        {
            get { return _drugTitle; }
            set { _drugTitle = value; }
        }

        public string CausativeAgent { get; set; }
        public String ReactionTitle
        {
            get
            {
                return Keys.AdverseReactionVmTitles.Reaction;
            }
        }
        public string Reaction { get; set; }
        public String SeverityTitle
        {
            get
            {
                return Keys.AdverseReactionVmTitles.Severity;
            }
        }
        public string Severity { get; set; }
        public String MedicationInformationTitle
        {
            get
            {
                return Keys.AdverseReactionVmTitles.MedicationInformation;
            }
        }
        public string MedicationInformation { get; set; }
        public String RouteOfAdministrationTitle
        {
            get
            {
                return Keys.AdverseReactionVmTitles.RouteOfAdministration;
            }
        }
        public string RouteOfAdministration { get; set; }
        public String ProductFormTitle
        {
            get
            {
                return Keys.AdverseReactionVmTitles.ProductForm;
            }
        }
        public string ProductForm { get; set; }
        public String NarrativeTitle
        {
            get
            {
                return Keys.AdverseReactionVmTitles.Narrative;
            }
        }
        public string Narrative { get; set; }
        public String SigTitle
        {
            get
            {
                return Keys.AdverseReactionVmTitles.Sig;
            }
        }
        public string Sig { get; set; }
        public string Source { get; set; }
        public string RowDetails { get; set; }
        /// <summary>
        /// Raises a notification on every set, even when the value is unchanged.
        /// </summary>
        public Boolean IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }
        /// <summary>
        /// Stores the raw text and converts it on every read using the current culture.
        /// Convert.ToDateTime returns DateTime.MinValue for null and throws FormatException for
        /// unparsable text. A value that includes a time of day reads back as the date alone, in
        /// short form.
        /// </summary>
        public string LastDate
        {
            set
            {
                _lastDate = value;
            }
            get
            {
                return (Convert.ToDateTime(_lastDate)).ToShortDateString();
            }
        }

        /// <summary>
        /// Empty when no CDA document is attached, otherwise the document's ImageIen.
        /// </summary>
        public string CdaImageIen
        {
            get { return cdaDocument == null ? "" : cdaDocument.ImageIen; }
        }
        public CdaDocumentRecord cdaDocument
        {
            get
            {
                return _cdaDocument;
            }
            // Also notifies CdaImageIen, which is derived from this document, so both bindings
            // refresh together.
            set
            {
                _cdaDocument = value;
                NotifyPropertyChanged("CdaImageIen");
                NotifyPropertyChanged("cdaDocument");
            }
        }
        public string ActionCode { get; set; }

    }
}
