/*
 * Holds the caption text for the three reset buttons: medication, problem and adverse reaction
 * data.
 */
using sydeLor.Model.Allergies;

namespace sydeLor
{
	public partial class Keys
	{
		public static class ResetButtonLabel
		{
			public static string Medications = "Reset Medication Data";
			public static string Problems = "Reset Problem Data";
            public static string AdverseReactions = "Reset Adverse Reactions Data";
		}
	}
}
