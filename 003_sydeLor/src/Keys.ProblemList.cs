/*
 * Holds the field labels for problem details and the table-of-contents links and section anchors
 * of an HTML rendering of a CCDA. Each section has an Href string, a list item linking to an ID.
 * It also has an Anchor string that names the same ID and links back to #toc, so each pair must
 * share one ID. Only advance directives also has a bare Tag holding that ID with its hash sign.
 */
using sydeLor.Model.Allergies;

namespace sydeLor
{
	public partial class Keys
	{
		public static class RpmsProblemVars
		{
			/// <summary>
			/// Each label ends with a colon and keeps its exact case, as in 'Mapped ICD:'.
			/// </summary>
			public static string Id = "ID:";
			public static string Problem = "Problem:";
			public static string MappedIcd = "Mapped ICD:";
			public static string Status = "Status:";
			public static string Onset = "Date of Onset:";
			public static string Entered = "Date Entered:";
			public static string RecordedBy = "Recorded By:";
			public static string Concept = "Concept CT:";
			public static string Description = "Desc CT:";
		}

		public static class CcdaXslAAnchors
		{
			/// <summary>
			/// Changing an ID means editing both its Href and its Anchor string, plus the Tag for
			/// advance directives. Otherwise the link no longer reaches its section.
			/// </summary>
			public static string AdvanceDirectivesHref = "<li><a href=\"#ID0ETDAC\">ADVANCE DIRECTIVES</a></li>";
			/// <summary>
			/// Equals the href value inside AdvanceDirectivesHref, '#' included.
			/// </summary>
			public static string AdvanceDirectivesTag = "#ID0ETDAC";
			public static string AdvanceDirectivesAnchor = "<a name=\"ID0ETDAC\" href=\"#toc\">ADVANCE DIRECTIVES</a>";
			public static string AllergiesAdverseReactionsAlertsHref = "<li><a href=\"#ID0E1GAC\">ALLERGIES, ADVERSE REACTIONS, ALERTS</a></li>";
			public static string AllergiesAdverseReactionsAlertsAnchor = "<a name=\"ID0E1GAC\" href=\"#toc\">ALLERGIES, ADVERSE REACTIONS, ALERTS</a>";
			public static string AssessmentHref = "<li><a href=\"#ID0EVIAE\">ASSESSMENT</a></li>";
			public static string AssessmentAnchor = "<a name=\"ID0EVIAE\" href=\"#toc\">ASSESSMENT</a>";
			public static string EncountersHref = "<li><a href=\"#ID0EMJAE\">ENCOUNTERS</a></li>";
			/// <summary>
			/// Unlike the other anchors, this one includes a closing &lt;/h3&gt;. It therefore
			/// matches only where the heading closes right after the link.
			/// </summary>
			public static string EncountersAnchor = "<a name=\"ID0EMJAE\" href=\"#toc\">ENCOUNTERS</a></h3>";
			public static string FamilyHistoryHref = "<li><a href=\"#ID0E6MAE\">FAMILY HISTORY</a></li>";
			public static string FamilyHistoryAnchor = "<a name=\"ID0E6MAE\" href=\"#toc\">FAMILY HISTORY</a>";
			/// <summary>
			/// The link text here is 'Functional Status' in mixed case, while
			/// CcdaSectionText.FunctionalStatus is upper case. An ordinal match between the two
			/// fails.
			/// </summary>
			public static string FunctionalStatusHref = "<li><a href=\"#ID0EESAE\">Functional Status</a></li>";
			public static string FunctionalStatusAnchor = "<a name=\"ID0EESAE\" href=\"#toc\">Functional Status</a>";
			public static string ImmunizationsHref = "<li><a href=\"#ID0EH6AE\">IMMUNIZATIONS</a></li>";
			/// <summary>
			/// ImmunicationsAnchor pairs with ImmunizationsHref above, and both carry the same ID.
			/// </summary>
			public static string ImmunicationsAnchor = "<a name=\"ID0EH6AE\" href=\"#toc\">IMMUNIZATIONS</a>";
			public static string InterventionsProvidedHref = "<li><a href=\"#ID0E6LAG\">INTERVENTIONS PROVIDED</a></li>";
			public static string InterventionsProvidedAnchor = "<a name=\"ID0E6LAG\" href=\"#toc\">INTERVENTIONS PROVIDED</a>";
			public static string MedicalEquipmentHref = "<li><a href=\"#ID0EOMAG\">MEDICAL EQUIPMENT</a></li>";
			public static string MedicalEquipmentAnchors = "<a name=\"ID0EOMAG\" href=\"#toc\">MEDICAL EQUIPMENT</a>";
			public static string MedicationsHref = "<li><a href=\"#ID0E1QAG\">MEDICATIONS</a></li>";
			public static string MedicationsAnchor = "<a name=\"ID0E1QAG\" href=\"#toc\">MEDICATIONS</a>";
			public static string InsuranceProvidersHref = "<li><a href=\"#ID0ER2AG\">INSURANCE PROVIDERS</a></li>";
			public static string InsuranceProvidersAnchor = "<a name=\"ID0ER2AG\" href=\"#toc\">INSURANCE PROVIDERS</a>";
			public static string PlanOfCareHref = "<li><a href=\"#ID0EJCBG\">PLAN OF CARE</a></li>";
			public static string PlanOfCareAnchor = "<a name=\"ID0EJCBG\" href=\"#toc\">PLAN OF CARE</a>";
			public static string ProblemsHref = "<li><a href=\"#ID0ESFBG\">PROBLEMS</a></li>";
			public static string ProblemsAnchor = "<a name=\"ID0ESFBG\" href=\"#toc\">PROBLEMS</a>";
			public static string ProceduresHref = "<li><a href=\"#ID0EEOBG\">PROCEDURES</a></li>";
			public static string ProceduresAnchor = "<a name=\"ID0EEOBG\" href=\"#toc\">PROCEDURES</a>";
			public static string ResultsHref = "<li><a href=\"#ID0EPWBG\">RESULTS</a></li>";
			public static string ResultsAnchor = "<a name=\"ID0EPWBG\" href=\"#toc\">RESULTS</a>";
			public static string SocialHistoryHref = "<li><a href=\"#ID0EY3BG\">SOCIAL HISTORY</a></li>";
			public static string SocialHistoryAnchor = "<a name=\"ID0EY3BG\" href=\"#toc\">SOCIAL HISTORY</a>";
			public static string VitalSignsHref = "<li><a href=\"#ID0ELBAI\">VITAL SIGNS</a></li>";
			public static string VitalSignsAnchor = "<a name=\"ID0ELBAI\" href=\"#toc\">VITAL SIGNS</a>";

		}
	}
}
