/*
 * Holds twelve medication reconciliation status labels as const strings, each prefixed 'CCDA: ' or
 * 'RPMS: '. OrderActions keeps a subset of seven, and isMemberOf tests a value against all twelve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sydeLor.Model.Allergies;

namespace sydeLor
{
	public partial class Keys
	{
		public static class CirMedStatus
		{
			public const String CCDAAddNV = "CCDA: Add Outside";
			public const String CCDAAddOP = "CCDA: Add OP";
			public const String CCDADontAddDuplicate = "CCDA: Do Not Add, Redundant";
			public const String CCDADontAddDiscontinue = "CCDA: Do Not Add, Discontinued";
			public const String CCDAViewDetails = "CCDA: View Details";
			public const String RPMSAddNV = "RPMS: Add Outside";
			public const String RPMSAddOP = "RPMS: Add OP";
			public const String RPMSChange = "RPMS: Change";
			public const String RPMSDiscontinue = "RPMS: Discontinue";
			public const String RPMSReviewNoAction = "RPMS: Reviewed, No Action";
			public const String RPMSRenew = "RPMS: Renew";
			public const String RPMSViewDetails = "RPMS: View Details";
            /// <summary>
            /// Leaves out both do-not-add labels, both view-details labels and reviewed-no-action.
            /// That keeps only the seven that add, change, discontinue or renew.
            /// </summary>
            public static readonly string[] OrderActions = new string[]
            {   CirMedStatus.CCDAAddNV, CirMedStatus.CCDAAddOP,  
                CirMedStatus.RPMSAddNV, CirMedStatus.RPMSAddOP, CirMedStatus.RPMSChange,
                CirMedStatus.RPMSDiscontinue, CirMedStatus.RPMSRenew };

            /// <summary>
            /// Builds a fresh list of all twelve constants on each call and tests with ordinal,
            /// case-sensitive equality. So 'RPMS: Renew' returns true, while 'rpms: renew' and null
            /// both return false.
            /// </summary>
            public static bool isMemberOf(string value)
            {
                List<string> statusList = new List<string>()
                {CCDAAddNV, CCDAAddOP, CCDADontAddDuplicate, CCDADontAddDiscontinue, CCDAViewDetails, RPMSAddNV, RPMSAddOP, RPMSChange, RPMSDiscontinue, RPMSReviewNoAction, RPMSRenew, RPMSViewDetails};

                //if we have the result then return 
                return statusList.Contains(value);
            }
        }
		
    }
}
