/*
 * Times a single BGOPROB GET call with fixed filter arguments and a final argument of 2, with
 * eye-related data forced on; an empty result is not recorded.
 */
using CDACommon.VueCentric;

namespace NORVOTRO.Performance
{
    public class StrategyAllAtOnce : ProfileStrategy
    {
        public override string DisplayName => "All at once (with eye related)";
        public override bool? ForceGetEyeRelated => true;

        protected override bool _performCalls(int patientIEN)
        {
            var result = RpcClient.CallList("BGOPROB GET", patientIEN, "C, A, E, O, S, P, R", "A", 999, 2);
            CallsMade++;
            if (result.Count == 0) return false;
            return true;
        }
    }
}
