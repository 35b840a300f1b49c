/*
 * Times the same BGOPROB GET call with a final argument of 0. ForceGetEyeRelated is not
 * overridden, so the eye-related setting stays as it was.
 */
using CDACommon.VueCentric;

namespace NORVOTRO.Performance
{
    public class StrategyAllAtOnceNoCVG : ProfileStrategy
    {
        public override string DisplayName => "All at once (no CVG data)";

        protected override bool _performCalls(int patientIEN)
        {
            var result = RpcClient.CallList("BGOPROB GET", patientIEN, "C, A, E, O, S, P, R", "A", 999, 0);
            CallsMade++;
            if (result.Count == 0) return false;
            return true;
        }
    }
}
