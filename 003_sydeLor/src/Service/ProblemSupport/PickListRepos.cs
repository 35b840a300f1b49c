/*
 * Wraps the server calls for problem pick lists: it lists the pick lists, lists the items of one
 * list, and deletes an item. Each list reply line is split on '^', and its pieces are mapped by
 * position into records collected in ObservableCollections. Status letters are expanded by
 * LongStatus. A delete reply is turned into an OperationResult by GetOperationResult. GetProvider
 * only reads a static cache.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using sydeLor.Model;
using sydeLor.Model.Problems;
using MSC.VC.Common.Extensions;
using NORVOTRO.Model;
using RpcClient = CDACommon.VueCentric.RpcClient;
using CDACommon.Extensions;

namespace sydeLor.Service.ProblemSupport
{
    public static class PickListRepos
        //So that we have better naming for the source MyPickListDef.Box and other elements.
    {
        
        /// <summary>
        /// Provider cache keyed by provider ID and read by GetProvider.
        /// </summary>
        private static Dictionary<string, StringId> _providers;
        
        /// <summary>
        /// Codes not listed are returned unchanged, for example "X" stays "X", and null stays null.
        /// </summary>
        private static string LongStatus(string status)
        {
            switch (status)
            {
                case "S":
                    return "Sub-Acute"; //acute -> low level of severity (especially one stage or condition), compare to chronic and chronic is sever.
                case "A":
                    return "Chronic"; //acute is low level of severity, compare to chronic. Chronic is severe. 
                case "E":
                    return "Episodic";
                case "O":
                    return "Social/Environmental";
                case "I":
                    return "Inactive";
                default:
                    return status;
            }
        }

        public static OperationResult DeleteSelectedPickListItem(string plIEN, string plItemIEN)
        {
            // The pick list IEN goes in the first piece, the item IEN in the seventh and "1" in
            // the eighth, with pieces two to six left empty.
            var argTemplate = $"{plIEN}^^^^^^{plItemIEN}^1";
            var result = RpcClient.CallString("BGOSNOPR SETITEM", new object[] { argTemplate });
            return GetOperationResult(result);
        }
        
        /// <summary>
        /// Returns null when the cache is unset or has no entry for the ID.
        /// </summary>
        public static StringId GetProvider(string providerId)
        {
            StringId provider = null;
            if (_providers != null)
                if (_providers.ContainsKey(providerId))
                {
                    provider = _providers[providerId];
                }
            return provider;
        }

        public static ObservableCollection<string> GetSubSets(string prefix)
        {
            // Forwards to RpmsDataRepository and wraps the result for binding.
            return RpmsDataRepository.GetSubSets(prefix).AsObservable();
        }
        
        public static ObservableCollection<PickListItemRecord> LoadPickListItems(string ien)
        {
            // The list IEN and three empty trailing pieces are sent as a single caret-delimited
            // argument.
            var res = RpcClient.CallList("BGOSNOPR GETITEMS", new object[] { ien + "^^^" });
            var lines = new ObservableCollection<PickListItemRecord>();
            foreach (var rpcResult in res)
            {
                // Each line must have at least ten pieces, or the indexing below throws. The sixth
                // piece is the frequency: empty gives 0, and non-numeric text makes
                // Convert.ToInt16 throw. The fifth piece is the status letter. DisplayValue
                // repeats the description.
                var results = rpcResult.Split('^');
                //This was originally intended to sort in the order: SNOMED Code, Display Name, Frequency Of Occurence,
                //Availability, Determined Use, and User Narrative.
                //but I've added SNOMED Descriptor as a Replacement for Display Name.
                var record = new PickListItemRecord
                {
                    IEN = results[0],
                    SNOMEDDesc = results[1],
                    SNOMEDDescID = results[2],
                    SNOMEDConceptID = results[3],
                    Freq = results[5] == "" ? 0 : Convert.ToInt16(results[5]),
                    Status = LongStatus(results[4]),
                    UserNarrative = results[6],
                    Rank = results[7],
                    Qualifiers = results[8],
                    Group = results[9],
                    DisplayValue = results[1],
                };
                lines.Add(record);
            }
            return lines;
        }

        /// <summary>
        /// Every reply line must have at least thirteen pieces, or building the record throws.
        /// </summary>
        public static ObservableCollection<PickListRecord> LoadPickLists()
        {
            //Better to return the fields as individually named items we can sort by or move around at will
            //without relying on a particular ordering of fields. Works ok for Diagnosis codes but no for 
            //pick lists with more rows.
            var res = RpcClient.CallList("BGOSNOPR GETCATS", new object[] { "^^^^" });
            var lines = new ObservableCollection<PickListRecord>();
            foreach (var rpcResult in res)
            {
                var results = rpcResult.Split('^');
                var pickListRecord = new PickListRecord
                {
                    PickListName = results[0],
                    IEN = results[1],
                    HospitalName = results[2],
                    HospitalIEN = results[3],
                    ClinicStopName = results[4],
                    ClinicStopIEN = results[5],
                    ProviderName = results[6],
                    ProviderIEN = results[7],
                    OwnerName = results[8],
                    OwnerIEN = results[9],
                    ProviderClassName = results[10],
                    ProviderClassIEN = results[11],
                    SNOMEDSubfile = results[12],
                };
                lines.Add(pickListRecord);
            }
            return lines;
        }

        /// <summary>
        /// A null reply yields an empty, successful result. Otherwise the first piece and the
        /// second piece, if any, are passed on, with the flag false only when the first piece
        /// starts with '-'. For example, "-1^Not found" gives "-1", "Not found" and false, and "5"
        /// gives "5", "" and true.
        /// </summary>
        private static OperationResult GetOperationResult(string rpcResponse)
        {
            if (rpcResponse == null)
                return new OperationResult("", "", true);

            var rsp = rpcResponse.Split('^');

            if (rsp.Length == 1) //Maybe this a leftover from a version of the code that passed just text?
                return new OperationResult(rsp[0], "", !rsp[0].StartsWith("-"));
            if (rsp.Length > 1)
                return new OperationResult(rsp[0], rsp[1], !rsp[0].StartsWith("-"));
            return new OperationResult("", "", true);
        }
    }
}
