/*
 * Wraps RPC calls to the server with an in-memory cache that lives for the whole process, keyed by
 * the RPC name and its arguments. Parameter lookups use the cache unless returnCached is false.
 * Subset lists are cached per prefix and queried again while they are empty. Reconciled records
 * are read one per returned line. Saving builds a ^-delimited header line, sends it with the
 * detail arguments, fires a local CIR event for the patient, and on success writes a new IEN and
 * the responsible party back onto the record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sydeLor.Model;
using sydeLor.Model.Document;
using CDACommon.VueCentric;

namespace sydeLor.Service
{
    public static class RpmsDataRepository
    {
        /// <summary>
        /// Nothing shown here removes entries, so a cached value stays until the process ends.
        /// </summary>
        private static readonly Dictionary<string, string> _cachedValues = new Dictionary<string, string>();
        /// <summary>
        /// Created on the first GetSubSets call.
        /// </summary>
        private static Dictionary<string, List<string>> _subSets;

        public static string GetCachedValue(string rpcName)
        {
            // With no arguments the key is the RPC name alone.
            return GetCachedValue(rpcName, new object[0]);
        }

        public static string GetCachedValue(string rpcName, int id)
        {
            // The integer becomes a string, so GetCachedValue("X", 5) and GetCachedValue("X", "5")
            // share the key "X^5".
            return GetCachedValue(rpcName, new object[] { id.ToString() });
        }

        public static string GetCachedValue(string rpcName, string id)
        {
            return GetCachedValue(rpcName, new object[] { id });
        }

        /// <summary>
        /// Make an RPC call and cache the returned value
        /// </summary>
        /// <param name="rpcName">name of rpc to execute</param>
        /// <param name="args">optional array of params</param>
        /// <returns></returns>
        public static string GetCachedValue(string rpcName, params object[] args)
        {
            // Each argument adds "^" and its text, and a null argument adds only "^". For example,
            // GetParam("P", "USR", 1) gives the key "CIAVMRPC GETPAR^P^USR^1".
            string key = rpcName;
            foreach (var arg in args)
                key += "^" + (arg != null ? arg.ToString() : null);

            // The RPC runs only on a miss. If the call throws, nothing is stored, and an empty
            // reply is cached like any other.
            if (!_cachedValues.ContainsKey(key))
                _cachedValues.Add(key, RpcClient.CallString(rpcName, args));

            return _cachedValues[key];
        }


        /// <summary>
        /// Load an RPMS parameter value using CIAVMRPC GETPAR, cached unless returnCached is false. Be very judicious when calling this
        /// method to prevent multiple unnecessary RPC calls.
        /// </summary>
        /// <param name="paramName">Full name of the param the look for</param>
        /// <returns>Value assigned or edited to the param</returns>
        public static string GetParam(string paramName, bool returnCached = true)
        {
            if (returnCached) return GetCachedValue("CIAVMRPC GETPAR", paramName);
            // A fresh call does not update the cache, so later cached reads may still return the
            // older value.
            return RpcClient.CallString("CIAVMRPC GETPAR", new object[] { paramName });
        }

        /// <summary>
        /// Load an RPMS parameter value using CIAVMRPC GETPAR, cached unless returnCached is false. Be very judicious when calling this
        /// method to prevent multiple unnecessary RPC calls.
        /// </summary>
        /// <param name="paramName">Full name of the param the look for</param>
        /// <param name="entity">Possible values are 'USR','LOC','DIV','SYS'.</param>
        /// <param name="instance">Possible values are 0 or 1</param>
        /// <param name="returnCached"></param>
        /// <returns>Value assigned or edited to the param</returns>
        public static string GetParam(string paramName, string entity, int instance = 1, bool returnCached = true)
        {
            if (returnCached) return GetCachedValue("CIAVMRPC GETPAR", paramName, entity, instance.ToString());
            return RpcClient.CallString("CIAVMRPC GETPAR", new object[] { paramName, entity, instance.ToString() });

        }

        /// <summary>
        /// Load an RPMS parameter value using CIAVMRPC GETPAR, cached unless returnCached is false. Be very judicious when calling this
        /// method to prevent multiple unnecessary RPC calls.
        /// </summary>
        /// <param name="paramName"></param>
        /// <param name="entity">possible values 'ALL'</param>
        /// <param name="setting"></param>
        /// <param name="returnCached"></param>
        /// <returns></returns>
        public static string GetParam(string paramName, string entity, string setting, bool returnCached = true)
        {
            if (returnCached) return GetCachedValue("CIAVMRPC GETPAR", paramName, entity, setting);
            return RpcClient.CallString("CIAVMRPC GETPAR", new object[] { paramName, entity, setting });
        }

        /// <summary>
        /// Multi-valued version of <see cref="GetParam(string, bool)"/>
        /// </summary>
        /// <param name="paramName"></param>
        /// <returns></returns>
        public static IList<string> GetParamList(string paramName)
        {
            // Never cached, so every call is a round trip.
            return RpcClient.CallList("CIAVMRPC GETPARLI", new object[] { paramName });
        }

        public static List<ReconciliationEvent> GetReconciledRecords(int patientHandle)
        {
            var retVal = new List<ReconciliationEvent>();
            // Each returned line is parsed into one ReconciliationEvent.
            var result = RpcClient.CallList("BEHOCIR1 PTCCD", new object[] { patientHandle });

            foreach (var record in result)
            {
                retVal.Add(new ReconciliationEvent(record));
            }

            return retVal;
        }

        /// <summary>
        /// Get the list of all subsets for the specified prefix e.g. CAL.H.P will return a list
        /// [0]=1^CAL.H.P.ACTIVE
        /// [0]=2^CAL.H.P.INACTIVE
        /// </summary>
        /// <param name="prefix"></param>
        /// <returns></returns>
        public static IList<string> GetSubSets(string prefix)
        {
            if (_subSets == null) _subSets = new Dictionary<string, List<string>>();

            List<string> sets;

            if (_subSets.Keys.Contains(prefix))
                sets = _subSets[prefix];
            else
            {
                sets = new List<string>();
                _subSets.Add(prefix, sets);
            }

            // An empty list, whether new or left empty by an earlier failure, causes the query to
            // run again.
            if (sets.Count == 0)
            {
                string result = "";

                try
                {
                    var res = RpcClient.CallList("BGOSNLK GETSUB", new object[] { prefix });

                    // Holds the first reply line so that the error message below can show it.
                    result = "[" + res.FirstOrDefault() + "]";
                    foreach (var str in res)
                    {
                        sets.Add(str);
                    }
                }
                catch (Exception ex)
                {
                    // The error is shown to the user and the list is returned as it stands, so the
                    // next call tries again.
                    CDACommon.Service.Message.MessageService.ErrorMessage("GetSubSets(" + prefix + ") error. Result Value: " + result, ex);
                }
            }
            return sets;
        }

        /// <summary>
        /// Saves the CIR data to the underlying RPMS data store
        /// </summary>
        public static bool SaveReconciledData(CdaDocumentRecord rec, string[] args) {
            var result = false;
            // A new record receives the IEN created by the save call, so it
            // is not left with an empty IEN.

            if (rec != null) {
                // An IEN that starts with "N" marks an unsaved record. It is sent as null, which
                // becomes an empty first piece. The header pieces are IEN, patient handle,
                // responsible party (sent only when Class is set), image IEN, source, then the
                // allergy, problem and medication dates in FileMan format, with an empty piece for
                // a date that has no value.
                var ien = rec.IEN.StartsWith("N") ? null : rec.IEN;

                // The first line is always the header for the CIR DOC entity
                var line = ien + "^" + Context.Patient.Handle + "^" + (string.IsNullOrEmpty(rec.Class) ? "" : rec.ResponsibleParty) + "^" + rec.ImageIen + "^" + rec.Source + "^" +
                           (rec.AllergyDateTime.HasValue ? MSC.VC.Common.DateFunctions.DateToFMDateStr(rec.AllergyDateTime.Value) : "") + "^" +
                           (rec.ProblemDateTime.HasValue ? MSC.VC.Common.DateFunctions.DateToFMDateStr(rec.ProblemDateTime.Value) : "") + "^" +
                           (rec.MedicationDateTime.HasValue ? MSC.VC.Common.DateFunctions.DateToFMDateStr(rec.MedicationDateTime.Value) : "");
                // The header line and the caller's argument array travel as the two parameters of
                // one call.
                var res = RpcClient.CallString("BEHOCIR SET", new object[] {line, args});

                // Fired after every call whose record is not null, whether the save succeeded or
                // not.
                Context.Session.EventFireLocal(string.Format("CIR.{0}", Context.Patient.Handle), "");


                // Any non-empty reply counts as success.
                result = !string.IsNullOrEmpty(res);

                if (result) {
                    // If a new record it needs an IEN
                    if (string.IsNullOrEmpty(ien))
                        rec.IEN = res;

                    // Set the responsible party property to the CURRENT user for new or any new sub-records
                    if (string.IsNullOrEmpty(rec.Class) && string.IsNullOrEmpty(rec.ResponsibleParty))
                        rec.ResponsibleParty = Context.User.Name;
                }
            }
            // False when rec is null, and in that case no RPC is made and no event is fired.
            return result;
        }
    }
}
