namespace GalvoZa.BEH.ALVOVIK.SUICIDE
{
	/// <summary>
	/// What the suicide form list and the form share: the code sets of file MHSS SUICIDE FORMS
	/// (filled by ctlSUICIDE_FORM.DefineCodeSets), the codes stored for the methods and the
	/// contributing factors (set by frmSuicideInfo.InitStructs), and the records both work on.
	/// </summary>
	public class SuicideLibrary
	{
		public SuicideCodeSetsDefinition SuicideCodeSets;
		public SuicideMethodsDefinition SuicideMethods;
		public SuicideContributingFactorsDefinition SuicideContributingFactors;

		/// <summary>Sets of codes as get_FieldDef gives them ("code:text;code:text;...").</summary>
		public struct SuicideCodeSetsDefinition
		{
			public string ActCodes;
			public string ActLocationCodes;
			public string EducationLevelCodes;
			public string EmploymentStatusCodes;
			public string LethalityCodes;
			public string PreviousAttemptsCodes;
			public string RelationshipStatusCodes;
		}

		public struct SuicideMethodsDefinition
		{
			public string Gunshot;
			public string Hanging;
			public string MotorVehicle;
			public string Jumping;
			public string StabbingLaceration;
			public string CarbonMonoxide;
			public string Overdose;
			public string Unknown;
			public string Other;
		}

		public struct SuicideContributingFactorsDefinition
		{
			public string SuicideOfFriendOrRelative;
			public string DeathOfFriendOrRelative;
			public string VictimOfAbuseCurrent;
			public string VictimOfAbusePast;
			public string OccupationalEducationalProblem;
			public string HistoryOfSubstanceAbuseDependence;
			public string DivorceSeparationBreakupOfRelationship;
			public string FinancialStress;
			public string HistoryOfMentalIllness;
			public string HistoryOfPhysicalIllness;
			public string Legal;
			public string Unknown;
			public string Other;
		}

		/// <summary>One record of file MHSS SUICIDE FORMS as the form reads and writes it.</summary>
		public struct MHSS_SUICIDE_FORMS_DataFields_Definition
		{
			public string strActCode;
			public string strActCommunity;
			public string strCaseNumber;
			public string strContribFactorIfOther;
			public string strDateCreated;
			public string strDateOfAct;
			public string strDisposition;
			public string strDispositionIfOther;
			public string strEducationCode;
			public string strEmployedCode;
			public string strHighestGradeCompleted;
			public string strLethalityCode;
			public string strLocalCaseNumber;
			public string strLocationIfOther;
			public string strLocationOfActCode;
			public string strMethodIfOther;
			public string strNarrative;
			public string strPatientName;
			public string strPreviousAttemptsCode;
			public string strProvider;
			public string strRelationIfOther;
			public string strRelationshipStatusCode;
			public string strSubstanceUse;
			public string strSuicideFormIEN;
			public string[] strContributingFactorsCodes;
			public string[] strDrugsAbusedCodes;
			public string[] strDrugsAbusedOtherText;
			public string[] strDrugsAbusedText;
			public string[] strMethodOverdosedCodes;
			public string[] strMethodOverdosedOtherText;
			public string[] strMethodOverdosedText;
			public string[] strMethodsCodes;
		}

		/// <summary>One row of the list of forms.</summary>
		public struct SuicideListView_Record_Definition
		{
			public string Act;
			public string DateCreated;
			public string DateOfAct;
			public string IEN;
			public string Patient;
			public string PatientIEN;
			public string Provider;
		}
	}
}
