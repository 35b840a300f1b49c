/*
 * Wraps the server's pick-list RPCs for a desktop client: it loads pick lists and their items,
 * saves, deletes and merges them, and manages their managers, and it runs lookups for providers,
 * locations, provider classes and clinic stops. Every call goes through one shared static RPC
 * client, with arguments joined into caret-delimited strings and result rows split by piece
 * position. Write calls return an OperationResult parsed from the reply's first two pieces. Errors
 * are caught in each method, shown in a message box, and turned into null, a partial list or a
 * "-1" result. A REFRESH session event empties the three static caches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using NORVOTRO.Interface.Rpc;
using NORVOTRO.Util;
using NORVOTRO.VueCentric.Rpc;
using CIA_CSS;
using CSS_User;
using MSC.VC.Common;

namespace NORVOTRO.Model.Repository
{
    public class PickListRepos : ICSS_SessionEvents
    {
        /// <summary>
        /// Created once in the static constructor and shared by every static method, so all RPCs in
        /// this class go through the same client instance.
        /// </summary>
        private static readonly IRpcClient RPCClient;

        /// <summary>
        /// Three static caches keyed by string or int; ClearCache and the REFRESH event empty all
        /// three together.
        /// </summary>
        private static readonly Cache<string, IList<string>> PickLists2 = new Cache<string, IList<string>>(20);
        private static readonly Cache<int, IList<string>> PickLists = new Cache<int, IList<string>>(20);
        private static readonly Cache<string, IList<string>> PickListItems = new Cache<string, IList<string>>(50);

        /// <summary>
        /// Read through VCInit on every access rather than stored, so each use gets whatever
        /// session VCInit returns at that moment.
        /// </summary>
        private static ICSS_Session Session { get { return VCInit.VCSession(); } }
        /// <summary>
        /// The current user; SavePickList sends its Handle as the fifth piece of the SETCAT
        /// arguments.
        /// </summary>
        private static ICSS_User Provider { get { return VCInit.VCUser(); } }
        public static bool HasCACKey { get; set; }

        static PickListRepos()
        {
            RPCClient = new RpcClient();
        }


        /// <summary>
        /// Private, so only code inside this class can create an instance; an instance registers
        /// with the session and subscribes to REFRESH so EventCallback can clear the caches.
        /// </summary>
        private PickListRepos()
        {
            Session.RegisterObject(this);
            Session.EventSubscribe("REFRESH", this);
        }

        /// <summary>
        /// Undoes the REFRESH subscription made in the constructor when the instance is finalized.
        /// </summary>
        ~PickListRepos()
        {
            Session.EventUnsubscribe("REFRESH", this);
        }


        private static void ClearCache()
        {
            PickLists2.Clear();
            PickLists.Clear();
            PickListItems.Clear();
        }

        /// <summary>
        /// Joins values with carets in the order given, keeping empty values as empty pieces, e.g.
        /// Params("5", "", "1") gives "5^^1".
        /// </summary>
        private static string Params(params string[] rowData)
        {
            return String.Join("^", rowData);
        }

		/// <summary>
		/// Sends location, provider, manager, show-all flag and preferred file number to GETCATS,
		/// maps each 16-piece row to a PickListRecord, and returns the lists sorted by name with
		/// the default list moved to the top, or null when there are no rows or an error occurs.
		/// </summary>
		public static ObservableCollection<PickListRecord> LoadPickLists(int locIEN, int prvIEN, int mgrIEN, bool showAll, int prefFileNum, bool clearCache = false)
		{
			try
			{
				if (clearCache)
				{
					ClearCache();
				}
                // Zero ids become empty pieces, e.g. locIEN 12, prvIEN 0, mgrIEN 0, showAll true,
                // prefFileNum 0 gives "12^^^1^"; the leading caret added in the call makes it
                // "^12^^^1^".
                var tmpParams = Params((locIEN == 0 ? "" : locIEN.ToString()), (prvIEN == 0 ? "" : prvIEN.ToString()), (mgrIEN == 0 ? "" : mgrIEN.ToString()), showAll ? "1" : "0", (prefFileNum == 0 ? "" : prefFileNum.ToString()));
				var items = RPCClient.CallList("BGOSNOPR GETCATS", "^" + tmpParams);
				var pickLists = new ObservableCollection<PickListRecord>();
				foreach (var piece in items)
				{
					var item = new PickListRecord
                    {
                        Record = { Str = piece.Piece("^", 1), SIEN = piece.Piece("^", 2) },
                        HospitalLocation = { Str = piece.Piece("^", 3), SIEN = piece.Piece("^", 4) },
                        ClinicStop = { Str = piece.Piece("^", 5), SIEN = piece.Piece("^", 6) }, 
                        Provider = { Str = piece.Piece("^", 7), SIEN = piece.Piece("^", 8) }, 
                        Owner = { Str = piece.Piece("^", 9), SIEN = piece.Piece("^", 10) }, 
                        ProviderClass = { Str = piece.Piece("^", 11), SIEN = piece.Piece("^", 12) }, 
                        SNOMEDSubfile = piece.Piece("^", 13), 
                        PIP = piece.Piece("^", 14) == "1",
                        CanUseAsPOV = piece.Piece("^", 15) == "Y", 
                        IsDefault = piece.Piece("^", 16) == "1"
                    };
                    pickLists.Add(item);
				}
				// An empty reply gives null rather than an empty collection, so callers must check
				// for null.
				if (pickLists.Count == 0) return null;
				// The " *" marker is added only when the first row as returned by the server is
				// the default; SavePickList strips it again before saving.
				if (pickLists[0].IsDefault) { pickLists[0].Record.Str = pickLists[0].Record.Str + " *"; }
                var pickLists2 = new ObservableCollection<PickListRecord>();
                var pickLists3 = pickLists.OrderBy(item => item.Record.Str);
                int j = 0;
                foreach (var item in pickLists3)
                {
                    // Index records the item's position in the sorted order, not its final
                    // position: with sorted names A, B, C and B as default, B gets Index 1 and is
                    // then moved to 0, giving B, A, C.
                    item.Index = j++;
                    pickLists2.Add(item);
                    if (item.IsDefault)
                    {
                        // Works because the item was just appended at position Index, as long as
                        // no earlier item was moved.
                        pickLists2.Move(item.Index, 0);
                    }
                }
				return pickLists2;
			}
			catch (Exception ex)
			{
				MessageBox.Show("LoadPickLists error " + ex.Message, "LoadPickLists Error");
			}
			return null;
		}

        /// <summary>
        /// Same row mapping, sorting and default handling as the other overload, but only the
        /// manager id is sent, as the fourth piece: mgrIen 7 gives "^^^7^^".
        /// </summary>
        public static ObservableCollection<PickListRecord> LoadPickLists(int mgrIen)
        {
            try
            {
                var items = RPCClient.CallList("BGOSNOPR GETCATS", "^^^" + (mgrIen == 0 ? "" : mgrIen.ToString()) + "^^");
                var pickLists = new ObservableCollection<PickListRecord>();
                foreach (var piece in items)
                {
                    var item = new PickListRecord
                    {
                        Record = { Str = piece.Piece("^", 1), SIEN = piece.Piece("^", 2) },
                        HospitalLocation = { Str = piece.Piece("^", 3), SIEN = piece.Piece("^", 4) },
                        ClinicStop = { Str = piece.Piece("^", 5), SIEN = piece.Piece("^", 6) },
                        Provider = { Str = piece.Piece("^", 7), SIEN = piece.Piece("^", 8) },
                        Owner = { Str = piece.Piece("^", 9), SIEN = piece.Piece("^", 10) },
                        ProviderClass = { Str = piece.Piece("^", 11), SIEN = piece.Piece("^", 12) },
                        SNOMEDSubfile = piece.Piece("^", 13),
                        PIP = piece.Piece("^", 14) == "1",
                        CanUseAsPOV = piece.Piece("^", 15) == "Y",
                        IsDefault = piece.Piece("^", 16) == "1"
                    };
                    pickLists.Add(item);
                }
                if (pickLists.Count == 0) return null;
                if (pickLists[0].IsDefault) { pickLists[0].Record.Str = pickLists[0].Record.Str + " *"; }
                var pickLists2 = new ObservableCollection<PickListRecord>();
                var pickLists3 = pickLists.OrderBy(item => item.Record.Str);
                int j = 0;
                foreach (var item in pickLists3)
                {
                    item.Index = j++;
                    pickLists2.Add(item);
                    if (item.IsDefault)
                    {
                        pickLists2.Move(item.Index, 0);
                    }
                }
                return pickLists2;
            }
            catch (Exception ex)
            {
                MessageBox.Show("LoadPickLists error " + ex.Message, "LoadPickLists Error");
            }
            return null;
        }

        /// <summary>
        /// Loads the items of one pick list from GETITEMS and returns them sorted by Group and then
        /// by description, or null on a short row or an error.
        /// </summary>
        public static ObservableCollection<ItemRecord> LoadPickListItems(string pickListIen)
        {
            try
            {
                // Shows a status message for the duration of the RPC; it is blanked again right
                // after the call returns, and also in the catch block.
                Session.EventFireLocal("STATUS", "Reading PickLists...");
                var items = RPCClient.CallList("BGOSNOPR GETITEMS", pickListIen + "^^^");
                var pickListItems = new ObservableCollection<ItemRecord>();
                var pickListItems2 = new ObservableCollection<ItemRecord>();
                Session.EventFireLocal("STATUS", " ");
                foreach (var piece in items)
                {
                    // Any row with fewer than three pieces aborts the whole load and returns null,
                    // dropping rows already read.
                    if (piece.PieceCount("^") < 3)
                        return null;
                    var item = new ItemRecord
                    {
                        IEN = piece.Piece("^", 1).ToIntDef(0),
                        SNOMEDDesc = piece.Piece("^", 2),
                        SNOMEDDescID = piece.Piece("^", 3),
                        SNOMEDConceptID = piece.Piece("^", 4),
                        Status = LongStatus(piece.Piece("^", 5)),
                        Freq = (piece.Piece("^", 6).IsEmpty()) ? 0 : Convert.ToInt32(piece.Piece("^", 6)),
                        UserNarrative = piece.Piece("^", 7),
                        Rank = piece.Piece("^", 8),
                        Qualifiers = piece.Piece("^", 9),
                        Group = piece.Piece("^", 10),
                        PreferredTerm = piece.Piece("^", 11),
                        MappedICD = piece.Piece("^", 12).Replace(";", "|"),
                        RequireLaterality = piece.Piece("^", 13) == "1"
                    };
                    // Rows with an empty description are dropped rather than shown as blank
                    // entries.
                    if (item.SNOMEDDesc.Length > 0)
                    {
                        pickListItems2.Add(item);
                    }
                }
                var pickListItems3 = pickListItems2.OrderBy(item => item.Group).ThenBy(item => item.SNOMEDDesc);
                foreach (var item in pickListItems3)
                {
                    pickListItems.Add(item);
                }
                return pickListItems;
            }
            catch (Exception ex)
            {
                Session.EventFireLocal("STATUS", " ");
                MessageBox.Show("LoadPickListItems error " + ex.Message, "LoadPickListItems Error");
            }
            return null;
        }


        /// <summary>
        /// Returns every line that GETSUB returns for the prefix, unchanged and in server order, or
        /// null on error.
        /// </summary>
        public static ObservableCollection<string> GetSubSets(string prefix)
        {
            string list = "";
            try
            {
                var listItems = RPCClient.CallList("BGOSNLK GETSUB", prefix);
                var outputItems = new ObservableCollection<string>();
                // Keeps the first returned line in brackets so the error message can show part of
                // the reply if the copy loop fails.
                list = "[" + listItems.FirstOrDefault() + "]";
                foreach (var piece in listItems)
                {
                    outputItems.Add(piece);
                }
                return outputItems;
            }
            catch (Exception ex)
            {
                MessageBox.Show("GetSubSets error " + ex.Message + "  Result Value: " + list, "GetSubSets Error");
            }
            return null;
        }

        /// <summary>
        /// Sends the subset name and new name as two separate RPC arguments and returns the parsed
        /// reply, or a failed "-1" result if the call throws.
        /// </summary>
        public static OperationResult SubsetImport(string subsetname, string newName)
        {
            try
            {
                var result = RPCClient.CallString("BGOSNLK IMPORT", subsetname, newName);
                return GetOperationResult(result);
            }
            catch (Exception ex)
            {
                MessageBox.Show("SubsetImport error " + ex.Message, "SubsetImport Error");
            }
            return GetOperationResult("-1");
        }

        /// <summary>
        /// Maps a one-letter status code to its display text; unknown codes, including empty ones,
        /// pass through unchanged.
        /// </summary>
        private static string LongStatus(string status)
        {
            if (status == "S") return "Sub-Acute";
            if (status == "A") return "Chronic";
            if (status == "E") return "Episodic";
            if (status == "O") return "Social/Environmental";
            if (status == "I") return "Inactive";
            if (status == "P") return "Personal Hx";
            if (status == "R") return "Routine/Admin";
            return status;
        }

        /// <summary>
        /// Exact inverse of LongStatus for the seven known labels; any other text is returned as
        /// is, so a raw code survives a round trip.
        /// </summary>
        private static string ShortStatus(string status)
        {
            if (status == "Sub-Acute") return "S";
            if (status == "Chronic") return "A";
            if (status == "Episodic") return "E";
            if (status == "Social/Environmental") return "O";
            if (status == "Inactive") return "I";
            if (status == "Personal Hx") return "P";
            if (status == "Routine/Admin") return "R";
            return status;
        }

        /// <summary>
        /// Sends a pick list's header to SETCAT, with piece 7 set to "0"; DeletePickList calls the
        /// same RPC with "1" in that piece.
        /// </summary>
        public static OperationResult SavePickList(PickListRecord plr)
        {
			// Detects the " *" default marker that LoadPickLists may append, so the name can be
			// sent without it.
			var markedDefault = plr.Record.Str != null && plr.Record.Str.EndsWith(" *");
            try
            {
                //Must have defaults for these in case the text is deleted
                if (string.IsNullOrEmpty(plr.Provider.Str)) { plr.Provider.SIEN = "0"; }
                // These fields on plr are changed in place, so the caller's record keeps the "0"
                // ids after the call.
                if (string.IsNullOrEmpty(plr.HospitalLocation.Str)) { plr.HospitalLocation.SIEN = "0"; }
                if (string.IsNullOrEmpty(plr.ClinicStop.Str)) { plr.ClinicStop.SIEN = "0"; }
                if (string.IsNullOrEmpty(plr.Record.Str)) { plr.Record.SIEN = "0"; }
                if (string.IsNullOrEmpty(plr.ProviderClass.Str)) { plr.ProviderClass.SIEN = "0"; }
				var result =
					RPCClient.CallString("BGOSNOPR SETCAT",
						Params((markedDefault ? plr.Record.Str.Substring(0, plr.Record.Str.Length - 2) : plr.Record.Str),
							plr.HospitalLocation.SIEN, plr.ClinicStop.SIEN, plr.Provider.SIEN, Provider.Handle.ToString(),
                            plr.Record.SIEN, "0", plr.ProviderClass.SIEN, plr.GroupDescriptor, plr.SNOMEDSubfile, plr.PIP ? "1" : "0", plr.Hide ? "1" : "0", plr.CanUseAsPOV ? "Y" : ""));
                return GetOperationResult(result);
            }
            catch (Exception ex)
            {
                MessageBox.Show("DeletePickList error " + ex.Message, "DeletePickList Error");
            }
            return GetOperationResult("-1");
        }

        /// <summary>
        /// Sends one item to SETITEM as eight pieces: list id, concept id, description id, short
        /// status, frequency, group, item id and "0".
        /// </summary>
        public static OperationResult SavePickListItem(string plIEN, ItemRecord plItem)
        {
            try
            {
                var result =
                    RPCClient.CallString("BGOSNOPR SETITEM", Params(plIEN, plItem.SNOMEDConceptID, plItem.SNOMEDDescID, ShortStatus(plItem.Status), plItem.Freq.ToString(), plItem.Group, plItem.IEN.ToString(), "0"));
                return GetOperationResult(result);
            }
            catch (Exception ex)
            {
                MessageBox.Show("SavePickListItem error " + ex.Message, "SavePickListItem Error");
            }
            return GetOperationResult("-1");
        }

        /// <summary>
        /// Sends the name, four empty pieces, the record id in piece 6 and "1" in piece 7, e.g.
        /// "Asthma^^^^^42^1"; in SavePickList that seventh piece is "0".
        /// </summary>
        public static OperationResult DeletePickList(PickListRecord plr)
        {
            try
            {
                var result = RPCClient.CallString("BGOSNOPR SETCAT", plr.Record.Str + "^^^^^" + plr.Record.SIEN + "^1");
                return GetOperationResult(result);
            }
            catch (Exception ex)
            {
                MessageBox.Show("DeletePickList error " + ex.Message, "DeletePickList Error");
            }
            return GetOperationResult("-1");
        }

        /// <summary>
        /// Mirrors SavePickListItem's layout: the list id in piece 1, five empty pieces, the item
        /// id in piece 7 and "1" in piece 8, e.g. 10 and 3 give "10^^^^^^3^1".
        /// </summary>
        public static OperationResult DeletePickListItem(long plIEN, int plItemIEN)
        {
            try
            {
                var result = RPCClient.CallString("BGOSNOPR SETITEM", plIEN + "^^^^^^" + plItemIEN + "^1");
                return GetOperationResult(result);
            }
            catch (Exception ex)
            {
                MessageBox.Show("DeletePickListItem error " + ex.Message, "DeletePickListItem Error");
            }
            return GetOperationResult("-1");
        }

        /// <summary>
        /// Sends list id, item id, "0" and the new frequency, e.g. "10^3^0^5" for a frequency of 5.
        /// </summary>
        public static OperationResult SetFreq(long plIEN, ItemRecord plItem, int value)
        {
            try
            {
                var result = RPCClient.CallString("BGOSNOPR SETFREQ", Params(plIEN.ToString(), plItem.IEN.ToString(), "0", value.ToString()));
                return GetOperationResult(result);
            }
            catch (Exception ex)
            {
                MessageBox.Show("SetFreq error " + ex.Message, "SetFreq Error");
            }
            return GetOperationResult("-1");
        }

        /// <summary>
        /// Turns a write RPC's reply into an OperationResult from the first piece as an integer (0
        /// if not numeric), the second piece as text, and a flag that is false only when the first
        /// piece starts with "-".
        /// </summary>
        private static OperationResult GetOperationResult(string rpcResponse)
        {
            // A null reply is treated as a success with code 0 and no text.
            if (rpcResponse == null)
            {
                return new OperationResult(0, "", true);
            }
            if (rpcResponse.PieceCount("^") == 1)
            {
                // A single-piece reply carries no text, e.g. "-1" gives code -1 with the flag
                // false; this is also the result every catch block in this class builds.
                return new OperationResult(rpcResponse.Piece("^", 1).ToIntDef(0), "", !rpcResponse.Piece("^", 1).StartsWith("-"));
            }
            if (rpcResponse.PieceCount("^") > 1)
            {
                // With two or more pieces only the first two are used, e.g. "5^Saved^x" gives code
                // 5, text "Saved" and the flag true.
                return new OperationResult(rpcResponse.Piece("^", 1).ToIntDef(0), rpcResponse.Piece("^", 2), !rpcResponse.Piece("^", 1).StartsWith("-"));
            }
            return new OperationResult(0, "", true);
        }

        /// <summary>
        /// Returns provider choices from LISTSEL, starting with a blank entry; on error the list
        /// holds whatever was added before the exception, possibly nothing.
        /// </summary>
        public static List<StringId> GetProviders(string startFrom, int direction, int maxRows)
        {
            var providerItems = new List<StringId>();
            try
            {
                const int pickListEntriesSelect = 1;
                // A maxRows of -1 is sent as an empty argument; the other values go through
                // unchanged as separate RPC arguments.
                var items = RPCClient.CallList("BEHOPTPL LISTSEL", pickListEntriesSelect.ToString(), startFrom, direction, maxRows == -1 ? "" : maxRows.ToString());
                // The blank first entry gives selection lists an empty choice; GetManagers does
                // not add one.
                providerItems.Add(new StringId("", ""));
                providerItems.AddRange(items.Select(item => new StringId(item.Split('^'))));
            }
            catch (Exception ex)
            {
                MessageBox.Show("GetProviders error " + ex.Message, "GetProviders Error");
            }
            return providerItems;
        }

        public static List<StringId> GetHospitalLocations(string startFrom, int direction, int maxRows)
        {
            var locationItems = new List<StringId>();
            try
            {
                const int hospitalLocationDirectoryFile = 44;
                // Builds the DICLKUP argument string with file number 44, e.g. startFrom "CL",
                // direction 1, maxRows 10 gives "44^^CL^1^10^^I $$ACTHLOC(Y)^^.01".
                var parameters = string.Format("{0}^^{1}^{2}^{3}^^I $$ACTHLOC(Y)^^.01", hospitalLocationDirectoryFile, startFrom, direction, maxRows == -1 ? "" : maxRows.ToString());
                var items = RPCClient.CallList("BGOUTL DICLKUP", parameters);
                locationItems.Add(new StringId("", ""));
                locationItems.AddRange(items.Select(item => new StringId(item.Split('^'))));
            }
            catch (Exception ex)
            {
                MessageBox.Show("GetHospitalLocations error " + ex.Message, "GetHospitalLocations Error");
            }
            return locationItems;
        }
        
        public static List<StringId> GetProviderClasses(string startFrom, int direction, int maxRows)
        {
            var providerClasses = new List<StringId>();
            try
            {
                const int provderClassFile = 7;
                // Same layout as the hospital location lookup but with file 7 and an empty seventh
                // piece.
                var parameters = string.Format("{0}^^{1}^{2}^{3}^^^^.01", provderClassFile, startFrom, direction, maxRows == -1 ? "" : maxRows.ToString());
                var items = RPCClient.CallList("BGOUTL DICLKUP", parameters);
                providerClasses.Add(new StringId("", ""));
                providerClasses.AddRange(items.Select(item => new StringId(item.Split('^'))));
            }
            catch (Exception ex)
            {
                MessageBox.Show("GetProviderClasses error " + ex.Message, "GetProviderClasses Error");
            }
            return providerClasses;
        }
        
        public static List<StringId> GetClinicStops(string startFrom, int direction, int maxRows)
        {
            var clinicStops = new List<StringId>();
            try
            {
                const string clinicStopFile = "40.7";
                // Same lookup layout with the file number given as the string "40.7" and an empty
                // seventh piece.
                var parameters = string.Format("{0}^^{1}^{2}^{3}^^^^.01", clinicStopFile, startFrom, direction, maxRows == -1 ? "" : maxRows.ToString());
                var items = RPCClient.CallList("BGOUTL DICLKUP", parameters);
                clinicStops.Add(new StringId("", ""));
                clinicStops.AddRange(items.Select(item => new StringId(item.Split('^'))));
            }
            catch (Exception ex)
            {
                MessageBox.Show("GetClinicStops error " + ex.Message, "GetClinicStops Error");
            }
            return clinicStops;
        }

        /// <summary>
        /// Returns null for a null record; otherwise lists the managers of the pick list from
        /// GETMGRS.
        /// </summary>
        public static ObservableCollection<StringId> GetPickListManagers(PickListRecord plr)
        {
            if (plr == null) return null;
            try
            {
                var items = RPCClient.CallList("BGOSNOPR GETMGRS", plr.Record.SIEN);
                var pickListItems = new ObservableCollection<StringId>();
                foreach (var piece in items)
                {
                    // Rows whose first piece starts with "-" become an entry whose text is "Error:
                    // " plus the second piece and whose id is the negative code, so server errors
                    // appear as list entries.
                    var item = piece.Piece("^", 1).StartsWith("-") ?
                        new StringId("Error: " + piece.Piece("^", 2), piece.Piece("^", 1)) :
                        new StringId(piece.Piece("^", 1), piece.Piece("^", 2));
                    pickListItems.Add(item);
                }
                return pickListItems;
            }
            catch (Exception ex)
            {
                MessageBox.Show("GetPickListManagers error " + ex.Message, "GetPickListManagers Error");
            }
            return null;
        }
        
        /// <summary>
        /// Unlike the other lookups, this one adds no blank first entry and returns null on error
        /// instead of a list.
        /// </summary>
        public static List<StringId> GetManagers(string startFrom, int direction, int maxRows)
        {
            try
            {
                const int providerFile = 200;
                // Built with Params instead of string.Format, but gives the same nine-piece layout
                // with file 200, e.g. "200^^SM^1^^^I $$ACTPRV(Y)^^.01" when maxRows is -1.
                var parameters = Params(providerFile.ToString(), "", startFrom, direction.ToString(), maxRows == -1 ? "" : maxRows.ToString(), "", "I $$ACTPRV(Y)", "", ".01");
                var items = RPCClient.CallList("BGOUTL DICLKUP", parameters);
                return items.Select(item => new StringId(item.Split('^'))).ToList();
            }
            catch (Exception ex)
            {
                MessageBox.Show("GetManagers error " + ex.Message, "GetManagers Error");
            }
            return null;
        }

        /// <summary>
        /// AddManager and DeleteManager call SETMGR with the same pieces and differ only in the
        /// third: "1" adds the manager and "0" removes it.
        /// </summary>
        public static OperationResult AddManager(PickListRecord plr, StringId mgr)
        {
            try
            {
                var result = RPCClient.CallString("BGOSNOPR SETMGR", Params(plr.Record.SIEN, mgr.SIEN, "1"));
                return GetOperationResult(result);
            }
            catch (Exception ex)
            {
                MessageBox.Show("AddManager error " + ex.Message, "AddManager Error");
            }
            return GetOperationResult("-1");
        }

        public static OperationResult DeleteManager(PickListRecord plr, StringId mgr)
        {
            try
            {
                var result = RPCClient.CallString("BGOSNOPR SETMGR", Params(plr.Record.SIEN, mgr.SIEN, "0"));
                return GetOperationResult(result);
            }
            catch (Exception ex)
            {
                MessageBox.Show("DeleteManager error " + ex.Message, "DeleteManager Error");
            }
            return GetOperationResult("-1");
        }
        
        /// <summary>
        /// Sends the source list's id first and the target's second to CLONE, so swapping the
        /// arguments reverses the direction of the merge.
        /// </summary>
        public static OperationResult MergePickLists(PickListRecord fromPickList, PickListRecord toPickList)
        {
            try
            {
                var result = RPCClient.CallString("BGOSNOP2 CLONE", Params(fromPickList.Record.SIEN, toPickList.Record.SIEN));
                return GetOperationResult(result);
            }
            catch (Exception ex)
            {
                MessageBox.Show("MergePickLists error " + ex.Message, "MergePickLists Error");
            }
            return GetOperationResult("-1");
        }
        
        /// <summary>
        /// Ids of "0", which SavePickList uses for cleared fields, are sent as empty pieces; the
        /// dates are converted with DateFunctions.DateToFMDateStr before sending.
        /// </summary>
        public static OperationResult QueryPickLists(PickListQueryRecord queryRecord)
        {
            try
            {
                var result = RPCClient.CallString("BGOSNOP2 QUERY",
                    Params(queryRecord.PickList.Record.SIEN,
                        queryRecord.Provider.SIEN == "0" ? "" : queryRecord.Provider.SIEN, 
                        queryRecord.ClinicStop.SIEN == "0" ? "" : queryRecord.ClinicStop.SIEN, 
                        queryRecord.ProviderClass.SIEN == "0" ? "" : queryRecord.ProviderClass.SIEN, 
                        queryRecord.HospitalLocation.SIEN == "0" ? "" : queryRecord.HospitalLocation.SIEN,
                        DateFunctions.DateToFMDateStr(queryRecord.StartDate),
                        DateFunctions.DateToFMDateStr(queryRecord.EndDate),
                        queryRecord.MaxHits.ToString()));
                return GetOperationResult(result);
            }
            catch (Exception ex)
            {
                MessageBox.Show("QueryPickLists error " + ex.Message, "QueryPickLists Error");
            }
            return GetOperationResult("-1");
        }

        /// <summary>
        /// Clears all three caches whenever the session raises REFRESH; other event types are
        /// ignored.
        /// </summary>
        void ICSS_SessionEvents.EventCallback(string eventType, string eventStub)
        {
            if (eventType == "REFRESH")
            {
                ClearCache();
            }
        }

        /// <summary>
        /// Empty because this class makes no use of RPC callbacks; the interface still requires the
        /// method.
        /// </summary>
        void ICSS_SessionEvents.RPCCallback(int handle, string data)
        {
        }

        void ICSS_SessionEvents.RPCCallbackError(int handle, int errorCode, string errorText)
        {
        }
    }
}
