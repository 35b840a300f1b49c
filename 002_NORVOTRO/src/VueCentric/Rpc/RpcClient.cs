/*
 * Wraps the session's RPC calls for callers of IRpcClient. Synchronous string and list calls go
 * through Context.Session, and list replies arrive as comma text that is parsed into a string
 * array. Asynchronous list calls are handed to the common library's RpcClient, which returns a
 * handle. As a session event sink, the class dispatches replies by handle to callbacks held in two
 * dictionaries and removes each entry before invoking it. Errors are shown to the user as a
 * message, and CancelAsyncCall aborts a handle and drops its callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NORVOTRO.Interface.Rpc;
using CIA_CSS;
using MSC.VC.Common;
using CDACommon.Service.Message;
using CDACommon.VueCentric;

namespace NORVOTRO.VueCentric.Rpc
{
  /// <summary>
  /// Client to make RPC calls.
  /// </summary>
  public class RpcClient : IRpcClient, ICSS_SessionEvents
  {
    /// <summary>
    /// Both maps are keyed by the async call handle, and a reply is looked up in the string map
    /// first.
    /// </summary>
    readonly Dictionary<int, Action<string>> _stringCallbacks = new Dictionary<int, Action<string>>();
    readonly Dictionary<int, Action<int, IList<string>>> _listCallbacks = new Dictionary<int, Action<int, IList<string>>>();

    /// <summary>
    /// Make RPC call with given parameters.
    /// </summary>
    /// <param name="rpc">Name of the RPC to call.</param>
    /// <param name="args">Parameters to call the RPC with.</param>
    /// <returns>Result of the call as a string.</returns>
    public string CallString(string rpc, params object[] args)
    {
      // The session returns object; the cast throws InvalidCastException for any non-string value
      // but passes null through.
      object result = Context.Session.CallRPCStr(rpc, args);
      return (string)result;
    }

    /// <summary>
    /// Make RPC call with given parameters.
    /// </summary>
    /// <param name="rpc">Name of the RPC to call.</param>
    /// <param name="args">Parameters to call the RPC with.</param>
    /// <returns>Result of the call as a list of string.</returns>
    public IList<string> CallList(string rpc, params object[] args)
    {
      string result = Context.Session.CallRPCList(rpc, args);
      return GetList(result);
    }

    /// <summary>
    /// Make RPC call with given parameters.
    /// </summary>
    /// <param name="callback">Function to call with call back handle and result.</param>
    /// <param name="rpc">Name of the RPC to call.</param>
    /// <param name="args">Parameters to call the RPC with.</param>
    /// <returns>Handle of the call back.</returns>
    public int CallListAsync(Action<int, IList<string>> callback, string rpc, params object[] args)
    {
      // The returned handle is the value to pass to CancelAsyncCall.
      int handle = CDACommon.VueCentric.RpcClient.CallListAsync(rpc, args, callback, null);

      return handle;
    }

    /// <summary>
    /// ToArray(typeof(string)) yields a string[], so the returned IList&lt;string&gt; is fixed-size
    /// and Add or Remove on it throw NotSupportedException.
    /// </summary>
    IList<string> GetList(string data)
    {
      var list = new ArrayList();
      Utility.CommaTextToList(data, list);
      return ((string[])list.ToArray(typeof (string)));
    }

    void ICSS_SessionEvents.EventCallback(string eventType, string eventStub)
    {
    }

    /// <summary>
    /// RPC Call back.
    /// </summary>
    void ICSS_SessionEvents.RPCCallback(int handle, string data)
    {
      // The entry is removed before the callback runs, so it fires at most once and a second reply
      // for the same handle is ignored.
      if (_stringCallbacks.ContainsKey(handle) == true)
      {
        Action<string> stringCallback = _stringCallbacks[handle];
        _stringCallbacks.Remove(handle);
        stringCallback(data);
      }
      else if (_listCallbacks.ContainsKey(handle) == true)
      {
        var listCallback = _listCallbacks[handle];
        _listCallbacks.Remove(handle);
        IList<string> list = GetList(data);
        listCallback(handle, list);
      }

    }

    void ICSS_SessionEvents.RPCCallbackError(int handle, int errorCode, string errorText)
    {
      // The handle and error code go into the caption, and the server's error text is the message
      // body.
      MessageService.ErrorMessage(errorText, string.Format("Error in Async RPC {0} ({1})", handle, errorCode));
    }

    /// <summary>
    /// Cancel the given async call back handle.
    /// </summary>
    /// <param name="handle"></param>
    public bool CancelAsyncCall(int handle)
    {
      Context.Session.CallRPCAbort(handle);

      // The abort is sent whether or not a callback is stored; because || short-circuits, the list
      // map is checked only if the string map lacked the handle, and false means neither held it.
      return _stringCallbacks.Remove(handle) || _listCallbacks.Remove(handle);
    }
  }
}
