/*
 * Holds the names and text fragments for reading and rebuilding CCDA XML: embedded XSLT resource
 * names, file paths, section codes, element names, raw tags, section banner comments, menu
 * captions and reconciliation action labels. CcdaXmlNodes holds bare element names, while
 * CcdaXmlTags holds literal start and end tags. Both must match the XML's case exactly, because
 * XML names are case-sensitive. ReconciledAction is the only const group here, and it adds the
 * UpdateActions subset.
 */
using System;

namespace sydeLor
{
    public partial class Keys
    {
		/// <summary>
		/// Manifest resource names take the usual dotted form: namespace, folder, then file name.
		/// GetManifestResourceStream matches them case-sensitively, so renaming or moving an XSLT
		/// file means changing its string here.
		/// </summary>
		public static class EmbeddedResourceNames
		{
			public static string CdaXsl = "sydeLor.Resources.CDA.xslt";
			public static string CcrXsl = "sydeLor.Resources.CCR.xslt";
			public static string CcdXsl = "sydeLor.Resources.CCD.xslt";
		}

		public static class XmlFiles
		{
			/// <summary>
			/// Absolute paths written in regular literals, so each backslash is doubled. They point
			/// to fixed files on drive C.
			/// </summary>
			public static string CcdaXmlFile = "c:\\temp\\CCD1.xml";
			public static string CirXmlFile = "c:\\temp\\CIR1.xml";
			public static string CirXmlFile2 = "c:\\temp\\CIR2.xml";
			public static string CirXmlFile3 = "c:\\temp\\CIR3.xml";
		}

		/// <summary>
		/// Has the same member name as XmlFiles.CirXmlFile, but here it is a dotted resource name
		/// rather than a path. Qualify by class when using either one.
		/// </summary>
		public static class XmlFileName
		{
			public static string CirXmlFile = "sydeLor.Resources.CIR.xml";
		}

		public static class CcdaXmlValue
		{
			public static string RxNorm = "RxNorm";
		}

		public static class CcdaXmlSectionCodes
		{
			/// <summary>
			/// Held as text with the hyphen, so they must be compared as strings, not parsed as
			/// numbers.
			/// </summary>
			public static string AdverseReactionCode = "48765-2";
			public static string MedicationsCode = "10160-0";
			public static string ProblemCode = "11450-4";
		}

		public static class CcdaXmlNodes
		{
			//Section Headers
			public static string ClinicalDocument = "ClinicalDocument";
			/// <summary>
			/// Carries the CDA: prefix, so it matches a qualified name only where the document uses
			/// that exact prefix. ClinicalDocument above is the bare form.
			/// </summary>
			public static string CDAClinicalDocument = "CDA:ClinicalDocument";
			/// <summary>
			/// These names follow the XML's camel case exactly, as in structuredBody. A name
			/// changed to Pascal case would match no node.
			/// </summary>
			public static string component = "component";
			public static string structuredBody = "structuredBody";
			public static string section = "section";
			public static string recordTarget = "recordTarget";
			public static string patientRole = "patientRole";
            public static string patient = "patient";
            public static string name = "name";
            public static string given = "given";
            public static string family = "family";
            public static string suffix = "suffix";
            
			//Common Headers
			public static string id = "id";
			public static string title = "title";
			public static string entry = "entry";
			public static string typeCode = "typeCode";
			public static string text = "text";
			public static string list = "list";
			public static string item = "item";
			public static string content = "content";
			public static string table = "table";
			public static string tbody = "tbody";
			public static string thead = "thead";
			public static string tr = "tr";
			public static string td = "td";
			public static string componentOf = "componentOf";
			public static string encompassingEncounter = "encompassingEncounter";
			public static string location = "location";
			public static string healthCareFacility = "healthCareFacility";
			public static string serviceProviderOrganization = "serviceProviderOrganization";
			public static string assignedEntity = "assignedEntity";
			public static string assignedPerson = "assignedPerson";
			public static string responsibleParty = "responsibleParty";
			public static string code = "code";
			public static string displayName = "displayName";
			public static string effectiveTime = "effectiveTime";
			public static string low = "low";
			public static string high = "high";
			public static string value = "value";
			public static string substanceAdministration = "substanceAdministration";
			public static string consumable = "consumable";
			public static string manufacturedProduct = "manufacturedProduct";
			public static string manufacturedMaterial = "manufacturedMaterial";
			public static string originalText = "originalText";
			public static string act = "act";
			public static string entryRelationship = "entryRelationship";
			public static string observation = "observation";
			public static string type = "type";
			public static string codeSystem = "codeSystem";
			public static string codeSystemName = "codeSystemName";
			public static string templateId = "templateId";
			public static string root = "root";
			/// <summary>
			/// '#comment' is the Name that System.Xml reports for comment nodes, so it picks out
			/// comments among child nodes rather than naming an element.
			/// </summary>
			public static string comment = "#comment";
			public static string participant = "participant";
			public static string participantRole = "participantRole";
			public static string playingEntity = "playingEntity";
			public static string SevCode = "SEV";
			public static string routeCode = "routeCode";
			public static string statusCode = "statusCode";
			public static string administrationUnitCode = "administrationUnitCode";
			public static string documentationOf = "documentationOf";
			public static string serviceEvent = "serviceEvent";
			public static string performer = "performer";
			public static string prefix = "prefix";
            public static string EncounterParticipant = "encounterParticipant";
            public static string reference = "reference";
			public static string translation = "translation";
			public static string author = "author";
			public static string assignedAuthor = "assignedAuthor";
			public static string representedOrganization = "representedOrganization";
			public static string softwareName = "softwareName";
			public static string assignedAuthoringDevice = "assignedAuthoringDevice";
		}

		public static class CcdaXmlTags
		{
			public static string StructuredBodyStart = "<structuredBody>";
			public static string StructuredBodyEnd = "</structuredBody>";
			public static string ComponentStart = "<component>";
			public static string ComponentEnd = "</component>";
			public static string SectionStart = "<section>";
			public static string SectionEnd = "</section>";

			/// <summary>
			/// Equals StructuredBodyEnd + ComponentEnd + FetchService.ClinicalDocumentEnd, closing
			/// the innermost element first. So it fits only text whose last open elements are
			/// ClinicalDocument, then component, then structuredBody.
			/// </summary>
			public static string Footer = "</structuredBody></component></ClinicalDocument>";

			//Table
			public static string TitleEnd = "</title>";
			public static string HeadEnd = "</thead>";
			public static string TableEnd = "</table>";
			public static string TextEnd = "</text>";
			/// <summary>
			/// Row and cell tags come in start/end pairs. For title, thead, table and text, only
			/// the closing tag is kept.
			/// </summary>
			public static string TrStart = "<tr>";
			public static string TrEnd = "</tr>";
			public static string TdStart = "<td>";
			public static string TdEnd = "</td>";
		}

		public static class GridElements
		{
			public static string Source = "Source";
			public static string ResponsibleParty = "ResponsibleParty";
			public static string ProviderType = "ProviderType";
		}

		public static class CcdaXmlComponentComments
		{
			/// <summary>
			/// Each banner must be matched character for character, including asterisk counts and
			/// spaces. The counts differ from line to line, and advance directives has no space
			/// before its closing asterisks.
			/// </summary>
			public static string AdvanceDirectives = "<!-- *************************************** ADVANCE DIRECTIVES************************** -->";
			public static string AllergiesAdverseReactionsAlerts = "<!-- ********************************* Allergies, Adverse Reactions, Alerts ****************************** -->";
			public static string Assessment = "<!-- ************************************ ASSESSMENT ************************************ -->";
			public static string Encounters = "<!-- ******************************* ENCOUNTERS ***************************** -->";
			public static string FamilyHistory = "<!-- ************************ FAMILY HISTORY ********************************** -->";
			public static string FunctionalStatus = "<!-- **************************** FUNCTIONAL STATUS ************************************ -->";
			public static string Immunizations = "<!-- ******************** IMMUNIZATIONS ********************* -->";
			/// <summary>
			/// Banner text can differ from the member name: InterventionsProvided reads
			/// INTERVENTIONS, InsuranceProviders reads PAYERS, and Problems reads PROBLEM LIST.
			/// </summary>
			public static string InterventionsProvided = "<!-- ************************************ INTERVENTIONS ************************************ -->";
			public static string MedicalEquipment = "<!-- *********************** MEDICAL EQUIPMENT *************************** -->";
			public static string Medications = "<!-- ******************************* MEDICATIONS ***************************** -->";
			public static string InsuranceProviders = "<!-- ******************************************************** PAYERS ******************************************************** -->";
			public static string PlanOfCare = "<!-- ***************************** PLAN OF CARE ******************************** -->";
			public static string Problems = "<!-- ************************* PROBLEM LIST ****************************** -->";
			public static string Procedures = "<!-- ************************** PROCEDURES **************************************** -->";
			public static string Results = "<!-- **************************** RESULTS **************************************** -->";
			public static string SocialHistory = "<!-- ***************************** SOCIAL HISTORY ********************************* -->";
			public static string VitalSigns = "<!-- ******************** VITAL SIGNS ****************************************** -->";
		}

		public static class CcdaButtonContextMenuItems
		{
			/// <summary>
			/// Every caption contains 'GENERATE', so Contains cannot tell them apart. StartsWith
			/// can: the first two start with 'DO NOT GENERATE' and the other five start with
			/// 'GENERATE'.
			/// </summary>
			public static string DoNotGenerateSummaryHasActivePhr = "DO NOT GENERATE Summary, Patient has active PHR";
			public static string DoNotGenerateSummaryPatientDeclines = "DO NOT GENERATE Summary, Patient Declines";
			public static string GenerateClinicalSummaryForOneVisit = "GENERATE Clinical Summary for Current selected visit";
			public static string GenerateClinicalSummaryForAllVisitsOnOneDate = "GENERATE Clinical Summary for Current date of service visits";
			public static string GenerateTransitionOfCareForOneVisit = "GENERATE Transition of Care for Current selected visit";
			public static string GenerateTransitionOfCareForAllVisitsOnOneDate = "GENERATE Transition of Care for Current date of service visits";

			public static string GenerateCcdAforMultipleVisits = "GENERATE CCDA for a Visit/Visits";
		}

		# region Reconciled Actions
		public static class ReconciledAction
		{
			public const String RpmsAdd = "RPMS: Add";
			/// <summary>
			/// Identical to CirMedStatus.RPMSReviewNoAction, so the two compare equal as strings.
			/// </summary>
			public const String ReviewedNoAction = "RPMS: Reviewed, No Action";
			public const String RpmsEnteredInError = "RPMS: Entered In Error";
			public const String RpmsChanged = "RPMS: Changed";
			public const String CcdaAdd = "CCDA: Add";
			public const String RpmsInactivateNoLongerAllergic = "RPMS: Inactivate No Longer Allergic";
			public const String RpmsInactivateReactionIsTolerable = "RPMS: Inactivate Reaction is Tolerable";
			public const String RpmsReactivate = "RPMS: Reactivate";

			/// <summary>
			/// Holds seven of the eight actions, all but ReviewedNoAction. A membership test here
			/// returns false for ReviewedNoAction alone among the eight.
			/// </summary>
			public static readonly string[] UpdateActions = new string[]
			{   ReconciledAction.RpmsAdd, 
                RpmsEnteredInError, RpmsChanged, CcdaAdd, 
                RpmsInactivateNoLongerAllergic, RpmsInactivateReactionIsTolerable, RpmsReactivate };
		}

		public static class MenuOptions
		{
			/// <summary>
			/// Written 'Do not add' in lower case, so these differ under ordinal comparison from
			/// the 'Do Not Add' labels in CirMedStatus.
			/// </summary>
			public static string DontAddRedundant = "CCDA: Do not add, redundant";
			public static string DontAddNotClinicallySignificant = "CCDA: Do not add, not clinically significant";
			/// <summary>
			/// FullCda holds 'FULL CCDA', while FullCcr and FullCcd hold 'FULL CCR' and 'FULL CCD'.
			/// </summary>
			public static string FullCda = "FULL CCDA";
			public static string FullCcr = "FULL CCR";
			public static string FullCcd = "FULL CCD";
            /// <summary>
            /// Same text as CirContextMenuItems.ViewDetails and CirMedsContextMenus.ViewDetails.
            /// </summary>
            public static string ViewDetails = "View Details";
		}

		public static class CirContextMenuItems
		{
			/// <summary>
			/// AddNv and AddOp equal CirMedsContextMenus.CCDAAddNV and CCDAAddOP. Active and
			/// Inactive below equal RecordStatus.Active and Inactive.
			/// </summary>
			public static string AddNv = "Add Outside";
			public static string AddOp = "Add OP";
            public static string ViewDetails = "View Details";
            public static string Active = "ACTIVE";
			public static string Inactive = "INACTIVE";
			/// <summary>
			/// Reactivate and Inactivate are mixed case, while Active and Inactive above are upper
			/// case.
			/// </summary>
			public static string Reactivate = "Reactivate";			
			public static string Inactivate = "Inactivate";
		}

		#endregion
    }
}
