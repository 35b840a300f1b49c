/*
 * Declares a disposable client for named remote calls, with typed synchronous results,
 * callback-based asynchronous results, cached lookups, parameter reads, and loading and saving of
 * reconciliation records.
 */
using System;
using System.Collections.Generic;
using sydeLor.Model;
using sydeLor.Model.Document;

namespace sydeLor.Util
{
    public interface IRpcClient : IDisposable
    {
        bool CallBool(string rpc, params object[] args);
        int CallInt(string rpc, params object[] args);
        string CallString(string rpc, params object[] args);
        IList<string> CallList(string rpc, params object[] args);

        /// <summary>
        /// The asynchronous calls take args as a plain array rather than params, and they hand the
        /// result to the callback instead of returning it.
        /// </summary>
        void CallStringAsync(string rpc, object[] args, Action<string> callback);
        void CallListAsync(string rpc, object[] args, Action<IList<string>> callback);

        string GetCachedValue(string rpcName);
        string GetCachedValue(string rpcName, int id);
        string GetCachedValue(string rpcName, string id);
        string GetCachedValue(string rpcName, params object[] args);

        /// <summary>
        /// Every GetParam overload defaults returnCached to true.
        /// </summary>
        string GetParam(string paramName, bool returnCached = true);
        string GetParam(string paramName, string entity, int instance = 1, bool returnCached = true);
        string GetParam(string paramName, string entity, string setting, bool returnCached = true);
        List<ReconciliationEvent> GetReconciledRecords(int patientHandle);
        System.Collections.ObjectModel.ObservableCollection<string> GetSubSets(string prefix);

        bool SaveReconciledData(CdaDocumentRecord rec, string[] args);

    }
}
