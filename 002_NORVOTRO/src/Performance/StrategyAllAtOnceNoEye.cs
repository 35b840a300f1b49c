/*
 * Times the BGOPROB GET call with a final argument of 2 and eye-related data forced off; an empty
 * result is not recorded.
 */
using CDACommon.VueCentric;

namespace NORVOTRO.Performance
{
    public class StrategyAllAtOnceNoEye : ProfileStrategy
    {
        public override string DisplayName => "All at once (no eye related)";
        public override bool? ForceGetEyeRelated => false;

        protected override bool _performCalls(int patientIEN)
        {
            var result = RpcClient.CallList("BGOPROB GET", patientIEN, "C, A, E, O, S, P, R", "A", 999, 2);
            CallsMade++;
            if (result.Count == 0) return false;
            return true;
        }
    }
}
