/*
 * Times fetching a patient's problems one at a time, with eye-related data forced on. BGOPROB1
 * EDPROB returns stub lines, and each stub gets a BGOPROB1 GETONE background call. That call is
 * waited for before the next one starts.
 */
using CDACommon.VueCentric;
using System;
using System.Windows.Forms;

namespace NORVOTRO.Performance
{
    public class StrategyBackground : ProfileStrategy
    {
        public override string DisplayName => "Background RPCs (with eye related)";
        public override bool? ForceGetEyeRelated => true;
        void _handleBackgroundReturn(string[] records)
        {
            _backgroundReturned = true;
        }
        /// <summary>
        /// Set to false before each background call and to true by _handleBackgroundReturn. The
        /// wait loop has no timeout, so it ends only when the callback runs.
        /// </summary>
        bool _backgroundReturned = false;
        protected override bool _performCalls(int patientIEN)
        {
            var stubs = RpcClient.CallList("BGOPROB1 EDPROB", patientIEN);
            CallsMade++;
            if (stubs.Count == 0) return false;

            foreach (var stub in stubs)
            {
                // The stub's IEN is the text before its first '^'.
                var ien = stub.Substring(0, stub.IndexOf("^"));
                _backgroundReturned = false;
                RpcClient.BackgroundCallList("BGOPROB1 GETONE", _handleBackgroundReturn,  ien, 1);
                CallsMade++;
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
