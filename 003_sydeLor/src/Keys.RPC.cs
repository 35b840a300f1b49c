/*
 * Lists the names of the remote procedures the client calls, as static string fields in one nested
 * class. Each value is an upper-case routine name followed by one or more words, separated by
 * single spaces.
 */
using System;
using sydeLor.Model.Allergies;

namespace sydeLor
{
    public partial class Keys
    {
        #region RPC Calls

        /// <summary>
        /// Colleciton of RPC tags, to be used when calling the
        /// iFace method.
        /// </summary>
        public static class RpcCalls
        {
            public static String CIR_SET = "BEHOCIR SET";


		    /// <summary>
		    /// CIR_GET and CIR_SET use different routine names, BEHOCIR1 and BEHOCIR. So one cannot
		    /// be formed from the other by swapping only the last word.
		    /// </summary>
		    public static string CIR_GET = "BEHOCIR1 PTCCD";
			public static string VisitList = "BEHOENCX VISITLST";
			public static string AdverseEventCodes = "BEHOARMU SNOMED";
			public static string InformationSources = "BEHOARMU REASONS";
			public static string AllergyData = "ORWDAL32 DEF";
			public static string AllSignsSymptoms = "ORWDAL32 SYMPTOMS";
			/// <summary>
			/// Medications and adverse reactions come as LIST and DETAIL pairs under one routine
			/// name each. Problems use two routine names, BGOPROB and BGOPRDD.
			/// </summary>
			public static string MedsList = "BEHORXCV LIST";
			public static string MedsDetail = "BEHORXCV DETAIL";
			public static string ProblemsList = "BGOPROB GET";
			public static string ProblemsDetail = "BGOPRDD DETAIL";
			public static string AdverseReactionsList = "BEHOARCV LIST";
			public static string AdverseReactionsDetail = "BEHOARCV DETAIL";
			public static string AllergyMatch = "ORWDAL32 ALLERGY MATCH";
			public static string CurrentSymptoms = "ORQQAL LIST";
			public static string AddAllergySave = "BEHOART SAVE";
            public static string AdverseReactionDuplicateCheck = "BEHOART DUPCHK";
            public static string CheckIsAsthmaCode = "BGOASLK CHKASM";
            public static string GetAsthmaClassifications = "BGOPROB GET CLASS";
			public static string UserInfo = "BEHOUSCX USERINFO";
			public static string CurrentAllergies = "BEHORXFN OCALL";
			public static string AllergyIssue = "ORWDXC MANUAL";

        }
        #endregion
    }
}
