// Stand-in for the host's entry to its context and session (MSC.VC.Common.VCInit).
using System;
using System.Collections;
using CIA_CSS;
using StandIn;

namespace MSC.VC.Common
{
    public static partial class VCInit
    {
        public static CSS_Session VCSession() => CSS_SessionClass.Current;
        public static CSS_Patient.ICSS_Patient VCPatient() => HostContext.Patient;
        public static CSS_Encounter.ICSS_Encounter VCEncounter() => HostContext.Encounter;
        public static CSS_User.ICSS_User VCUser() => HostContext.User;
        public static CSS_Site.ICSS_Site VCSite() => HostContext.Site;

        public static string CallRPCStr(string rpc, params object[] args)
        {
            return VCSession().CallRPCStr(rpc, args);
        }

        /// <summary>Fills list with the reply lines.</summary>
        public static void CallRPCList(string rpc, ArrayList list, params object[] args)
        {
            list.Clear();
            list.AddRange(RpcServer.Call(rpc, args) as ICollection);
        }
    }
}
