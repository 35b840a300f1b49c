/*
 * Small abstractions for creating objects, showing a busy animation, running work in the
 * background and repeating timed actions, so that code depends on interfaces rather than on
 * concrete services. The generic IFactory variants fix Create at zero to four typed arguments,
 * while the non-generic IFactory creates by type, optionally with a name.
 */
using System;

namespace NORVOTRO.Interface.Util
{
    #region Factory
    public interface IFactory
    {
        T Create<T>();
        T Create<T>(string name);
        object Create(Type t);
        object Create(Type t, string name);
    }
    public interface IFactory<T>
    {
        T Create();
    }

    public interface IFactory<T, TARG1>
    {
        T Create(TARG1 one);
    }

    public interface IFactory<T, TARG1, TARG2>
    {
        T Create(TARG1 one, TARG2 two);
    }

    public interface IFactory<T, TARG1, TARG2, TARG3>
    {
        T Create(TARG1 one, TARG2 two, TARG3 three);
    }

    public interface IFactory<T, TARG1, TARG2, TARG3, TARG4>
    {
        T Create(TARG1 one, TARG2 two, TARG3 three, TARG4 four);
    }
    #endregion Factory

    public interface IProgressAnimationNotifier
    {
        bool ShowProgressAnimation { get; set; }
    }

    public interface IBackgroundExecutor
    {
        /// <summary>
        /// Outcomes are split between two delegates: callback receives the result, and onError
        /// receives the exception.
        /// </summary>
        void ExecuteAsync<TResult>(Func<TResult> func, Action<TResult> callback, Action<Exception> onError);
    }

    public interface ITimer
    {
        void Start(TimeSpan interval, Action action);
        void Stop();
    }
}
