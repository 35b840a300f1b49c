/*
 * Turns a session's RPC reply events into an IAsyncResult whose Data holds the converted reply.
 * The constructor stores the caller's callback, state and a converter from the raw reply string to
 * TResult. RPCCallback converts the reply, marks the result complete, signals the wait handle and
 * then invokes the callback. RPCCallbackError stores the error code and text, then completes the same way.
 */
using System;
using System.Threading;
using CIA_CSS;

namespace NORVOTRO.VueCentric.Rpc
{
  /// <summary>
  /// VC RPC Async result class.
  /// </summary>
  public class RpcAsyncResult<TResult> : IRpcAsyncResult<TResult>, ICSS_SessionEvents
  {
    readonly ManualResetEvent _manualReset;
    readonly Func<string, TResult> _converter;

    /// <summary>
    /// RPC Async result.
    /// </summary>
    /// <param name="callback"></param>
    /// <param name="asyncState"></param>
    /// <param name="converter"></param>
    public RpcAsyncResult(AsyncCallback callback, object asyncState, Func<string, TResult> converter)
    {
      AsyncState = asyncState;
      // The event starts unsignaled, so anyone waiting on AsyncWaitHandle (the same object) blocks
      // until RPCCallback or RPCCallbackError sets it.
      _manualReset = new ManualResetEvent(false);
      AsyncWaitHandle = _manualReset;
      CompletedSynchronously = false;
      IsCompleted = false;
      Callback = callback;
      _converter = converter;
    }

    /// <summary>
    /// User Async State.
    /// </summary>
    public object AsyncState { get; private set; }

    /// <summary>
    /// Wait handle.
    /// </summary>
    public WaitHandle AsyncWaitHandle { get; private set; }

    /// <summary>
    /// Was operation synchronous.
    /// </summary>
    public bool CompletedSynchronously { get; internal set; }

    /// <summary>
    /// Is the async operation completed.
    /// </summary>
    public bool IsCompleted { get; internal set; }

    /// <summary>
    /// Function to call when result is obtained.
    /// </summary>
    public AsyncCallback Callback { get; private set; }

    /// <summary>
    /// Not used.
    /// </summary>
    /// <param name="eventType"></param>
    /// <param name="eventStub"></param>
    public void EventCallback(string eventType, string eventStub) { }

    /// <summary>
    /// VC Callback.
    /// </summary>
    /// <param name="handle"></param>
    /// <param name="data"></param>
    public void RPCCallback(int handle, string data)
    {
      // Data is assigned before IsCompleted and the signal, so a waiter that wakes or polls
      // IsCompleted reads the converted value; if the converter throws, completion is never
      // marked.
      Data = _converter(data);
      IsCompleted = true;

      //signal result is ready
      _manualReset.Set();

      // The callback runs synchronously on whatever thread called RPCCallback, after the handle is
      // set, and receives this instance as its IAsyncResult.
      if (Callback != null)
        Callback(this);
    }

    /// <summary>
    /// Error from VC
    /// </summary>
    /// <param name="handle"></param>
    /// <param name="errorCode"></param>
    /// <param name="errorText"></param>
    public void RPCCallbackError(int handle, int errorCode, string errorText)
    {
      // The error fields are stored and Data is left as it was; completion is then marked, the
      // wait handle set and the callback invoked.
      ErrorCode = errorCode;
      ErrorText = errorText;
      IsCompleted = true;

      _manualReset.Set();

      if (Callback != null)
        Callback(this);
    }

    /// <summary>
    /// Result of the RPC. Will convert to the given type in the constructor.
    /// </summary>
    public TResult Data { get; private set; }

    /// <summary>
    /// If there was an RPC error.
    /// </summary>
    public int ErrorCode { get; private set; }

    /// <summary>
    /// Error text.
    /// </summary>
    public string ErrorText { get; private set; }
  }
}
