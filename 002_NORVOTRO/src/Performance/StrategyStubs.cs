/*
 * Times one BGOPROB1 EDPROB call with eye-related data forced on. It always returns true, so empty
 * results are still recorded.
 */
using CDACommon.VueCentric;

namespace NORVOTRO.Performance
{
    public class StrategyStubs : ProfileStrategy
    {
        public override string DisplayName => "Get problem stubs";
        public override bool? ForceGetEyeRelated => true;

        protected override bool _performCalls(int patientIEN)
        {
            var result = RpcClient.CallList("BGOPROB1 EDPROB", patientIEN);
            CallsMade++;
            return true;
        }
    }
}
