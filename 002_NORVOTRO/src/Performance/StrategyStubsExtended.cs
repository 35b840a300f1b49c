/*
 * Times one BGOPROB1 EDPROB call with a trailing argument of 1 and eye-related data forced on; an
 * empty result is dropped as a failed sample.
 */
using CDACommon.VueCentric;

namespace NORVOTRO.Performance
{
    public class StrategyStubsExtended : ProfileStrategy
    {
        public override string DisplayName => "Get problem stubs (extended)";
        public override bool? ForceGetEyeRelated => true;

        protected override bool _performCalls(int patientIEN)
        {
            var result = RpcClient.CallList("BGOPROB1 EDPROB", patientIEN, 1);
            CallsMade++;
            if (result.Count == 0) return false;
            return true;
        }
    }
}
