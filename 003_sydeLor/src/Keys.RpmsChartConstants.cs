/*
 * Holds medication context-menu captions and three integer ESIG codes as const values. Most
 * CirMedStatus values are these captions with a 'CCDA: ' or 'RPMS: ' prefix. The RPMS add captions
 * here, however, end in ' Medication' and do not map by prefix alone.
 */
using System;
using sydeLor.Model.Allergies;

namespace sydeLor
{
	public partial class Keys
	{
		public static class CirMedsContextMenus
		{
			public const String CCDAAddNV = "Add Outside";
			public const String CCDAAddOP = "Add OP";
			public const String CCDADontAddDuplicate = "Do Not Add, Redundant";
			public const String CCDADontAddDiscontinue = "Do Not Add, Discontinued";
			public const String RPMSAddNV = "Add Outside Medication";
			public const String RPMSAddOP = "Add OP Medication";
			public const String RPMSChange = "Change";
			public const String RPMSDiscontinue = "Discontinue";
			public const String RPMSReviewNoAction = "Reviewed, No Action";
			public const String RPMSRenew = "Renew";
			public const String ViewDetails = "View Details";
		}


		public static class ESIG_TYPES
		{
			public const int ESIG_RPR = 991;
			public const int ESIG_RME = 992;
			public const int ESIG_RAR = 993;
		}
	}
}
