/*
 * Times one BGOPROB1 EDPROB call without the extra argument and with eye-related data forced off;
 * empty results are skipped as failed samples.
 */
using CDACommon.VueCentric;

namespace NORVOTRO.Performance
{
    public class StrategyStubsNoEye : ProfileStrategy
    {
        public override string DisplayName => "Get problem stubs (no eye related)";
        public override bool? ForceGetEyeRelated => false;

        protected override bool _performCalls(int patientIEN)
        {
            var result = RpcClient.CallList("BGOPROB1 EDPROB", patientIEN);
            CallsMade++;
            if (result.Count == 0) return false;
            return true;
        }
    }
}
