/*
 * Runs func on a pool thread through the delegate's BeginInvoke/EndInvoke pair and delivers either
 * its result to callback or its exception to onError. Delivery happens on the dispatcher of the
 * thread that called ExecuteAsync.
 */
using System;
using System.Reactive.Linq;
using System.Windows.Threading;
using NORVOTRO.Interface.Util;

namespace NORVOTRO.Util
{
    public class BackgroundExecutorOnDispatcher : IBackgroundExecutor
    {
        /// <summary>
        /// Execute in background and return callback to the main thread.
        /// </summary>
        public void ExecuteAsync<TResult>(Func<TResult> func, 
            Action<TResult> callback, 
            Action<Exception> onError)
        {
            var fromFunc = Observable.FromAsyncPattern<TResult>(func.BeginInvoke, func.EndInvoke);

            // ObserveOnDispatcher captures the current thread's dispatcher here, so ExecuteAsync
            // must be called from the UI thread for the callbacks to land there.
            var observable = fromFunc().ObserveOnDispatcher<TResult>();

            observable.Subscribe(callback, onError);
        }
    }
}
