using CDACommon.VueCentric;
using System;
using System.Windows.Forms;

namespace NORVOTRO.Performance
{
    /// <summary>
    /// Forces eye-related data off; otherwise the sequence is the same. BGOPROB1 EDPROB supplies
    /// the stubs, and each stub's IEN is sent to BGOPROB1 GETONE as a background call awaited
    /// before the next.
    /// </summary>
    public class StrategyBackgroundShortDelayNoEye : ProfileStrategy
    {
        public override string DisplayName => "Background RPCs (5ms interval no eye related)";
        public override bool? ForceGetEyeRelated => false;
        void _handleBackgroundReturn(string[] records)
        {
            _backgroundReturned = true;
        }
        /// <summary>
        /// True only after the callback for the current call has run. There is no timeout, so a
        /// call whose callback never fires holds up the whole run.
        /// </summary>
        bool _backgroundReturned = false;
        protected override bool _performCalls(int patientIEN)
        {
            var stubs = RpcClient.CallList("BGOPROB1 EDPROB", patientIEN);
            CallsMade++;
            if (stubs.Count == 0) return false;

            foreach (var stub in stubs)
            {
                var ien = stub.Substring(0, stub.IndexOf("^"));
                _backgroundReturned = false;
                RpcClient.BackgroundCallList("BGOPROB1 GETONE", _handleBackgroundReturn,  ien, 1);
                CallsMade++;
                // A patient with no stubs returns false earlier; with 3 stubs, this sample counts
                // 4 calls.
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
