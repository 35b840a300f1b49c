/*
 * Wraps RPC calls for problem pick lists: each public method sends a caret-delimited argument
 * through one static client, then splits each returned line on '^' into record fields or a result.
 * The client is stored only by the public constructor, so that constructor must run before the
 * instance from Get() or the static item loader makes any call. The private constructor behind
 * Get() leaves the client untouched.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using sydeLor.Model;
using sydeLor.Model.Problems;
using sydeLor.Util;

namespace sydeLor.Service.ProblemSupport
{
    public class PickListRepos
    {
        /// <summary>
        /// Shared by every instance and by the static loader; each public construction overwrites
        /// it.
        /// </summary>
        private static IRpcClient _rpcClient;
        private static readonly PickListRepos Instance = new PickListRepos();
        /// <summary>
        /// Read by GetProvider; while it is null, every lookup yields null.
        /// </summary>
        private static Dictionary<string, StringId> _providers;

        private PickListRepos()
        {
        }

        public PickListRepos(IRpcClient rpcClient)
        {
            _rpcClient = rpcClient;
        }

        /// <summary>
        /// Expands a one-letter status code to its name, e.g. "A" gives "Chronic"; any other value,
        /// including null, comes back unchanged.
        /// </summary>
        private static string LongStatus(string status)
        {
            if (status == "S")
                return "Sub-Acute";
            if (status == "A")
                return "Chronic";
            if (status == "E")
                return "Episodic";
            if (status == "O")
                return "Social/Environmental";
            return (status == "I") ? "Inactive" : status;
        }

        /// <summary>
        /// Reverse of LongStatus: "Chronic" gives "A"; unmatched text is returned as is.
        /// </summary>
        private static string ShortStatus(string status)
        {
            if (status == "Sub-Acute")
                return "S";
            if (status == "Chronic")
                return "A";
            if (status == "Episodic")
                return "E";
            if (status == "Social/Environmental")
                return "O";
            return (status == "Inactive") ? "I" : status;
        }

        public static PickListRepos Get()
        {
            return Instance;
        }

        /// <summary>
        /// Execute RPC GETCATS returns Category list. The RPC has only one
        /// parameter, store it with no change.
        /// </summary>
        /// <returns></returns>
        public ObservableCollection<PickListRecord> LoadPickLists()
        {
            // The single argument is four carets, i.e. five empty pieces. Each returned line needs
            // at least 13 '^' pieces, or the column reads below throw IndexOutOfRangeException.
            var response =
                _rpcClient.CallList("BGOSNOPR GETCATS", new object[] { "^^^^" });
            var results = new ObservableCollection<PickListRecord>();
            foreach (var str in response)
            {
                var columns = str.Split('^');
                var model = new PickListRecord
                {
                    PickListName = columns[0],  // category description
                    IEN = columns[1],
                    HospitalName = columns[2],
                    HospitalIEN = columns[3],
                    ClinicStopName = columns[4],
                    ClinicStopIEN = columns[5],
                    ProviderName = columns[6],
                    ProviderIEN = columns[7],
                    OwnerName = columns[8],
                    OwnerIEN = columns[9],
                    ProviderClassName = columns[10],
                    ProviderClassIEN = columns[11],
                    SNOMEDSubfile = columns[12]
                };
                results.Add(model);
            }

            return results;
        }

        /// <summary>
        /// Execute RPC GETITEMS returns item in the category or pick list.
        /// Need to change Status from CHAR to LongStatus on return.
        /// </summary>
        /// <returns></returns>
        public static ObservableCollection<PickListItemRecord> LoadPickListItems( String ien )
        {
            // For ien "12" the argument is "12^^^". Each returned line needs at least 10 pieces.
            var response =
                _rpcClient.CallList("BGOSNOPR GETITEMS", new object[] { ien + "^^^" });
            var results = new ObservableCollection<PickListItemRecord>();
            foreach (var str in response)
            {
                var columns = str.Split('^');
                // Freq is 0 for an empty field and otherwise goes through Convert.ToInt16, so
                // non-numeric text throws FormatException and values above 32767 throw
                // OverflowException. DisplayValue repeats the description from column 1.
                var model = new PickListItemRecord
                {
                    IEN = columns[0],
                    SNOMEDDesc = columns[1],
                    SNOMEDDescID = columns[2],
                    SNOMEDConceptID = columns[3],
                    Status = LongStatus(columns[4]),
                    Freq = ( !(columns[5].IsEmpty()) ? Convert.ToInt16(columns[5] ) : 0 ),
                    UserNarrative = columns[6],
                    Rank = columns[7],
                    Qualifiers = columns[8],
                    Group = columns[9],
                    DisplayValue = columns[1]
                };
                results.Add(model);
            }

            return results;
        }

        public StringId GetProvider(string providerId)
        {
            StringId provider = null;
            // A null providerId with a loaded map makes ContainsKey throw ArgumentNullException.
            if (_providers != null)
                if (_providers.ContainsKey(providerId))
                {
                    provider = _providers[providerId];
                }

            return provider;
        }

        public OperationResult DeleteSelectedPickListItem(string plIEN, string plItemIEN)
        {
            // For list "5" and item "9" this builds "5^^^^^^9^1": the list IEN is piece 1, the
            // item IEN piece 7 and 1 piece 8.
            var ar = plIEN + "^^^^^^" + plItemIEN + "^1";
            var response = _rpcClient.CallString("BGOSNOPR SETITEM", new object[] { ar });
            return GetOperationResult(response);
        }

        /// <summary>
        /// A leading '-' in the first piece marks failure: "-1^Not found" gives ("-1", "Not found",
        /// false) and "1" gives ("1", "", true). A null response counts as success with empty
        /// texts.
        /// </summary>
        private OperationResult GetOperationResult(string rpcResponse)
        {
            if (rpcResponse == null)
                return new OperationResult("", "", true);

            var response = rpcResponse.Split('^');
            if (response.Length == 1)
                return new OperationResult(response[0], "", !(response[0].StartsWith("-")));
            if (response.Length > 1)
                return new OperationResult(response[0], response[1], !(response[0].StartsWith("-")));

            return new OperationResult("", "", true);
        }

        /// <summary>
        /// Retrieves the subsets used to load the Subsets dropdown.
        /// </summary>
        /// <param name="prefix">[Optional] Prefix to list item names by.</param>
        /// <returns></returns>
        public ObservableCollection<string> GetSubSets(string prefix)
        {
            return _rpcClient.GetSubSets(prefix);
        }
    }
}
