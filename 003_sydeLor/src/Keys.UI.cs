/*
 * Collects user-facing message text, window titles, a grid button caption, window names and one
 * text length for the CCDA table of contents. WindowTitles hold display text with spaces, while
 * WindowName values are single run-together words.
 */
namespace sydeLor
{
	public partial class Keys
	{
		public static class UserMessages
		{
			public static string SelectPatient = "Please select a patient.";
			public static string SelectVisit = "Please select a visit.";
			public static string AdverseReactionUserText = "Waiting for symptoms to load.";
		}

		public static class WindowTitles
		{
			public static string SelectDocument = "CIR Tool";
			public static string CcdaSelection = "CCDA Selection";
			/// <summary>
			/// Each document title is 'CCDA - ' plus the matching CcdaDocumentType text, as in
			/// 'CCDA - ' + 'Clinical Summary'.
			/// </summary>
			public static string CcdaTitleClinicalSummary = "CCDA - Clinical Summary";
			public static string CcdaTitleTransitionOfCare = "CCDA - Transition of Care";
			public static string ViewProblemDetails = "View Problem Details";
			public static string ViewMedicationDetails = "View Medication Details";
			public static string ViewAllergyDetails = "View Allergy Details";
			public static string CreateAdverseReaction = "Add Adverse Reaction";
			public static string EditAdverseReaction = "Edit Adverse Reaction";
		}

		public static class CcdaGridButton
		{
			public static string View = "View";
		}

		public static class WindowName
		{
			public static string HealthSummary = "HealthSummary";
			public static string SelectVisit = "SelectVisit";
			public static string ViewProblemDetail = "ViewProblemDetail";
			public static string ViewMedicationDetail = "ViewMedicationDetail";
			public static string ViewAllergyDetail = "ViewAllergyDetail";
			public static string CreateAdverseReaction = "CreateAdverseReaction";
		}

		public static class XmlTextLength
		{
			/// <summary>
			/// Held as a static int rather than const, so callers read the value 50 at run time.
			/// </summary>
			public static int CcdaTocDescriptionLength = 50;
		}
	}
}
