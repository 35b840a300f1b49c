/*
 * Times one BGOPROB GET call with "P" as the filter argument and eye-related data forced on. It
 * always returns true, so every sample is recorded.
 */
using CDACommon.VueCentric;

namespace NORVOTRO.Performance
{
    public class StrategyGetPersonalHx : ProfileStrategy
    {
        public override string DisplayName => "Get Personal History";

        public override bool? ForceGetEyeRelated => true;

        protected override bool _performCalls(int patientIEN)
        {
            var result = RpcClient.CallList("BGOPROB GET", patientIEN, "P", "A", 999, 2);
            CallsMade++;
            return true;
        }
    }
}
