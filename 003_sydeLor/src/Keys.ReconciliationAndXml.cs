/*
 * Gathers the strings for allergy reconciliation and the element names read from CCD and CCR XML.
 * It also holds record status values, field titles for the adverse reaction view, document type
 * names, and an old/new encoding tag pair. Two static properties hold XML file text for the whole
 * process.
 */
using System;

namespace sydeLor
{
    public partial class Keys
    {
        /// <summary>
		/// Allergy reconciliation constants
        /// PLEASE SEE UpdateActions Constants for update types
        /// </summary>
		public static class AddAllergy
        {
            /// <summary>
            /// Ends with a colon and a space, so a source name appended directly reads 'Allergy
            /// reconciled from CCDA from: X'.
            /// </summary>
            public static String Comment = "Allergy reconciled from CCDA from: ";
        }

		public static class AllergyReconciliation
        {
            /// <summary>
            /// Caret-delimited. Splitting on '^' gives four parts: an empty one, 'ADVERSE
            /// REACTION', 'REVIEWED' and another empty one.
            /// </summary>
            public static String Reviewed = "^ADVERSE REACTION^REVIEWED^";
            public static String Updated = "^ADVERSE REACTION^UPDATED^";
			public static String Title = " Adverse Reaction Reconciliation";
			/// <summary>
			/// These two filters are upper case. They match an action label such as 'RPMS:
			/// Reviewed, No Action' only after that label is upper-cased.
			/// </summary>
			public static String StatusFilterDoNotAdd = "DO NOT ADD";
			public static String StatusFilterReviewedNoAction = "REVIEWED, NO ACTION";
		}

		public static class CcdXmlElements
		{
			public static String ClinicalDocument = "ClinicalDocument";
			public static String Author = "author";
			public static String AssignedAuthor = "assignedAuthor";
			public static String AssignedPerson = "assignedPerson";
			public static String Name = "name";
			public static String Given = "given";
			public static String Family = "family";
			public static String Suffix = "suffix";
			public static String RepresentedOrganization = "representedOrganization";
			public static String DocumentationOf = "documentationOf";
			public static String ServiceEvent = "serviceEvent";
			public static String EffectiveTime = "effectiveTime";
			public static String Low = "low";
		}

		public static class CcrXmlElements
		{
			/// <summary>
			/// Every name carries the ccr: prefix except AuthorId and ClinicId, which are bare.
			/// </summary>
			public static String ContinuityOfCareRecord = "ccr:ContinuityOfCareRecord";
			public static String Actors = "ccr:Actors";
			public static String Actor = "ccr:Actor";
			public static String Organization = "ccr:Organization";
			public static String Name = "ccr:Name";
			public static String ActorObjectId = "ccr:ActorObjectID";
			public static String Person = "ccr:Person";
			public static String BirthName = "ccr:BirthName";
			public static String AuthorId = "AuthorID";
			public static String ClinicId = "ClinicID";
			public static String Given = "ccr:Given";
			public static String Family = "ccr:Family";
			public static String Suffix = "ccr:Suffix";
			public static String DateTime = "ccr:DateTime";
			public static String ExactDateTime = "ccr:ExactDateTime";
		}

		public static class RecordStatus
		{
			public static String Inactive = "INACTIVE";
			public static String Active = "ACTIVE";
		}

		public static class AdverseReactionVmTitles
		{
			public static String TypeOfAllergy = "Type of Allergy";
			public static String Drug = "Drug";
			public static String Substance = "Substance";
			public static String Reaction = "Reaction";
			public static String Severity = "Severity";
			public static String MedicationInformation = "Medication Information";
			public static String RouteOfAdministration = "Route of Administration";
			public static String ProductForm = "Product Form";
			public static String Narrative = "Narrative";
			public static String Sig = "Sig";
		}

		public static class CcdaDocumentType
		{
			public static String ClinicalSummary = "Clinical Summary";
			public static String TransitionOfCare = "Transition of Care";
		}

		public static class XmlCharacterEncoding
		{
			/// <summary>
			/// String.Replace compares ordinally, so replacing OldEncoding with NewEncoding swaps
			/// only this exact spelling. That includes the upper-case META and the space before
			/// charset.
			/// </summary>
			public static String OldEncoding = "<META http-equiv=\"Content-Type\" content=\"text/html; charset=iso-8859-1\">";
			public static String NewEncoding = "<meta http-equiv=\"Content-Type\" content=\"text/html;charset=UTF-8\">";
		}

		public static class XmlDocumentManagement
		{
			/// <summary>
			/// Static auto-properties, so their text is shared across the process and is null until
			/// something assigns it.
			/// </summary>
			public static String OriginalXmlFileContents { get; set; }
			public static String CustomizedXmlFileContents { get; set; }
		}
    }
}
