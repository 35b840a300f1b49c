using CDACommon.VueCentric;
using System;
using System.Windows.Forms;

namespace NORVOTRO.Performance
{
    /// <summary>
    /// Does the same one-by-one fetch as the background strategy, but with eye-related data forced
    /// off. Each stub from BGOPROB1 EDPROB gets its own BGOPROB1 GETONE background call, awaited
    /// before the next begins.
    /// </summary>
    public class StrategyBackgroundNoEye : ProfileStrategy
    {
        public override string DisplayName => "Background RPCs (no eye related)";
        public override bool? ForceGetEyeRelated => false;
        void _handleBackgroundReturn(string[] records)
        {
            _backgroundReturned = true;
        }
        bool _backgroundReturned = false;
        protected override bool _performCalls(int patientIEN)
        {
            var stubs = RpcClient.CallList("BGOPROB1 EDPROB", patientIEN);
            CallsMade++;
            if (stubs.Count == 0) return false;

            foreach (var stub in stubs)
            {
                // A stub without '^' makes Substring throw ArgumentOutOfRangeException.
                var ien = stub.Substring(0, stub.IndexOf("^"));
                _backgroundReturned = false;
                RpcClient.BackgroundCallList("BGOPROB1 GETONE", _handleBackgroundReturn,  ien, 1);
                CallsMade++;
                // Polling the flag keeps the background calls strictly sequential, so the measured
                // time covers every round trip.
                while (!_backgroundReturned)
                {
                    // Allow time to pass since this is an asynch method
                    System.Threading.Thread.Sleep(1);
                    // Supurfluous calls to give the update manager some cycles
                    Application.DoEvents();
                }
            }
            return true;
        }
    }
}
