/*
 * Defines nineteen text labels for the fields of an adverse reaction's details. Each is a const
 * string ending in a colon. The Keys array gathers all of them in one fixed order, causative agent
 * first and reconciled last. Being const, the values are compiled into any code that uses them by
 * name.
 */
using System;
using sydeLor.Model.Allergies;

namespace sydeLor
{
	public partial class Keys
	{
		public static class AdverseReactionVars
		{
			/// <summary>
			/// Values must match exactly, including case and the trailing colon. A label added here
			/// also needs an entry in Keys, or code that walks that array will skip it.
			/// </summary>
			public const string CausativeAgent = "Causative agent:";
			public const string Event = "Event:";
			public const string SignsSymptoms = "Signs/symptoms:";
			public const string DrugClasses = "Drug Classes:";
			public const string Ingredients = "Ingredients:";
			public const string Originated = "Originated:";
			public const string OriginatedDate = "Origination Date:";
			public const string Verfied = "Verified:";
			public const string VerifiedBy = "Verified by:";
			public const string ObservedHistorical = "Observed/Historical:";
			public const string Source = "Source:";
			public const string InactivationDate = "Inactivation Date:";
			public const string InactivationReason = "Inactivation Reason:";
			public const string InactivatedBy = "Inactivated By:";
			public const string ReactivationDate = "Reactivation Date:";
			public const string ReactivatedBy = "Reactivated By:";
			public const string Comments = "Comments:";
			public const String LastModified = "Last Modified:";
			public const String Reconciled = "Reconciled:";
			/// <summary>
			/// Every label above in the order of the detail lines (Keys.cs's order): agent, event and
			/// signs first, reconciled last.
			/// </summary>
			public static readonly string[] Keys =
			{
				CausativeAgent, Event, SignsSymptoms, DrugClasses, Ingredients, Originated, OriginatedDate, Verfied, VerifiedBy,
				ObservedHistorical, Source, InactivationDate, InactivationReason, InactivatedBy, ReactivationDate, ReactivatedBy,
				Comments, LastModified, Reconciled,
			};
		}
    }
}
