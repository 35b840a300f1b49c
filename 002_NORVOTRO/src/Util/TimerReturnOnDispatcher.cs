/*
 * One-shot timer: Start schedules the action to run once after the interval, delivered on the
 * dispatcher of the thread that called Start. Stop cancels a pending run. The _isEnabled flag is
 * shared by both paths, and the callback also checks it, so a run already queued on the dispatcher
 * is dropped after Stop.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows.Threading;
using NORVOTRO.Interface.Util;


namespace NORVOTRO.Util
{
    public class TimerReturnOnDispatcher : ITimer
    {
        public void Start(TimeSpan interval, Action action)
        {
            if (_timerSub != null) _timerSub.Dispose();
            _isEnabled = true;
            _action = action;
            var observable = Observable.Timer(interval).ObserveOnDispatcher();
            _timerSub = observable.Subscribe(TimerCallback);
        }

        public void Stop()
        {
            if (_isEnabled)
            {
                // Disposing cancels a pending tick. After a tick has fired, _isEnabled is still
                // true, so a later Stop only disposes a finished subscription.
                _timerSub.Dispose();
                _isEnabled = false;
            }
        }

        private void TimerCallback(long l)
        {
            // Guards against a tick that reached the dispatcher queue before Stop ran.
            if (_isEnabled)
            {
                _action();
            }
        }

        private bool _isEnabled;
        private Action _action;
        private IDisposable _timerSub;
    }
}
