/*
 * Makes the same BGOPROB1 EDPROB call with a trailing argument of 1, but with eye-related data
 * forced off; samples that return no lines are not recorded.
 */
using CDACommon.VueCentric;

namespace NORVOTRO.Performance
{
    public class StrategyStubsExtendedNoEye : ProfileStrategy
    {
        public override string DisplayName => "Get problem stubs (extended, no eye related)";
        public override bool? ForceGetEyeRelated => false;

        protected override bool _performCalls(int patientIEN)
        {
            var result = RpcClient.CallList("BGOPROB1 EDPROB", patientIEN, 1);
            CallsMade++;
            if (result.Count == 0) return false;
            return true;
        }
    }
}
