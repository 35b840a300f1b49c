/*
 * Wraps remote procedure calls for problem pick lists. Every method builds a caret-delimited
 * argument string, calls the server through RpcClient and turns the reply lines into records,
 * string pairs or an OperationResult. Read paths (LoadPickLists, LoadPickListItems and the lookup
 * methods) parse numbered pieces of each reply line into fields. Write paths (save, delete,
 * frequency, manager, merge, query) send a fixed piece layout and pass the reply to
 * GetOperationResult. LongStatus and ShortStatus translate status codes both ways, and the " *"
 * default marker added on load is stripped again by SavePickList. Each method catches its own
 * errors, reports them and returns null, an empty list or a failed result, so callers check return
 * values rather than catch exceptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using NORVOTRO.Util;
using static MSC.VC.Common.DateFunctions;
using CDACommon.Service.Message;
using CDACommon.VueCentric;

namespace NORVOTRO.Model.Repository
{
    /// <summary>
    /// Holds only static members, so methods can be called in any order; each call is one
    /// independent round trip to the server.
    /// </summary>
    public class PickListRepos
    {
        public static bool HasCACKey { get; set; }

        /// <summary>
        /// Joins the values with "^" in the given order, so an empty string still takes up its
        /// piece: Params("5", "", "1") gives "5^^1", which keeps later values at their expected
        /// positions.
        /// </summary>
        private static string Params(params string[] rowData)
        {
            return String.Join("^", rowData);
        }

        public static ObservableCollection<PickListRecord> LoadPickLists(int locIEN, int prvIEN, int mgrIEN, bool showAll, int prefFileNum, bool clearCache = false)
        {
            try
            {
                // Zero ids become empty pieces, which leaves that field unfiltered. The "^"
                // prepended in the call below makes piece 1 empty, so the location lands in piece
                // 2 and the manager in piece 4. With locIEN 12, prvIEN 0, mgrIEN 7, showAll true
                // and prefFileNum 0 the argument is "^12^^7^1^".
                var r = Params(locIEN == 0 ? "" : locIEN.ToString(), prvIEN == 0 ? "" : prvIEN.ToString(), mgrIEN == 0 ? "" : mgrIEN.ToString(), showAll ? "1" : "0", prefFileNum == 0 ? "" : prefFileNum.ToString());
                var rpcResults = RpcClient.CallList("BGOSNOPR GETCATS", new object[] { "^" + r });
                var pickListRecords = new List<PickListRecord>();
                //p1:fileroot | p2:IEN of Pick List | p3:HospitalLocation Name | p4:HospitalLocation IEN | p5:ClinicStop Name | p6:ClinicStop IEN |
                //p7:Provider Name | p8:Provider IEN | p9:Owner Name | p10:Owner IEN | p11:ProviderClass Name | p12:ProviderClass IEN | p13:SNOMED Subfile IEN
                //p14:PIP | p15: CanUseAsPOV | p16: IsUsersDefault
                foreach (var rpcResult in rpcResults)
                {
                    // Pieces are read by position as laid out above. Flags compare against exact
                    // strings, so anything other than "1" (or "Y" for CanUseAsPOV) reads as false.
                    var pickListRecord = new PickListRecord
                    {
                        Record = { Str = rpcResult.Piece("^", 1), SIEN = rpcResult.Piece("^", 2) },
                        HospitalLocation = { Str = rpcResult.Piece("^", 3), SIEN = rpcResult.Piece("^", 4) },
                        ClinicStop = { Str = rpcResult.Piece("^", 5), SIEN = rpcResult.Piece("^", 6) },
                        Provider = { Str = rpcResult.Piece("^", 7), SIEN = rpcResult.Piece("^", 8) },
                        Owner = { Str = rpcResult.Piece("^", 9), SIEN = rpcResult.Piece("^", 10) },
                        ProviderClass = { Str = rpcResult.Piece("^", 11), SIEN = rpcResult.Piece("^", 12) },
                        SNOMEDSubfile = rpcResult.Piece("^", 13),
                        PIP = rpcResult.Piece("^", 14) == "1",
                        CanUseAsPOV = rpcResult.Piece("^", 15) == "Y",
                        IsDefault = rpcResult.Piece("^", 16)=="1",
                    };
                    pickListRecords.Add(pickListRecord);
                }
                // An empty reply gives null rather than an empty collection, so callers must test
                // for null.
                if (pickListRecords.Count == 0)
                    return null;
                // Only the first reply line is checked for the default flag. Its name gets the "
                // *" suffix, which SavePickList detects and removes before sending the name back.
                // The suffix is part of the name when the sort below runs.
                if (pickListRecords[0].IsDefault)
                    pickListRecords[0].Record.Str += " *";
                var obsColl = new ObservableCollection<PickListRecord>();
                var sortedList = pickListRecords.OrderBy(item => item.Record.Str);
                int y = 0;
                foreach (var x in sortedList)
                {
                    // Index is the item's position in sorted order. Because Add puts the item at
                    // the end, Index also equals its position right after Add, which the Move
                    // relies on. With sorted names A, B (default), C: A is added at 0, B is added
                    // at 1 and moved to 0, then C is added at 2. The result is B, A, C, and B
                    // keeps Index 1.
                    x.Index = y;
                    obsColl.Add(x);
                    y++;
                    if (x.IsDefault)
                        obsColl.Move(x.Index, 0);
                }
                return obsColl;
            }
            catch (Exception ex)
            {
                // The error is shown to the user, and the method then falls through to return
                // null, the same as for an empty reply.
                MessageService.ErrorMessage("LoadPickLists error " + ex.Message, ex, "LoadPickLists Error");
            }
            return null;
        }

        //overload for supportManager
        public static ObservableCollection<PickListRecord> LoadPickLists(int mgrIen)
        {
            try
            {
                // Uses the main overload's layout with only the manager filter set, in piece 4, so
                // mgrIen 7 gives "^^^7^^". The parsing, default marking and ordering below repeat
                // the main overload, so a change to the reply layout has to be made in both.
                string filter = $"^^^{(mgrIen == 0 ? "" : mgrIen.ToString())}^^";
                var rpcResults = RpcClient.CallList("BGOSNOPR GETCATS", new object[] { filter });
                var pickListRecords = new List<PickListRecord>();
                //p1:fileroot | p2:IEN of Pick List | p3:HospitalLocation Name | p4:HospitalLocation IEN | p5:ClinicStop Name | p6:ClinicStop IEN |
                //p7:Provider Name | p8:Provider IEN | p9:Owner Name | p10:Owner IEN | p11:ProviderClass Name | p12:ProviderClass IEN | p13:SNOMED Subfile IEN
                //p14:PIP | p15: CanUsedAsPOV | p16: IsUsersDefault
                foreach (var rpcResult in rpcResults)
                {
                    var pickListRecord = new PickListRecord
                    {
                        Record = { Str = rpcResult.Piece("^", 1), SIEN = rpcResult.Piece("^", 2) },
                        HospitalLocation = { Str = rpcResult.Piece("^", 3), SIEN = rpcResult.Piece("^", 4) },
                        ClinicStop = { Str = rpcResult.Piece("^", 5), SIEN = rpcResult.Piece("^", 6) },
                        Provider = { Str = rpcResult.Piece("^", 7), SIEN = rpcResult.Piece("^", 8) },
                        Owner = { Str = rpcResult.Piece("^", 9), SIEN = rpcResult.Piece("^", 10) },
                        ProviderClass = { Str = rpcResult.Piece("^", 11), SIEN = rpcResult.Piece("^", 12) },
                        SNOMEDSubfile = rpcResult.Piece("^", 13),
                        PIP = rpcResult.Piece("^", 14) == "1",
                        CanUseAsPOV = rpcResult.Piece("^", 15) == "Y",
                        IsDefault = rpcResult.Piece("^", 16)=="1",
                    };
                    pickListRecords.Add(pickListRecord);
                }
                if (pickListRecords.Count == 0)
                    return null;
                if (pickListRecords[0].IsDefault)
                    pickListRecords[0].Record.Str += " *";
                var obsColl = new ObservableCollection<PickListRecord>();
                var sortedList = pickListRecords.OrderBy(item => item.Record.Str);
                int y = 0;
                foreach (var x in sortedList)
                {
                    x.Index = y;
                    obsColl.Add(x);
                    y++;
                    if (x.IsDefault)
                        obsColl.Move(x.Index, 0);
                }
                return obsColl;
            }
            catch (Exception ex)
            {
                MessageService.ErrorMessage("LoadPickLists error: " + ex.Message, ex, "LoadPickLists Error");
            }
            return null;
        }

        public static ObservableCollection<ItemRecord> LoadPickListItems(string pickListIen)
        {
            try
            {
                // The status text is set before the call and cleared as soon as it returns, before
                // any lines are parsed.
                Context.Session.EventFireLocal("STATUS", "Reading PickLists...");
                // Sends the list id in piece 1 followed by three empty pieces.
                var results = RpcClient.CallList("BGOSNOPR GETITEMS", pickListIen + "^^^");

                // Only this collection is returned; facility collects the unsorted items first.
                var user = new ObservableCollection<ItemRecord>();
                var facility = new ObservableCollection<ItemRecord>();
                Context.Session.EventFireLocal("STATUS", " ");
                foreach (var p in results)
                {
                    // One line with fewer than three pieces, such as a short error reply, discards
                    // the whole result and returns null, not just that line.
                    if (p.PieceCount("^") < 3) return null;
                    var p1 = p.Piece("^", 1);
                    // An empty id becomes 0. A non-numeric id or frequency makes Convert.ToInt32
                    // throw, and the catch below turns that into a null return.
                    int ien = !String.IsNullOrEmpty(p1) ? Convert.ToInt32(p1) : 0;
                    // LongStatus expands the status code. The ICD mapping in piece 12 has its ";"
                    // separators replaced by "|", so "A;B" is stored as "A|B".
                    var itemRecord = new ItemRecord()
                    {
                        IEN = ien,
                        SNOMEDDesc = p.Piece("^", 2),
                        SNOMEDDescID = p.Piece("^", 3),
                        SNOMEDConceptID = p.Piece("^", 4),
                        Status = LongStatus(p.Piece("^", 5)),
                        Freq = p.Piece("^", 6).IsEmpty() ? 0 : Convert.ToInt32(p.Piece("^", 6)),
                        UserNarrative = p.Piece("^", 7),
                        Rank = p.Piece("^", 8),
                        Qualifiers = p.Piece("^", 9),
                        Group = p.Piece("^", 10),
                        PreferredTerm = p.Piece("^", 11),
                        MappedICD = p.Piece("^", 12).Replace(";", "|"),
                        RequireLaterality = p.Piece("^", 13) == "1"
                    };
                    //p1:pickListItem.IEN | p2:Description | p3:DescID | p4:ConceptID | p5:Status | p6:Freq | p7:UserNarrative | p8Rank | p9:Qualifiers | p10:Group | p11:PreferredTerm | p12:ICD Mapping
                    if (itemRecord.SNOMEDDesc.Length > 0)
                        facility.Add(itemRecord);
                }
                // Lines with an empty description were skipped above. Sorting by Group and then by
                // description keeps each group's items together and alphabetical within the group.
                IOrderedEnumerable<ItemRecord> listSort = facility.OrderBy(item => item.Group).ThenBy(item => item.SNOMEDDesc);
                foreach (ItemRecord item in listSort)
                    user.Add(item);
                // An empty reply gives an empty collection here, unlike LoadPickLists, which
                // returns null.
                return user;
            }
            catch (Exception e)
            {
                MessageService.ErrorMessage("LoadPickListItems error: " + e.Message, e, "LoadPickListItems Error");
            }
            return null;
        }

        public static ObservableCollection<string> GetSubSets(string prefix)
        {
            var r = "";
            try
            {
                // Sends the prefix as the only argument and returns every reply line unchanged, in
                // server order.
                var results = RpcClient.CallList("BGOSNLK GETSUB", new object[] { prefix });
                var user = new ObservableCollection<string>();
                // r holds the first reply line in brackets only for the error message below; if
                // the call itself throws, r is still empty.
                r = "[" + results.FirstOrDefault() + "]";
                foreach (var p in results)
                    user.Add(p);
                return user;
            }
            catch (Exception e)
            {
                MessageService.ErrorMessage("GetSubSets error " + e.Message + "  Result Value: " + r, e, "GetSubSets Error");
            }
            return null;
        }

        public static OperationResult SubsetImport(string subsetname, string newName)
        {
            try
            {
                // Sends the subset name and the new list name as two separate arguments rather
                // than as one caret-joined string.
                var rpcResponse = RpcClient.CallString("BGOSNLK IMPORT", new object[] { subsetname, newName });
                return GetOperationResult(rpcResponse);
            }
            catch (Exception e)
            {
                // Errors here go to a plain MessageBox rather than MessageService, and the method
                // then returns a failed result with code -1.
                MessageBox.Show("SubsetImport error " + e.Message, "SubsetImport Error");
            }
            return GetOperationResult("-1");
        }

        /// <summary>
        /// Expands a one-letter status code to its display name. Any other input, including an
        /// empty string, is returned unchanged. ShortStatus is the exact inverse: "A" becomes
        /// "Chronic" and "Chronic" goes back to "A". Both tables must change together.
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
            if (status == "I")
                return "Inactive";
            if (status == "P")
                return "Personal Hx";
            if (status == "R")
                return "Routine/Admin";

            return status;
        }

        /// <summary>
        /// Converts a display name back to the code the server stores; a name not in the table is
        /// sent as it is.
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
            if (status == "Inactive")
                return "I";
            if (status == "Personal Hx")
                return "P";
            if (status == "Routine/Admin")
                return "R";

            return status;
        }

        public static OperationResult SavePickList(PickListRecord plr)
        {
            // Detects the " *" marker that LoadPickLists adds to the default list's name. The call
            // below then drops the last two characters, so "Renal *" is sent as "Renal".
            var restoreDefault = plr.Record.Str != null && plr.Record.Str.EndsWith(" *");
            try
            {
                // An empty name means the field was cleared, so its id is forced to "0" instead of
                // sending a stale id. These assignments change the caller's record in place. An
                // empty list name also sets the list id, piece 6, to "0", which the layout below
                // marks as an add. The owner sent is always the current user's handle, not
                // plr.Owner.
                if (String.IsNullOrEmpty(plr.Provider.Str))
                    plr.Provider.SIEN = "0";
                if (String.IsNullOrEmpty(plr.HospitalLocation.Str))
                    plr.HospitalLocation.SIEN = "0";
                if (String.IsNullOrEmpty(plr.ClinicStop.Str))
                    plr.ClinicStop.SIEN = "0";
                if (String.IsNullOrEmpty(plr.Record.Str))
                    plr.Record.SIEN = "0";
                if (String.IsNullOrEmpty(plr.ProviderClass.Str))
                    plr.ProviderClass.SIEN = "0";
                //p1:Name | p2:HospitalLocation IEN | p3:ClinicStop IEN |  p4:Provider IEN |  p5:Owner (UserId) | 
                //p6:IEN to edit or "0" to add | p7:ModLocking or "0" | p8:ProviderClass IEN | p9:Group defined by user |
                //p10:SNOMED Subfile IEN | p11:PIP | p12:hide | p13:CanUseAsPOV
                var rpcResponse = RpcClient.CallString("BGOSNOPR SETCAT", new object[] { Params(restoreDefault ? plr.Record.Str.Substring(0, plr.Record.Str.Length-2) : plr.Record.Str, plr.HospitalLocation.SIEN, plr.ClinicStop.SIEN, plr.Provider.SIEN, Context.User.Handle.ToString(), plr.Record.SIEN, "0", plr.ProviderClass.SIEN, plr.GroupDescriptor, plr.SNOMEDSubfile, plr.PIP ? "1" : "0", plr.Hide ? "1" : "0", plr.CanUseAsPOV ? "Y" : "") });
                // GetOperationResult parses the reply; a first piece starting with "-" marks
                // failure.
                return GetOperationResult(rpcResponse);
            }
            catch (Exception e)
            {
                MessageService.ErrorMessage("SavePickList error " + e.Message, e, "SavePickList Error");
            }
            return GetOperationResult("-1");
        }

        public static OperationResult SavePickListItem(string plIEN, ItemRecord plItem)
        {
            // The status is converted back to its code with ShortStatus. The item id goes in piece
            // 7, and the final "0" selects edit rather than delete.
            try
            {
                //0=Edit / 1=Delete
                var p = Params(plIEN, plItem.SNOMEDConceptID, plItem.SNOMEDDescID, ShortStatus(plItem.Status), plItem.Freq.ToString(), plItem.Group, plItem.IEN.ToString(), "0");
                var rpcResult = RpcClient.CallString("BGOSNOPR SETITEM", new object[] { p });
                return GetOperationResult(rpcResult);
            }
            catch (Exception e)
            {
                MessageService.ErrorMessage("SavePickListItem error " + e.Message, e, "SavePickListItem Error");
            }
            return GetOperationResult("-1");
        }

        public static OperationResult DeletePickList(PickListRecord plr)
        {
            // Five carets after the name put the list id in piece 6, followed by the delete flag
            // "1" in piece 7. For list "Renal" with id 42 the argument is "Renal^^^^^42^1".
            try
            {
                //p1:Name | p6:IEN of PL | p7:1=Delete
                var rpcResponse = RpcClient.CallString("BGOSNOPR SETCAT", new object[] { plr.Record.Str + "^^^^^" + plr.Record.SIEN + "^1" });
                return GetOperationResult(rpcResponse);
            }
            catch (Exception e)
            {
                MessageService.ErrorMessage("DeletePickList error " + e.Message, e, "DeletePickList Error");
            }
            return GetOperationResult("-1");
        }

        public static OperationResult DeletePickListItem(long plIEN, int plItemIEN)
        {
            // Six carets put the item id in piece 7, followed by "1" in piece 8. List 42 and item
            // 9 give "42^^^^^^9^1".
            try
            {
                //p1: plIEN | p7:plItemIEN | p8:Delete
                var rpcResponse = RpcClient.CallString("BGOSNOPR SETITEM", new object[] { plIEN + "^^^^^^" + plItemIEN + "^1" });
                return GetOperationResult(rpcResponse);
            }
            catch (Exception e)
            {
                MessageService.ErrorMessage("DeletePickListItem error " + e.Message, e, "DeletePickListItem Error");
            }
            return GetOperationResult("-1");
        }

        public static OperationResult SetFreq(long plIEN, ItemRecord plItem, int value)
        {
            // Piece 3 is always "0" and piece 4 carries the caller's value, so list 42, item 9 and
            // value 1 give "42^9^0^1".
            try
            {
                //p1: plIEN | p2:plItem.IEN | p3:DUZ | p4:F (Increment frequency default)
                var p = Params(plIEN.ToString(), plItem.IEN.ToString(), "0", value.ToString());
                var rpcResult = RpcClient.CallString("BGOSNOPR SETFREQ", new object[] { p });
                return GetOperationResult(rpcResult);
            }
            catch (Exception e)
            {
                MessageService.ErrorMessage("SetFreq error " + e.Message, e, "SetFreq Error");
            }
            return GetOperationResult("-1");
        }

        //Message is Optional
        private static OperationResult GetOperationResult(string rpcResponse)
        {
            // Piece 1 of the reply becomes the code through ToIntDef(0), and piece 2, if present,
            // becomes the message. The result counts as success unless piece 1 starts with "-". An
            // empty reply is a success with code 0. For example, "-1" gives code -1 with no
            // message and fails, while "12^Saved" gives code 12 with message "Saved" and succeeds.
            // Every write method returns GetOperationResult("-1") after an exception, which is a
            // failure with code -1.
            if (String.IsNullOrEmpty(rpcResponse))
                return new OperationResult(0, "", true);
            if (rpcResponse.PieceCount("^") == 1)
                return new OperationResult(rpcResponse.Piece("^", 1).ToIntDef(0), "", !rpcResponse.Piece("^", 1).StartsWith("-"));
            if (rpcResponse.PieceCount("^") > 1)
                return new OperationResult(rpcResponse.Piece("^", 1).ToIntDef(0), rpcResponse.Piece("^", 2), !rpcResponse.Piece("^", 1).StartsWith("-"));
            return new OperationResult(0, "", true);
        }

        public static List<StringId> GetProviders(string startFrom, int direction, int maxRows)
        {
            var result = new List<StringId>();
            try
            {
                // Sends four separate arguments; a maxRows of -1 is sent as an empty value, and
                // the other values are passed unchanged.
                var response = RpcClient.CallList("BEHOPTPL LISTSEL", new object[] { "1", startFrom, direction, maxRows == -1 ? "" : maxRows.ToString() });
                // The blank first entry is added only after the call returns, so a call that
                // throws leaves an empty list. Each reply line is split on "^" into a StringId.
                result.Add(new StringId("", ""));
                result.AddRange(response.Select(item => new StringId(item.Split('^'))));
            }
            catch (Exception ex)
            {
                MessageService.ErrorMessage("GetProviders error " + ex.Message, ex, "GetProviders Error");
            }
            return result;
        }

        public static List<StringId> GetHospitalLocations(string startFrom, int direction, int maxRows)
        {
            var result = new List<StringId>();
            try
            {
                // Piece 1 selects what is searched. Pieces 3 to 5 carry the start text, the
                // direction and the row limit (-1 is sent as empty), piece 7 holds an expression
                // passed to the server, and piece 9 is ".01". With startFrom "CL", direction 1 and
                // maxRows 20 the argument is "44^^CL^1^20^^I $$ACTHLOC(Y)^^.01".
                var lastField = string.Format("44^^{0}^{1}^{2}^^I $$ACTHLOC(Y)^^.01", startFrom, direction, maxRows == -1 ? "" : maxRows.ToString());
                var response = RpcClient.CallList("BGOUTL DICLKUP", new object[] { lastField });
                result.Add(new StringId("", ""));
                result.AddRange(response.Select(item => new StringId(item.Split('^'))));
            }
            catch (Exception ex)
            {
                MessageService.ErrorMessage("GetHospitalLocations error " + ex.Message, ex, "GetHospitalLocations Error");
            }
            return result;
        }

        public static List<StringId> GetProviderClasses(string startFrom, int direction, int maxRows)
        {
            var result = new List<StringId>();
            try
            {
                // Same layout as GetHospitalLocations with a different piece 1 and nothing in
                // piece 7; the result also starts with a blank entry.
                var lastField = string.Format("7^^{0}^{1}^{2}^^^^.01", startFrom, direction, maxRows == -1 ? "" : maxRows.ToString());
                var response = RpcClient.CallList("BGOUTL DICLKUP", new object[] { lastField });
                result.Add(new StringId("", ""));
                result.AddRange(response.Select(item => new StringId(item.Split('^'))));
            }
            catch (Exception ex)
            {
                MessageService.ErrorMessage("GetProviderClasses error " + ex.Message, ex, "GetProviderClasses Error");
            }
            return result;
        }

        public static List<StringId> GetClinicStops(string startFrom, int direction, int maxRows)
        {
            var result = new List<StringId>();
            try
            {
                // Same layout again with its own piece 1. A failed call returns an empty list, not
                // null.
                var lastField = string.Format("40.7^^{0}^{1}^{2}^^^^.01", startFrom, direction, maxRows == -1 ? "" : maxRows.ToString());
                var response = RpcClient.CallList("BGOUTL DICLKUP", new object[] { lastField });
                result.Add(new StringId("", ""));
                result.AddRange(response.Select(item => new StringId(item.Split('^'))));
            }
            catch (Exception ex)
            {
                MessageService.ErrorMessage("GetClinicStops error " + ex.Message, ex, "GetClinicStops Error");
            }
            return result;
        }

        public static ObservableCollection<StringId> GetPickListManagers(PickListRecord plr)
        {
            // A null record returns null without calling the server.
            if (plr == null)
                return null;
            try
            {
                var response = RpcClient.CallList("BGOSNOPR GETMGRS", new object[] { plr.Record.SIEN });
                var result = new ObservableCollection<StringId>();
                foreach (var item in response)
                {
                    // A line whose first piece starts with "-" is an error line. It becomes an
                    // entry whose text is "Error: " plus piece 2 and whose second value is the
                    // negative code, so errors appear in the list alongside real managers. Normal
                    // lines pass piece 1 and piece 2 in that order.
                    var s=item.Piece("^", 1).StartsWith("-")
                        ? new StringId("Error: " + item.Piece("^", 2), item.Piece("^", 1))
                        : new StringId(item.Piece("^", 1), item.Piece("^", 2));
                    result.Add(s);
                }
                return result;
            }
            catch (Exception ex)
            {
                MessageService.ErrorMessage("GetPickListManagers error " + ex.Message, ex, "GetPickListManagers Error");
            }
            return null;
        }
        public static List<StringId> GetManagers(string startFrom, int direction, int maxRows)
        {
            try
            {
                // Builds the same lookup layout as GetHospitalLocations, but through Params.
                // Unlike the other lookups, the result has no blank first entry, and a failure
                // returns null rather than an empty list.
                var r = Params("200", "", startFrom, direction.ToString(), maxRows == -1 ? ""
                   : maxRows.ToString(), "", "I $$ACTPRV(Y)", "", ".01");
                var rpcResult = RpcClient.CallList("BGOUTL DICLKUP", new object[] { r });
                return rpcResult.Select(item => new StringId(item.Split('^'))).ToList();
            }
            catch (Exception ex)
            {
                MessageService.ErrorMessage("GetManagers error " + ex.Message, ex, "GetManagers Error");
            }

            return null;
        }
        public static OperationResult AddManager(PickListRecord plr, StringId mgr)
        {
            try
            {
                // Sends the list id, then the manager id, then "1" to add. DeleteManager sends the
                // same first two pieces with "0".
                var r = Params(plr.Record.SIEN, mgr.SIEN, "1");
                var rpcResult = RpcClient.CallString("BGOSNOPR SETMGR", new object[] { r });
                return GetOperationResult(rpcResult);
            }
            catch (Exception ex)
            {
                MessageService.ErrorMessage("AddManager error " + ex.Message, ex, "AddManager Error");
            }
            return GetOperationResult("-1");
        }
        public static OperationResult DeleteManager(PickListRecord plr, StringId mgr)
        {
            try
            {
                // Same layout as AddManager, with flag "0" to remove the manager.
                var r = Params(plr.Record.SIEN, mgr.SIEN, "0");
                var rpcResult = RpcClient.CallString("BGOSNOPR SETMGR", new object[] { r });
                return GetOperationResult(rpcResult);
            }
            catch (Exception ex)
            {
                MessageService.ErrorMessage("DeleteManager error " + ex.Message, ex, "DeleteManager Error");
            }
            return GetOperationResult("-1");
        }
        public static OperationResult MergePickLists(PickListRecord fromPickList, PickListRecord toPickList)
        {
            try
            {
                // The source list id goes in piece 1 and the target in piece 2; swapping the
                // arguments swaps source and target on the server.
                var r = Params(fromPickList.Record.SIEN,toPickList.Record.SIEN);
                var rpcResult = RpcClient.CallString("BGOSNOP2 CLONE", new object[] { r });
                return GetOperationResult(rpcResult);
            }
            catch (Exception ex)
            {
                MessageService.ErrorMessage("MergePickLists error " + ex.Message, ex, "MergePickLists Error");
            }
            return GetOperationResult("-1");
        }
        public static OperationResult QueryPickLists(PickListQueryRecord queryRecord)
        {
            try
            {
                // The list id is sent as it is, while a "0" id in any of the other four filters
                // becomes an empty piece. DateToFMDateStr converts both dates, and MaxHits is
                // piece 8. The returned result holds only the reply's code and message.
                var r = Params(queryRecord.PickList.Record.SIEN,queryRecord.Provider.SIEN=="0" ? "" : queryRecord.Provider.SIEN, queryRecord.ClinicStop.SIEN=="0" ? "" : queryRecord.ClinicStop.SIEN,queryRecord.ProviderClass.SIEN=="0" ? "" : queryRecord.ProviderClass.SIEN,queryRecord.HospitalLocation.SIEN=="0" ? "":queryRecord.HospitalLocation.SIEN,DateToFMDateStr(queryRecord.StartDate),DateToFMDateStr(queryRecord.EndDate),queryRecord.MaxHits.ToString());
                var rpcResult = RpcClient.CallString("BGOSNOP2 QUERY", new object[] { r });
                return GetOperationResult(rpcResult);
            }
            catch (Exception ex)
            {
                MessageService.ErrorMessage("QueryPickLists error " + ex.Message, ex, "QueryPickLists Error");
            }
            return GetOperationResult("-1");
        }
    }

}
