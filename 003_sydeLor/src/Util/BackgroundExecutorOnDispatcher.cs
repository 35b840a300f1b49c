/*
 * Runs func on a pool thread through BeginInvoke/EndInvoke, then passes its result or exception to
 * callback or on_error on the calling thread's dispatcher.
 */
using System;
using NORVOTRO.Interface.Util;
using System.Reactive.Linq;

namespace sydeLor.Util
{
    public class BackgroundExecutorOnDispatcher : IBackgroundExecutor
    {
        public void ExecuteAsync<TResult>(Func<TResult> func, Action<TResult> callback, Action<Exception> on_error)
        {
            var factory = Observable.FromAsyncPattern<TResult>(func.BeginInvoke, func.EndInvoke);
            var calc_obsv = factory().ObserveOnDispatcher();
            var disp = calc_obsv.Subscribe(callback, on_error);           
        }
    }
}
