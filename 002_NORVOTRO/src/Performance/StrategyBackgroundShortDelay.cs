using CDACommon.VueCentric;
using System;
using System.Windows.Forms;

namespace NORVOTRO.Performance
{
    /// <summary>
    /// Forces eye-related data on; the body matches the plain background strategy. It makes one
    /// BGOPROB1 EDPROB call, then one BGOPROB1 GETONE background call per stub line, each awaited
    /// through a flag before the next.
    /// </summary>
    public class StrategyBackgroundShortDelay : ProfileStrategy
    {
        public override string DisplayName => "Background RPCs (5ms interval with eye related)";
        public override bool? ForceGetEyeRelated => true;
        void _handleBackgroundReturn(string[] records)
        {
            _backgroundReturned = true;
        }
        /// <summary>
        /// Shared between _performCalls and the callback; it is reset before every call so an
        /// earlier return cannot end the next wait.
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
                // Loops until the callback sets the flag. CallsMade counts each stub call as well,
                // so a patient with 4 stubs adds 5 calls in all.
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
