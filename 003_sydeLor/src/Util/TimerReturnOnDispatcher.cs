/*
 * Runs an action once on the dispatcher of the thread that calls Start, after the given interval.
 * Stop prevents a pending action from running.
 */
using System;
using System.Reactive.Linq;

namespace sydeLor.Util
{
    public class TimerReturnOnDispatcher
    {
        private bool _isEnabled;
        private Action _action;
        private IDisposable _timerSub;

        public void Start(TimeSpan interval, Action action)
        {
            _isEnabled = true;
            _action = action;
            var timer = Observable.Timer(interval);
            var timerOnDis = timer.ObserveOnDispatcher();
            // Calling Start again disposes the previous subscription before replacing it.
            if (_timerSub != null)
                _timerSub.Dispose();
            _timerSub = timerOnDis.Subscribe(TimerCallback);
        }

        public void Stop()
        {
            // Before any Start, the flag is false, so the subscription, still null, is never
            // touched.
            if (!_isEnabled) return;
            _timerSub.Dispose();
            _isEnabled = false;
        }

        private void TimerCallback(long l)
        {
            // The flag check stops a callback that is already queued from running the action after
            // Stop.
            if (_isEnabled)
                _action();
        }
    }
}
