/*
 * Contract for server calls: string and list replies come back synchronously, or a list arrives by
 * callback with an int handle that CancelAsyncCall accepts.
 */
using System;
using System.Collections.Generic;

namespace NORVOTRO.Interface.Rpc
{
    public interface IRpcClient
    {
        string CallString(string rpc, params object[] args);
        IList<string> CallList(string rpc, params object[] args);
        int CallListAsync(Action<int, System.Collections.Generic.IList<string>> callback, string rpc, params object[] args);
        bool CancelAsyncCall(int handle);
    }
}
