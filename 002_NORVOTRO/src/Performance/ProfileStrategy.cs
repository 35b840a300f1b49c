/*
 * Base for every timed loading method. Execute first sets the eye-related option when the subclass
 * forces it. For each patient it then runs _performCalls sampleCount times, timing each run with
 * one shared Stopwatch and adding a DataPoint to the target profile. Subclasses supply only the
 * display name, the optional eye-related flag and the calls, counting each RPC in CallsMade.
 */
using System;
using System.Diagnostics;

namespace NORVOTRO.Performance
{
    public abstract class ProfileStrategy
    {
        public abstract string DisplayName { get; }
        /// <summary>
        /// Number of RPCs made during execution
        /// </summary>
        public virtual int CallsMade { get; protected set; }
        /// <summary>
        /// Null leaves the current include-eye-related setting unchanged.
        /// </summary>
        public virtual bool? ForceGetEyeRelated { get => null; }

        public virtual void Execute(Profile target, int sampleCount, int[] patientIENs, int rpcLatency, Action<string> updateProgress)
        {
            CallsMade = 0;

            if (ForceGetEyeRelated.HasValue) Model.Repository.ProblemRepos.SetIncludeEyeRelated((bool)ForceGetEyeRelated);

            // Iterate patients
            for (var h = 0; h < patientIENs.Length; h++)
            {
                var patientIEN = patientIENs[h];
                // h is zero-based, so the first of ten patients reports "(0 / 10)".
                updateProgress($"{DisplayName} - Testing {patientIEN} ({h} / {patientIENs.Length})");

                // Iterate samples
                for (var s = 0; s < sampleCount; s++)
                {
                    var dp = new DataPoint() { PatientIEN = patientIEN };

                    var callsBefore = CallsMade;
                    _startTime();
                    var success = _performCalls(patientIEN);
                    var time = _stopTime();

                    // A failed sample is timed but not recorded, so a profile can end with fewer
                    // than patients × samples points. The latency is added once per call of this
                    // sample.
                    if (success == false) continue;
                    dp.ExecutionMs = time + (rpcLatency * (CallsMade - callsBefore));
                    target.DataPoints.Add(dp);
                }
            }
        }
        protected abstract bool _performCalls(int patientIEN);

        /// <summary>
        /// One instance per strategy, restarted for each sample.
        /// </summary>
        protected Stopwatch _stopwatch = new Stopwatch();

        protected virtual void _startTime()
        {
            _stopwatch.Restart();
        }
        protected virtual int _stopTime()
        {
            _stopwatch.Stop();
            return (int)_stopwatch.ElapsedMilliseconds;
        }
    }
}
