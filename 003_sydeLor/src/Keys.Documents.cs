/*
 * Groups the strings for fetching, showing and saving clinical documents: template IDs,
 * fetch-service type names and XML fragments, section heading texts, and file extensions. All are
 * static string fields on nested classes of the partial Keys class, so they are read at run time
 * rather than compiled in as constants. Several groups repeat the same name in a different case,
 * or with and without a leading dot. Which member is right depends on how the text being compared
 * is written.
 */
using sydeLor.Model.Allergies;

namespace sydeLor
{
	public partial class Keys
	{
		public static class CcdaTemplates
		{
			public static string AllergyTemplateId = "2.16.840.1.113883.10.20.22.2.6.1";
			public static string ObservationTemplateId = "2.16.840.1.113883.10.20.22.4.7";
			public static string ActTemplateId = "2.16.840.1.113883.10.20.22.4.30";
			public static string ReactionObservationTemplateId = "2.16.840.1.113883.10.20.22.4.9";
		}

		public static class FetchService
		{
			public static string TypeIndex = "CCD-SUMMARY^CCD|110";
			public static string Pdf = "PDF";
			public static string Img = "IMG";
			public static string Abs = "ABS";
			public static string Htm = "HTM";
			public static string Xml = "XML";
			/// <summary>
			/// Same text as the last part of CcdaXmlTags.Footer.
			/// </summary>
			public static string ClinicalDocumentEnd = "</ClinicalDocument>";
			public static string XmlHeader = "<?xml version=\"1.0\"?>";
			public static string CdaStyleSheet = "<?xml-stylesheet type=\"text/xsl\" href=\"CDA.xsl\"?>";
			public static string CcdStyleSheet = "<?xml-stylesheet type=\"text/xsl\" href=\"CCD.xsl\"?>";
			public static string CcrStyleSheet = "<?xml-stylesheet type=\"text/xsl\" href=\"CCR.xsl\"?>";
			public static string CdaXsdDocType = "xsi:schemaLocation=\"urn:hl7-org:v3 CDA.xsd\"";
			public static string CcdXsdDocType = "xsi:schemaLocation=\"urn:hl7-org:v3 C32_CDA.xsd\"";
			public static string CcrXsdDocType = "xsi:schemaLocation=\"urn:astm-org:CCR CCRV1.xsd\"";
			/// <summary>
			/// SchemaLocation is the prefix of each full XsdDocType string, and XmlStyleSheet is
			/// the prefix of each StyleSheet string. A search for either one therefore finds any of
			/// its three variants.
			/// </summary>
			public static string SchemaLocation = "xsi:schemaLocation";
			public static string XmlStyleSheet = "<?xml-stylesheet";
			/// <summary>
			/// The lower-case XSD and XSL names below match the mixed-case names inside the full
			/// strings above only after lower-casing. For example, 'cda.xsl' matches 'CDA.xsl' in
			/// CdaStyleSheet only in that way.
			/// </summary>
			public static string CDA_XSD = "cda.xsd";
			public static string CCD_XSD = "c32_cda.xsd";
			public static string CCR_XSD = "ccrv1.xsd";
			public static string CdaStyleSheetType = "cda.xsl";
			public static string CcdStyleSheetType = "ccd.xsl";
			public static string CcrStyleSheetType = "ccr.xsl";
			public static string SpanEnd = "</span>";
			public static string DivEnd = "</div>";
			public static string DivStart = "<div>";
			public static string SpanClassNa = "<span class=\"na\">";
			public static string SpanClassS = "<span class=\"s\">";
			public static string SpanClassC = "<span class=\"c\">";
			public static string FetchServiceProgId = "ISI_Fetch_Service.ISI_Fetch";
			public static string CCDA = "CCDA";
			public static string CCD = "CCD";
			public static string CCR = "CCR";
			public static string PDFResponsibleParty = "External Responsible Party";
			public static string PDFSource = "External Organization";
			public static string FilterInternalCcdaType = "ImgDesc=CLIN";
		}

		/// <summary>
		/// These are upper-case heading texts that match the link text in CcdaXslAAnchors, except
		/// functional status, which appears there as 'Functional Status'. The last two entries are
		/// in mixed case.
		/// </summary>
		public static class CcdaSectionText
		{
			public static string AdvanceDirectives = "ADVANCE DIRECTIVES";
			public static string AllergiesAdverseReactionsAlerts = "ALLERGIES, ADVERSE REACTIONS, ALERTS";
			public static string Assessment = "ASSESSMENT";
			public static string Encounters = "ENCOUNTERS";
			public static string FamilyHistory = "FAMILY HISTORY";
			public static string FunctionalStatus = "FUNCTIONAL STATUS";
			public static string Immunizations = "IMMUNIZATIONS";
			public static string InterventionsProvided = "INTERVENTIONS PROVIDED";
			public static string MedicalEquipment = "MEDICAL EQUIPMENT";
			public static string Medications = "MEDICATIONS";
			public static string InsuranceProviders = "INSURANCE PROVIDERS";
			public static string PlanOfCare = "PLAN OF CARE";
			public static string Problems = "PROBLEMS";
			public static string Procedures = "PROCEDURES";
			public static string Results = "RESULTS";
			public static string SocialHistory = "SOCIAL HISTORY";
			public static string VitalSigns = "VITAL SIGNS";
			public static string Medication_Section = "Medication Section";
			public static string Problem_Section = "Problem Section";

		}

		public static class SaveAsFileExtenstions
		{
			public static string Pdf = "pdf";
			public static string Xml = "xml";
			/// <summary>
			/// File-dialog filter made of description|pattern pairs. XML is listed first, so filter
			/// index 1 selects XML and index 2 selects PDF.
			/// </summary>
			public static string Filter = "XML File (.xml)|*.xml|PDF Image (.pdf)|*.pdf";
		}

		/// <summary>
		/// Unlike SaveAsFileExtenstions, these extensions include the leading dot.
		/// </summary>
		public static class FileExtenstions
		{
			public static string Pdf = ".pdf";
			/// <summary>
			/// This is a URL fragment, so it goes after the file path, as in
			/// 'report.pdf#toolbar=0&amp;navpanes=0&amp;statusbar=0&amp;messages=0'.
			/// </summary>
			public static string PdfNoToolBar = "#toolbar=0&navpanes=0&statusbar=0&messages=0";
			public static string Xml = ".xml";
		}
	}
}
