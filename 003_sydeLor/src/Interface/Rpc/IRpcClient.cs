/*
 * Contract for a disposable remote-procedure client: typed synchronous calls, callback-based
 * asynchronous calls, cached lookups, parameter reads, and loading and saving of reconciled
 * records.
 */
namespace sydeLor.Interface.Rpc
{
    using Model;
    using Model.Document;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public interface IRpcClient : IDisposable
    {
        bool CallBool(string rpc, params object[] args);
        int CallInt(string rpc, params object[] args);
        string CallString(string rpc, params object[] args);
        IList<string> CallList(string rpc, params object[] args);
        /// <summary>
        /// The method returns nothing, so the result reaches the caller only through the callback.
        /// </summary>
        void CallStringAsync(string rpc, object[] args, Action<string> callback);
        void CallListAsync(string rpc, object[] args, Action<IList<string>> callback);
        string GetCachedValue(string RPCName);
        string GetCachedValue(string RPCName, int ID);
        string GetCachedValue(string RPCName, string ID);
        string GetCachedValue(string RPCName, params object[] args);
        /// <summary>
        /// Every GetParam overload defaults returnCached to true; the Entity overload with an
        /// instance number defaults it to 1.
        /// </summary>
        string GetParam(string AParamName, bool returnCached = true);
        string GetParam(string AParamName, string Entity, int Instance = 1, bool returnCached = true);
        string GetParam(string AParamName, string Entity, string Setting, bool returnCached = true);
        List<ReconciliationEvent> GetReconciledRecords(int patientHandle);
        ObservableCollection<string> GetSubSets(string prefix);
        bool SaveReconciledData(CdaDocumentRecord rec, string[] args);
    }
}
