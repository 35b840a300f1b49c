/*
 * Runs an action once, on the dispatcher, after a delay. A new Start cancels the pending run, and
 * Stop cancels it too.
 */
namespace NORVOTRO.Util {
    using System;
    using System.Reactive.Concurrency;
    using System.Reactive.Linq;
    using Interface.Util;

    public class TimerReturnOnDispatcher : ITimer {
        private bool _isEnabled;
        private Action _action;
        private IDisposable _timerSub;

        public void Start (TimeSpan interval, Action action) {
            if (_timerSub != null) _timerSub.Dispose ();
            _isEnabled = true;
            _action = action;
            var observable = Observable.Timer (interval).ObserveOnDispatcher ();
            _timerSub = observable.Subscribe (TimerCallback);
        }

        public void Stop () {
            if (_isEnabled) {
                _timerSub.Dispose ();
                _isEnabled = false;
            }
        }

        private void TimerCallback (long l) {
            // The action runs only while the flag that Start set is still on; Stop turns it off.
            if (_isEnabled)
                _action ();
        }
    }
}
