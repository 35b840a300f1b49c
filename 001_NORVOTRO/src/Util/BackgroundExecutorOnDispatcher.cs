/*
 * Runs a function through its delegate's BeginInvoke on a pool thread. It delivers the result to
 * callback, or the exception to onError, on the dispatcher of the thread that called ExecuteAsync.
 */
namespace NORVOTRO.Util {
    using System;
    using System.Reactive.Linq;
    using Interface.Util;

    public class BackgroundExecutorOnDispatcher : IBackgroundExecutor {
        public void ExecuteAsync<TResult> (Func<TResult> func, Action<TResult> callback, Action<Exception> onError) {
            var asyncMethod = Observable.FromAsyncPattern (func.BeginInvoke, func.EndInvoke);
            var observable = asyncMethod().ObserveOnDispatcher ();
            observable.Subscribe (callback, onError);
        }
    }
}
