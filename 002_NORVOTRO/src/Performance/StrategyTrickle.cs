/*
 * Times a patient's problems fetched one by one with plain blocking calls and eye-related data
 * forced on. BGOPROB1 EDPROB supplies the stubs, then BGOPROB1 GETONE runs for each stub's IEN.
 */
using CDACommon.VueCentric;
using System;

namespace NORVOTRO.Performance
{
    public class StrategyTrickle : ProfileStrategy
    {
        public override string DisplayName => "Trickle (with eye related)";
        public override bool? ForceGetEyeRelated => true;
        protected override bool _performCalls(int patientIEN)
        {
            var stubs = RpcClient.CallList("BGOPROB1 EDPROB", patientIEN);
            CallsMade++;
            if (stubs.Count == 0) return false;

            foreach (var stub in stubs)
            {
                var ien = stub.Substring(0, stub.IndexOf("^"));
                // Each call finishes before the next starts; the IEN is the text before the stub's
                // first '^'.
                var result = RpcClient.CallList("BGOPROB1 GETONE", ien, 1);
                CallsMade++;
            }
            return true;
        }
    }
}
