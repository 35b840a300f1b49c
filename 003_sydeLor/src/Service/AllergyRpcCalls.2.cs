/*
 * Wraps the allergy remote procedure calls for the current patient behind one shared instance.
 * Init starts three asynchronous loads of lookup tables: information sources, event types, and
 * reactions with severities and symptoms. The instance is flagged initialized once all three
 * report completion. The symptom load pages through the server list in successive calls and raises
 * OnSignsAndSymptomsUpdated as entries arrive, and the getters read those cached tables, so they
 * depend on the loads having finished. On the save side, signed reconciliation rows are sent as
 * subscripted rows, with the call chosen by each row's action text and failures collected as
 * AcceptErrorModel entries.
 */
using sydeLor.VueCentric;
using sydeLor.Util;
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Windows;
using sydeLor.ViewModel.Allergies;
using sydeLor.Model;
using sydeLor.Model.Allergies;
using MSC.VC.Common;
using sydeLor.Views;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace sydeLor.Service
{
    public class AllergyRpcCalls
    {
        #region Singleton implementation
        /// <summary>
        /// The single instance is built when the class is first used; both flags start false so the
        /// first Init call does the loading.
        /// </summary>
        static readonly AllergyRpcCalls Instance = new AllergyRpcCalls() { IsInitialized = false, IsInitializing = false };
        #endregion

        /// <summary>
        /// Resolved again from VCInit on every access rather than cached, so each call uses
        /// whatever session that returns at the time.
        /// </summary>
        private static CIA_CSS.ICSS_Session Session { get { return MSC.VC.Common.VCInit.VCSession(); } }

        /// <summary>
        /// Also fetched on each access; Patient.Handle is what every patient-scoped call below
        /// passes to the server.
        /// </summary>
        private static CSS_Patient.ICSS_Patient Patient { get { return MSC.VC.Common.VCInit.VCPatient(); } }

        /// <summary>
        /// Set by Init; the asynchronous loaders and UpdateWithRPMSAllergyDetails use it, while the
        /// save and lookup calls go through Session directly.
        /// </summary>
        private VueCentric.RpcClient _rpcClient;

        /// <summary>
        /// done is true only when the paging load in the private LoadSignsAndSymptoms reaches its
        /// last page; every other raise passes false.
        /// </summary>
        public delegate void SignsAndSymptomsUpdatedHandler(object sender, bool done);

        public event SignsAndSymptomsUpdatedHandler OnSignsAndSymptomsUpdated;

        private void SignsAndSymptomsUpdated(bool done)
        {
            if (OnSignsAndSymptomsUpdated != null) OnSignsAndSymptomsUpdated(this, done);
        }

        /// <summary>
        /// Lookup caches keyed by the server's code or IEN; each stays null until its loader's
        /// callback replaces it, so the getters below need Init to have finished.
        /// </summary>
        Dictionary<string, AllergyEventType> _allergyEventTypes;
        Dictionary<string, ReactionType> _reactions;
        Dictionary<string, NatureOfReaction> _naturesOfReaction;
        /// <summary>
        /// Holds the same SignSymptom objects that are also stored in _symptoms, which is how
        /// GetAllSignsAndSymptoms avoids listing them twice.
        /// </summary>
        List<SignSymptom> _topTenSymptoms;
        Dictionary<string, SignSymptom> _symptoms;
        Dictionary<string, Severity> _severities;
        Dictionary<string, InformationSource> _informationSources;

        private Util.ILogger _logger;

        /// <summary>
        /// Loads only while neither flag is set; later calls, including ones made while loading is
        /// still under way, return without doing anything. The three loads are started back to back
        /// and each marks its own slot in done, so IsInitialized turns true only after the last of
        /// them reports, in whatever order they finish.
        /// </summary>
        public static void Init(VueCentric.RpcClient rpcClient)
        {
            if (!Instance.IsInitialized && !Instance.IsInitializing)
            {
                Instance.IsInitializing = true;

                Instance._rpcClient = rpcClient;
                Instance._logger = VueCentric.Logger.Get();

                // One slot per loader: 0 for information sources, 1 for event types, 2 for
                // reactions and symptoms.
                var done = new bool[] { false, false, false };

                var onComplete = new Action<int>((idx) =>
                {
                    done[idx] = true;

                    // No slot still false means all three loads have called back, so the flags
                    // flip exactly once.
                    if (!done.Any((d) => !d))
                    {
                        Instance.IsInitialized = true;
                        Instance.IsInitializing = false;
                    }
                });

                Instance.LoadInformationSources(() => onComplete(0));
                Instance.LoadAllergyEventTypes(() => onComplete(1));
                // Slot 2 is reported only after the symptom paging started by LoadAllergyData
                // reaches its end, not when that method's first reply arrives.
                Instance.LoadAllergyData(() => onComplete(2));
            }
        }


        public static AllergyRpcCalls Get()
        {
            return Instance;
        }

        /// <summary>
        /// Compares only the first space-separated word of each name, ignoring case and outer
        /// blanks; for example "penicillin G" and "PENICILLIN V" match because both start with
        /// PENICILLIN. Null input throws.
        /// </summary>
        public static bool CausativesMatch(string c1, string c2)
        {
            string[] c1Split = c1.Trim().Split(new[] { ' ' });
            string[] c2Split = c2.Trim().Split(new[] { ' ' });

            return (c1Split[0].ToUpper() == c2Split[0].ToUpper());
        }

        /// <summary>
        /// Appends to the caller's list rather than replacing it. The first call returns a
        /// comma-separated list for the patient; each item becomes a numbered row and the whole set
        /// is sent in a second call, whose comma-separated reply rows are read by '^' piece. A null
        /// reply from either call ends the method with the list unchanged, and any exception is
        /// shown in a message box instead of being thrown.
        /// </summary>
        public void GetAllergyIssues(ref List<AllergyCheckViewModel> allergyCheckViewModels)
        {
            List<string> civList = new List<string>();

            try
            {
                string civString = Session.CallRPCList("BEHORXFN OCALL", Patient.Handle);
                if (civString == null) return;

                string[] civs = civString.Split(',');
                civList.AddRange(civs);

                // civList holds exactly the split items, so the array has one slot per item.
                string[] civArray = new string[civList.Count];
                var j = 0;
                foreach (var civ in civs)
                {
                    civArray[j] = MFunctions.BuildSubscript(j + 1) + "\u0001" + civ.ToString();
                    j++;
                }


                string manualString = Session.CallRPCList("ORWDXC MANUAL", Patient.Handle, civArray);
                if (manualString == null) return;

                string[] manuals = manualString.Split(',');
                foreach (var manual in manuals)
                {
                    var line = manual.ToString();
                    var parts = line.Split('^');

                    // Rows with fewer than four pieces are skipped; piece 1 becomes the Id and
                    // piece 3 the Description, so "x^12^y^Drug interaction" gives Id 12 and
                    // Description "Drug interaction".
                    if (parts.Length > 3)
                    {
                        allergyCheckViewModels.Add(new AllergyCheckViewModel() { Id = parts[1], Description = parts[3] });
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Marks the allergy as entered in error with a one-line comment from the view model, using
        /// save mode "E". True only means no exception occurred: a reply below 1 adds an
        /// AcceptErrorModel to errors but still returns true. A failed call or a non-numeric reply,
        /// which makes Convert.ToInt32 throw, is shown in a message box and returns false.
        /// </summary>
        public bool EnteredInError(ReconciledAdverseViewModel currentItem, ObservableCollection<AcceptErrorModel> errors)
        {
            object[] comments = new object[2];
            // The first row gives the comment line count, 1; the second holds that single line.
            comments[0] = MFunctions.BuildSubscript("GMRAERRCMTS") + "\u0001" + "1";
            comments[1] = MFunctions.BuildSubscript("GMRAERRCMTS", "1") + "\u0001" + currentItem.EnteredInErrorComment;
            

            try
            {
                string str = Session.CallRPCStr("BEHOART SAVE", new object[] { currentItem.AllergyId, Patient.Handle, comments, "E" });

                int result = Convert.ToInt32(str);

                if (result < 1)
                    errors.Add(new AcceptErrorModel("Allergies", currentItem.CausativeAgent, "RPMS: Entered In Error", "Unable to remove Allergy"));
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only signed rows are sent. Each row's Action text picks the call: either inactivate
        /// text, reactivate, entered in error (compared ignoring case), or else an add or change
        /// through SaveAllergy unless the action is one of the two no-action statuses. Failures are
        /// gathered in cirPane.CirPaneVM.AcceptErrors rather than stopping the loop.
        /// </summary>
        public void SaveAllergyReconciledData(List<ReconciledAdverseViewModel> reconciledAdverseViewModels, CIRPane cirPane)
        {
            var filteredResurretcedItems = new List<ReconciledAdverseViewModel>();

            Allergy allergy;

            foreach (ReconciledAdverseViewModel record in reconciledAdverseViewModels)
            {
                if (record.IsSigned)
                {
                    // Built for every signed row but read only by the add or change branch;
                    // DateAndTime is the host's current date, not the record's.
                    allergy = new Allergy
                    {
                        AllergyId = record.AllergyId,
                        Comments = record.Comments,
                        CausativeAgent = record.CausativeAgent,
                        CausativeAgentObject = record.CausativeAgentObject,
                        DateAndTime = Session.HostDateTime.ToShortDateString(),
                        EventType = record.EventType,
                        EventCode = record.Event,
                        NatureOfReaction = record.SignsSymptoms,
                        PatientSignsAndSymptoms = record.PatientSignsAndSymptoms,
                        Reaction = record.Reaction
                    };

                    // A missing source defaults to PATIENT and is written back onto the view
                    // model; InfoSourceFormat cannot take a null source because string.Contains
                    // throws on null.
                    if (record.Source == null) record.Source = "PATIENT";

                    allergy.SourceOfInfomation = record.Source;

                    if (record.Action == "RPMS: Inactivate No Longer Allergic" || record.Action == "RPMS: Inactivate Reaction is Tolerable")
                        InativateAllergy(record, cirPane.CirPaneVM.AcceptErrors, record.Action);
                    else if (record.Action == "RPMS: Reactivate")
                        ReactivateAllergy(record, cirPane.CirPaneVM.AcceptErrors);
                    else if (record.Action.ToUpper() == ("RPMS: Entered In Error").ToUpper())
                    {

                        // When the call completes, every pane row with the same causative agent,
                        // compared ignoring case, is queued for removal, not only this record.
                        var didDelete = EnteredInError(record, cirPane.CirPaneVM.AcceptErrors);
                        if (didDelete)
                        {
                            filteredResurretcedItems.AddRange(
                            cirPane.ReconciledAdverseViewModels.Where(
                                item =>
                                    item.CausativeAgent.ToUpper() ==
                                        record.CausativeAgent.ToUpper()));
                        }
                    }
                    else
                    {
                        // Rows whose upper-cased action contains either no-action status are not
                        // saved at all, so their AllergyId stays as it was.
                        if (record.Action.ToUpper().Contains(Keys.AllergyReconciliation.StatusFilterReviewedNoAction)
                            || record.Action.ToUpper().Contains(Keys.AllergyReconciliation.StatusFilterDoNotAdd))
                        {
                            continue;
                        }
                        // The selected match's model supplies the agent row (its RawData) that
                        // SaveAllergy sends first.
                        allergy.ARMatchItem = record.ARMatchItem.Model;
                        // SaveAllergy sets allergy.AllergyId to the server's reply only on
                        // success, so the copy below keeps the old id after a failure.
                        SaveAllergy(cirPane.CirPaneVM.AcceptErrors, 
                            allergy, 
                            record.Action);
                        //update Adverse Reaction Id
                        record.AllergyId = allergy.AllergyId;
                    }
                }
            }

            // Removal waits until the loop ends; if the caller passed the pane's own list,
            // removing inside the loop would break its enumeration.
            foreach (ReconciledAdverseViewModel resurrectedItem in filteredResurretcedItems)
                cirPane.ReconciledAdverseViewModels.Remove(resurrectedItem);
        }

        /// <summary>
        /// Joins the pieces with '^', so ("A", "B", "C") becomes "A^B^C", and appends that row.
        /// </summary>
        private static void AddRecRow(IList<string> recRows, params string[] rowData)
        {
            var row = string.Join<string>("^", rowData);
            recRows.Add(row);
        }

        /// <summary>
        /// Takes a comma-separated list of symptom names and returns one SignSymptom per name the
        /// server search finds, in input order; an empty entry stops the scan. Before each search
        /// the last character is stepped back: its last byte is read, an 'A' (65) is replaced by
        /// '0', and any other character is lowered by one, so "RASH" is sent as "RASG~". The first
        /// reply row whose second piece contains the trimmed name supplies the IEN with quotes
        /// removed; names with no such row are left out.
        /// </summary>
        public List<SignSymptom> GetSymptomIen(string symptom)
        {
            int upper = 0;
            var sympList = new List<SignSymptom>();

            if (symptom.Length < 1) return sympList;

            string[] sympIenArray = symptom.Split(new char[] { ',' });
            string symptomStr;

            foreach (var s in sympIenArray)
            {
                if (s.Length == 0) break;
                symptomStr = s.Trim();
                string sym = symptomStr;
                byte[] ascii = Encoding.UTF8.GetBytes(sym.ToCharArray());
                for (int i = 0; i < ascii.Length; i++)
                    upper = ascii[i];

                if (upper == 65)
                    sym = sym.Substring(0, sym.Length - 1) + "0";
                else 
                {
                    upper--;
                    sym = sym.Substring(0, sym.Length - 1) + (char)upper;
                }

                string symptomString = Session.CallRPCList("ORWDAL32 SYMPTOMS", sym + "~", 1);
                string[] iEncounterRec = symptomString.Split(new char[] { ',' });
                foreach (var rec in iEncounterRec)
                {
                    var parts = rec.Split('^');

                    // Each reply row needs at least two '^' pieces; the first row that matches
                    // ends the inner loop, so one entry is added per name at most.
                    if (parts[1].Contains(symptomStr))
                    {
                        var p = new SignSymptom() { Name = symptomStr, IEN = parts[0].Replace("\"", "") };
                        sympList.Add(p);
                        break;
                    }
                }
            }
            return sympList;
        }

        /// <summary>
        /// Builds the full set of subscripted rows for one allergy and saves it with a single call.
        /// Rows go in this order: agent, numbered comment lines and their count, reaction, a
        /// GMRAOBHX row fixed at 0, event type, information source, then numbered signs and
        /// symptoms and their count. Comments must not be null, since it is split before the try.
        /// Only an exception returns false; a reply below 1 adds an error and still returns true.
        /// </summary>
        public bool SaveAllergy(ObservableCollection<AcceptErrorModel> errors, Allergy allergy, string actionCode)
        {
            var phrases = new List<string>();
            phrases.Add(MFunctions.BuildSubscript("GMRAAGNT") + "\u0001" + allergy.ARMatchItem.RawData);

            // commentRows is the same list as phrases, so the agent row stays first.
            var commentRows = phrases;
            // Splitting on newline leaves any carriage return, which the Trim below removes; an
            // empty comment still yields one empty line, so the count row reads 1.
            var commentLines = allergy.Comments.Split(new char[] { '\n' });

            var commentRow = 0;

            foreach (var line in commentLines)
            {
                commentRow = commentRow + 1;
                string _line = line.Replace("\n", "").Trim();
                commentRows.Add(MFunctions.BuildSubscript("GMRACMTS", commentRow.ToString()) + "\u0001" + _line);
            }

            // Written after the numbered lines so it carries the final count, e.g. 3 for a
            // three-line comment.
            commentRows.Add(MFunctions.BuildSubscript("GMRACMTS") + "\u0001" + commentRow.ToString());

            commentRows.Add(MFunctions.BuildSubscript("GMRANATR") + "\u0001" + allergy.Reaction.Code + "^" + allergy.Reaction.Name);
            commentRows.Add(MFunctions.BuildSubscript("GMRAOBHX") + "\u0001" + "0");
            commentRows.Add(MFunctions.BuildSubscript("GMRASNO") + "\u0001" + allergy.EventType.Code);

            // Fetched from the server on every save rather than taken from the _informationSources
            // cache.
            var infoSource = GetInfoSources();
            commentRows.Add(MFunctions.BuildSubscript("GMRASRC") + "\u0001" + InfoSourceFormat(infoSource, allergy.SourceOfInfomation));


            // Symptom rows are numbered from 1, so the count row after the loop equals the list
            // size.
            var j = 1;
            foreach (var p in allergy.PatientSignsAndSymptoms)
            {
                var symLine = MFunctions.BuildSubscript("GMRASYMP", j.ToString()) + "\u0001" + p.IEN + "^" + p.Symptom + "^" + p.DateEnteredFileManDateString + "^" + p.DateEnteredText;

                // The source piece is appended only when the symptom has one; otherwise the row
                // ends after its four pieces.
                if (p.Source != null)
                    symLine = symLine + "^" + InfoSourceFormat(infoSource, p.Source.Str);

                commentRows.Add(symLine);

                j = j + 1;
            }

            commentRows.Add(MFunctions.BuildSubscript("GMRASYMP") + "\u0001" + allergy.PatientSignsAndSymptoms.Count);

            var comments = commentRows.ToArray();


            try
            {
                // AllergyId is passed as it stands; a reply of 1 or more is taken as the allergy's
                // id.
                string str =  Session.CallRPCStr("BEHOART SAVE", allergy.AllergyId, Patient.Handle, comments);

                int result = Convert.ToInt32(str);

                // The message says "save" only for the "RPMS: Changed" action and "add" for every
                // other one.
                if (result < 1)
                    errors.Add(new AcceptErrorModel("Allergies", allergy.CausativeAgent, actionCode, "Ubable to " + (actionCode == "RPMS: Changed" ? "save" : "add") + " allergy"));
                else
                    allergy.AllergyId = str;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Returns the first raw source row whose upper-cased text contains source, or an empty
        /// string if none does. The rows have the IEN^text layout that LoadInformationSources
        /// parses, so the whole row, id included, is what gets sent. source itself is not
        /// upper-cased, so its letters must already be capitals to match.
        /// </summary>
        private string InfoSourceFormat(IEnumerable<string> infoSource, string source)
        {
            foreach (var item in infoSource.Where(item => item.ToUpper().Contains(source)))
                return item;

            return "";
        }

        /// <summary>
        /// Formats a date as the first three characters of XmlSvc.GetMonth's result, a space,
        /// two-digit day, comma, year, '@' and two-digit 24-hour time, so 5 March 2024 14:30 ends
        /// in " 05,2024@14:30". A GetMonth result shorter than three characters is replaced by UNK.
        /// </summary>
        private string TimeDateFormatPretty(DateTime dt)
        {
            var day = XmlSvc.GetMonth(dt.Month.ToString());

            if (day.Length < 3)
                day = "UNK";

            var date = dt.Day.ToString();

            if (date.Length == 1)
                date = "0" + date;

            var hour = dt.Hour.ToString();

            if (hour.Length == 1)
                hour = "0" + hour;

            var minute = dt.Minute.ToString();

            if (minute.Length == 1)
                minute = "0" + minute;

            return (day.Substring(0, 3) + " " + date + "," + dt.Year.ToString() + "@" + hour + ":" + minute);

        }

        /// <summary>
        /// Builds a FileMan-style timestamp: the first digit of the year plus one, the last two
        /// digits of the year, month, day, a dot and hhmmss. For 5 March 2024 14:30:05 that is
        /// 2+1=3, then "24", "03", "05" and ".143005", giving "3240305.143005".
        /// </summary>
        private string TimeDateFormatFlat(DateTime dt)
        {
            // Only the leading digit is used, which assumes a four-digit year; 1999 gives 2 and
            // 2024 gives 3.
            int offset = Convert.ToInt32((dt.Year.ToString()).Substring(0, 1));
            offset = offset + 1;

            var date = dt.Day.ToString();

            if (date.Length == 1)
                date = "0" + date;

            var month = dt.Month.ToString();

            if (month.Length == 1)
                month = "0" + month;

            var hour = dt.Hour.ToString();

            if (hour.Length == 1)
                hour = "0" + hour;

            var minute = dt.Minute.ToString();

            if (minute.Length == 1)
                minute = "0" + minute;

            var second = dt.Second.ToString();

            if (second.Length == 1)
                second = "0" + second;


            // offset is an int placed before a string, so + joins it as text rather than adding
            // it.
            return (offset + dt.Year.ToString().Substring(2, 2) + month + date + "." + hour + minute + second);
        }

        /// <summary>
        /// Reactivates the allergy with mode "R", sending the host's current time and the user's
        /// id, taken from the first '^' piece of the user info reply. Success means the reply
        /// equals the allergy's own id; anything else adds an error but still returns true. Only
        /// the save call is inside the try, so a failing user lookup propagates to the caller.
        /// </summary>
        public bool ReactivateAllergy(ReconciledAdverseViewModel currentItem, ObservableCollection<AcceptErrorModel> errors)
        {
            var dt = TimeDateFormatFlat(Session.HostDateTime);
            var userInfo = Session.CallRPCStr("BEHOUSCX USERINFO", 0);

            string[] userInformation = userInfo.Split(new[] { '^' });
            string duz = userInformation[0];

            object[] comments = new object[2];
            comments[0] = MFunctions.BuildSubscript("GMRAINRE") + "\u0001" + dt;
            comments[1] = MFunctions.BuildSubscript("GMRAINREBY") + "\u0001" + duz;
            try
            {
                string str = Session.CallRPCStr("BEHOART SAVE", currentItem.AllergyId, Patient.Handle, comments,
                                                "R");

                if (str != currentItem.AllergyId)
                    errors.Add(new AcceptErrorModel("Allergies", currentItem.CausativeAgent,
                                                    "RPMS: Reactivate", "Unable to Reactivate Allergy"));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Inactivates with mode "I": the rows give the user id, the host's current time and a
        /// reason built from the upper-cased action between fixed pieces. As with reactivation, a
        /// reply other than the allergy id adds an error tagged with actionCode, only an exception
        /// returns false, and the user lookup sits outside the try.
        /// </summary>
        public bool InativateAllergy(ReconciledAdverseViewModel currentItem, ObservableCollection<AcceptErrorModel> errors, string actionCode)
        {
            var dt = TimeDateFormatFlat(Session.HostDateTime);
            var userInfo = Session.CallRPCStr("BEHOUSCX USERINFO", 0);

            string[] userInformation = userInfo.Split(new[] { '^' });
            string duz = userInformation[0];

            // "RPMS: Inactivate Reaction is Tolerable" becomes "15^RPMS: INACTIVATE REACTION IS
            // TOLERABLE^0".
            var action = "15^" + currentItem.Action.ToUpper() + "^0";


            object[] comments = new object[3];
            comments[0] = MFunctions.BuildSubscript("GMRAINACBY") + "\u0001" + duz;
            comments[1] = MFunctions.BuildSubscript("GMRAINACT") + "\u0001" + dt;
            comments[2] = MFunctions.BuildSubscript("GMRAINWHY") + "\u0001" + action; 
            try
            {
                string str = Session.CallRPCStr("BEHOART SAVE", currentItem.AllergyId, Patient.Handle, comments, "I");

                if (str != currentItem.AllergyId)
                    errors.Add(new AcceptErrorModel("Allergies", currentItem.CausativeAgent, actionCode, "Unable to Inactivate Allergy"));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// ToList returns a new list on each call, so callers can change it without touching the
        /// cache; calling before the event types load throws because the dictionary is still null.
        /// </summary>
        public IList<AllergyEventType> GetEventTypes()
        {
            return _allergyEventTypes.Values.ToList();
        }

        public IList<InformationSource> GetInformationSources()
        {
            return _informationSources.Values.ToList();
        }

        /// <summary>
        /// Unlike the other getters, this hands back the cached list itself, not a copy.
        /// </summary>
        public IList<SignSymptom> GetTopTenSignsAndSymptoms()
        {
            return _topTenSymptoms;
        }

        /// <summary>
        /// Reads one stored allergy by IEN and fills arRecord from the reply, one line per field,
        /// each keyed by its numeric first piece. Lines whose first piece is not a number, and
        /// codes not handled below, are ignored. A -1 line, or any other exception, is logged and
        /// rethrown, so fields already set from earlier lines stay set on arRecord.
        /// </summary>
        public void UpdateWithRPMSAllergyDetails(string arIEN, PatientAllergyRecord arRecord)
        {
            try
            {
                var records = _rpcClient.CallList("BEHOART LOAD", arIEN, 1);
                foreach (string record in records)
                {
                    var parts = record.Split('^');
                    int cmd;

                    if (Int32.TryParse(parts[0], out cmd))
                    {
                        switch (cmd)
                        {
                            // -1 : Error
                            case -1 :
                                throw new Exception(parts[1]);
                            // 0 : No known allergies
                            case 0:
                                arRecord.NoKnownAllergies = parts[1] == "1";
                                break;
                            // 1 : Verified
                            case 1:
                                arRecord.Verified = parts[1] == "1";
                                break;
                            // 2 : Name|GMIEN|NCPDP|VUID|GROUPS
                            case 2:
                                arRecord.CausativeAgent = CausativeAgent.Get(parts[1], parts[2], parts[3], parts[4]);
                                break;
                            // 3 : Reaction|IEN|Name|
                            case 3:
                                // An unknown reaction code is swallowed and leaves Reaction as it
                                // was; severity, agent source and event type below are handled the
                                // same way.
                                try
                                {
                                    if (!string.IsNullOrEmpty(parts[1]))
                                        arRecord.Reaction = _reactions[parts[1]];
                                }
                                catch { }
                                break;
                            // 4 : Observed
                            case 4:
                                arRecord.Observed = parts[1] == "1";
                                break;
                            // 5 : Observer
                            case 5:
                                arRecord.Observer = parts[1];
                                break;
                            // 6 : ReactionDate (FM date)
                            case 6:
                                arRecord.ReactionDate = parts[1].FMDateStrToDate();
                                break;
                            // 7 : Severity IEN
                            case 7:
                                try
                                {
                                    arRecord.Severity = _severities[parts[1]];
                                } catch{}
                                break;
                            // 8 : Sign/Symptom
                            case 8: 
                                    // No catch here: a source key missing from
                                    // _informationSources, or a line with fewer than six pieces,
                                    // throws and ends the whole load through the outer catch.
                                    arRecord.SignsSymptoms.Add(new PatientSignSymptom(true){IEN = parts[1], Symptom = parts[2], DateEnteredFileManDateString = parts[3], Source = string.IsNullOrEmpty(parts[5]) ? null : _informationSources[parts[5]]});
                                break;
                            // 9 : Free text comment
                            case 9:
                                arRecord.Comments.AddRow(parts[1]);
                                break;
                            // 10: Theapeutic Class (Not Used on Client)
                            case 10:
                                break;
                            // 11: Agent Information Source
                            case 11:
                                try
                                {
                                    arRecord.AgentInfoSource = _informationSources[parts[1]];
                                }
                                catch{}
                                break;
                            // 13: Event Type
                            case 13:
                                try
                                {
                                    arRecord.EventType = _allergyEventTypes[parts[1]];
                                }
                                catch{}
                                break;
                            // 14: Reviewed
                            case 14:
                                arRecord.IsSigned = parts[1] == "1";
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error in GetRPMSAllergyDetails()", e);
                throw;
            }
        }

        /// <summary>
        /// Returns null when the symptom cache has not been loaded. Otherwise each comma-separated
        /// name is matched against the combined list from GetAllSignsAndSymptoms, ignoring case but
        /// not surrounding spaces. The first match is taken, unmatched names are dropped, and the
        /// result keeps input order, so "rash,HIVES" gives the RASH and HIVES entries when both are
        /// cached.
        /// </summary>
        public List<SignSymptom> GetCurrentSymptoms(string symptomString)
        {
            if (_symptoms == null)
                return null;

            var sympList = symptomString.Split(new char[]{','});

            ObservableCollection<SignSymptom> allSymptoms = GetAllSignsAndSymptoms();

            List<SignSymptom> symptomList = new List<SignSymptom>();

            foreach (var sym in sympList)
            {
                foreach (SignSymptom symptom in allSymptoms)
                {
                    if (symptom.Name.ToUpper() == sym.ToUpper())
                    {
                        symptomList.Add(symptom);
                        break;
                    }
                }
            }
            return symptomList; 
        }

        /// <summary>
        /// Lists the top ten in server order, then a non-selectable separator row with IEN -999,
        /// then every other cached symptom sorted by name ignoring case. Top-ten entries are the
        /// same objects stored in _symptoms, so the Contains check skips them and each appears
        /// once.
        /// </summary>
        public ObservableCollection<SignSymptom> GetAllSignsAndSymptoms()
        {
            List<SignSymptom> all_symptoms = _symptoms.Values.ToList();
            all_symptoms.Sort((a,b) => string.Compare(a.Name, b.Name, true));

            var combinedList = new ObservableCollection<SignSymptom>();
            foreach (var symptom in _topTenSymptoms)
                combinedList.Add(symptom);

            combinedList.Add(new SignSymptom()
            {
                IEN = "-999",
                Name = "―――――――――――――――――――――――――",
                IsSelectable = false
            });

            foreach(var symptom in all_symptoms)
                if(!combinedList.Contains(symptom))
                    combinedList.Add(symptom);

            return combinedList;
        }

        /// <summary>
        /// ToArray gives a fresh array on each call; it throws if called before LoadAllergyData's
        /// callback has filled the cache.
        /// </summary>
        public IList<NatureOfReaction> GetNaturesOfReaction()
        {
            return _naturesOfReaction.Values.ToArray();
        }

        /// <summary>
        /// Also a fresh array, of the cached reaction types, available once LoadAllergyData has
        /// parsed its reply.
        /// </summary>
        public IList<ReactionType> GetReactions()
        {
            return _reactions.Values.ToArray();
        }

        /// <summary>
        /// Asks the server whether the patient already has this agent, sending the name with any
        /// &lt;...&gt; synonym text removed. If the server says no, the names already in the
        /// reconciliation list are checked too, ignoring case. The local check compares against the
        /// full selected text, synonyms included.
        /// </summary>
        public bool AdverseReactionExists(string selectedItem, List<ReconciledAdverseViewModel> reconciledAdverseVm)
        {
            var exists =  Session.CallRPCBool("BEHOART DUPCHK", new object[]{Patient.Handle.ToString(), RemoveSynonymns(selectedItem)});

            if (!exists)
            {
                foreach (var reconciledAdverse in reconciledAdverseVm)
                    if (reconciledAdverse.CausativeAgent.ToUpper() == selectedItem.ToUpper())
                        exists = true;
            }

            return exists;
        }

        /// <summary>
        /// Removes each &lt;...&gt; span and trims, repeating until none is left, so "AMOXICILLIN
        /// &lt;AMOXIL&gt;" becomes "AMOXICILLIN". The loop stops when there is no '&lt;' or when
        /// the first '&gt;' comes before it, leaving such text unchanged.
        /// </summary>
        private string RemoveSynonymns(string selectedItem)
        {
            var start = selectedItem.IndexOf('<');
            var end = selectedItem.IndexOf('>');

            while (start != -1 && end > start)
            {
                // A length of end - start + 1 takes the span including both brackets; Replace then
                // removes every copy of it.
                var str = selectedItem.Substring(start, (end - (start - 1)));
                selectedItem = selectedItem.Replace(str, "").Trim();

                start = selectedItem.IndexOf('<');
                end = selectedItem.IndexOf('>');
            }

            return selectedItem;
        }

        /// <summary>
        /// Set only by Init; together with IsInitializing it keeps a second Init call from starting
        /// the loads again.
        /// </summary>
        private bool _isInitialized = false;
        public bool IsInitialized
        {
            get { return _isInitialized; }
            set { _isInitialized = value; }
        }

        private bool _isInitializing = false;
        public bool IsInitializing
        {
            get { return _isInitializing; }
            set { _isInitializing = value; }
        }

        /// <summary>
        /// Returns an empty list without calling the server for a null or empty search. The reply
        /// is read as quoted items separated by commas: each quote-comma-quote boundary becomes '|'
        /// so commas inside an item survive the split, then one leading and one trailing quote are
        /// trimmed from each part. For example "A^B","C,D^E" yields A^B and C,D^E.
        /// </summary>
        public IList<ARMatchItemModel> GetMatchingAllergies(string searchStr)
        {
            var retVal = new List<ARMatchItemModel>();
            if (!string.IsNullOrEmpty(searchStr))
            {
                var str = Session.CallRPCList("ORWDAL32 ALLERGY MATCH", searchStr);
                // Removes each comma that is followed by two quotes, so an empty quoted item is
                // not split out as a part of its own.
                str = str.Replace(",\"\"", "\"\"");
                str = str.Replace("\",\"", "|");

                var parts = str.Split('|');

                foreach (var part in parts)
                {
                    var partTemp = part;
                    if (partTemp.StartsWith("\"")) partTemp = partTemp.Substring(1);
                    if (partTemp.EndsWith("\"")) partTemp = partTemp.Substring(0, partTemp.Length - 1);
                    retVal.Add(new ARMatchItemModel(partTemp));
                }
            }
            return retVal;
        }


        /// <summary>
        /// Fills the event type cache from rows of Code^Name^SNOMED keyed by Code, then reports
        /// completion. The dictionary is built locally and assigned in one step, so readers see
        /// either null or the full table. A repeated code makes Dictionary.Add throw, and the try
        /// covers only starting the call.
        /// </summary>
        private void LoadAllergyEventTypes(Action onComplete)
        {
            try
            {
                _rpcClient.CallListAsync("BEHOARMU SNOMED", null, (records) =>
                                                                      {
                                                                          Dictionary<string, AllergyEventType> eventTypes =
                                                                              new Dictionary<string, AllergyEventType
                                                                                  >();

                                                                          foreach (var record in records)
                                                                          {
                                                                              string[] parts = record.Split('^');
                                                                              AllergyEventType et = new AllergyEventType
                                                                                                        {
                                                                                                            Code = parts[0],
                                                                                                            Name = parts[1],
                                                                                                            SNOMED = parts[2]
                                                                                                        };
                                                                              eventTypes.Add(et.Code, et);
                                                                          }

                                                                          _allergyEventTypes = eventTypes;
                                                                          onComplete();
                                                                      });
            }
            catch (Exception e)
            {
                _logger.Error("Error in LoadAllergyEventTypes()", e);
                throw;
            }
        }

        /// <summary>
        /// Reads one reply made of sections: a line starting with '~' names the section and picks
        /// its handler from the table, and each following line is split on '^' and passed to that
        /// handler. Codes lose leading 'i' characters, so "i12" becomes "12". Once all lines are
        /// read, the caches are swapped in, listeners are told, and symptom paging starts from an
        /// empty name, carrying onComplete so Init's slot 2 waits for it.
        /// </summary>
        private void LoadAllergyData(Action onComplete)
        {
            Dictionary<string, AllergyType> allergyTypes = new Dictionary<string, AllergyType>();
            Dictionary<string, ReactionType> reactions = new Dictionary<string, ReactionType>();
            Dictionary<string, NatureOfReaction> naturesOfReaction = new Dictionary<string, NatureOfReaction>();
            Dictionary<string, SignSymptom> symptoms = new Dictionary<string, SignSymptom>();
            List<SignSymptom> topTenSymptoms = new List<SignSymptom>();
            List<ObservedHistorical> observedHistorical = new List<ObservedHistorical>();
            Dictionary<string, Severity> severities = new Dictionary<string, Severity>();

            // Keys must match the section lines exactly; a section line not in this table throws
            // KeyNotFoundException, and a data line before any section line finds no handler.
            var handlers = new Dictionary<string, Action<string[]>>()
                               {
                                   { "~Allergy Types", (parts) =>
                                                       {
                                                           AllergyType at = new AllergyType{Code = parts[0].TrimStart('i'), Name = parts[1]};
                                                           allergyTypes.Add(at.Code, at);
                                                       }},

                                   { "~Reactions", (parts) =>
                                                           {
                                                               ReactionType r = new ReactionType{Code = parts[0].TrimStart('i'), Name = parts[1]};
                                                               reactions.Add(r.Code, r);
                                                           }},

                                   { "~Nature of Reaction", (parts) =>
                                                           {
                                                               NatureOfReaction nr = new NatureOfReaction{Code = parts[0].TrimStart('i'), Name = parts[1]};
                                                               naturesOfReaction.Add(nr.Code, nr);
                                                           }},

                                   { "~Top Ten", (parts) =>
                                                           {
                                                               // Each top-ten symptom goes into both the ordered
                                                               // list and the IEN dictionary as the same object; a
                                                               // duplicate IEN makes Add throw.
                                                               SignSymptom s = new SignSymptom{IEN = parts[0].TrimStart('i'), Name = parts[1], IsSelectable = true};
                                                               topTenSymptoms.Add(s);
                                                               symptoms.Add(s.IEN, s);
                                                           }},

                                   { "~Observ/Hist", (parts) =>
                                                           {
                                                               ObservedHistorical oh = new ObservedHistorical{Code = parts[0].TrimStart('i'), Name = parts[1]};
                                                               observedHistorical.Add(oh);
                                                           }},

                                   { "~Severity", (parts) =>
                                                           {
                                                               Severity sev = new Severity{Code = parts[0].TrimStart('i'), Name = parts[1]};
                                                               severities.Add(sev.Code, sev);
                                                           }},



                               };
        
            try
            {
              _rpcClient.CallListAsync("ORWDAL32 DEF", null, (records) =>
                                    {
                                        Action<string[]> handler = null;

                                        foreach (string record in records)
                                        {
                                            if (record.StartsWith("~"))
                                            {
                                                handler = handlers[record];
                                            }
                                            else
                                            {
                                                var parts = record.Split('^');
                                                handler(parts);
                                            }
                                        }

                                        // Swapped in only after the whole reply is parsed, so the
                                        // getters never see a half-filled table.
                                        _reactions = reactions;
                                        _naturesOfReaction = naturesOfReaction;
                                        _symptoms = symptoms;
                                        _topTenSymptoms = topTenSymptoms;
                                        _severities = severities;

                                        SignsAndSymptomsUpdated(false);
                                        LoadSignsAndSymptoms(onComplete, string.Empty);
                                    });
            }
            catch (Exception e)
            {
                _logger.Error("Error in LoadAllergyData()", e);
                throw;
            }
        }

        /// <summary>
        /// Makes a single call for the page of symptoms starting at the upper-cased text and merges
        /// entries whose IEN is not cached yet. The pause flag is raised only after the reply
        /// arrives and held during the merge, so a paging callback waiting on it does not add to
        /// _symptoms at the same time; the finally clears it even if a row is malformed. The update
        /// event fires once per row read, with done false.
        /// </summary>
        public void LoadSignsAndSymptoms(string start)
        {
            var records = _rpcClient.CallList("ORWDAL32 SYMPTOMS", start.ToUpper(), 1);
            _pauseSignsAndSymptomsLoad = true;
            try
            {
                foreach (string record in records)
                {
                    var parts = record.Split('^');
                    var ien = parts[0];
                    var name = parts[1];

                    if (!_symptoms.ContainsKey(ien))
                    {
                        var symptom = new SignSymptom
                                                     {
                                                         IEN = ien,
                                                         Name = name,
                                                         IsSelectable = true
                                                     };
                        _symptoms.Add(ien, symptom);

                    }
                    SignsAndSymptomsUpdated(false);
                }
            }
            finally
            {
                _pauseSignsAndSymptomsLoad = false;
            }
        }

        /// <summary>
        /// Set only while the public LoadSignsAndSymptoms merges a page; the paging callback spins
        /// until it is false before touching _symptoms.
        /// </summary>
        private bool _pauseSignsAndSymptomsLoad = false;

        /// <summary>
        /// Requests the page of symptoms starting at start and, from its callback, requests the
        /// next page starting at the last name it read, so pages are fetched one after another.
        /// Paging ends when a page holds a single row whose name equals the start name; that page
        /// raises the update with done true and then calls onComplete. For example, a page ending
        /// in HIVES leads to a request from HIVES, and a reply holding only HIVES stops the chain.
        /// </summary>
        private void LoadSignsAndSymptoms(Action onComplete, string start)
        {
            try
            {
                var done = false;

                var name = start;

                _rpcClient.CallListAsync("ORWDAL32 SYMPTOMS", new object[] { name, 1}, (records) =>
                                                                                           {
                                                                                               if (records.Count > 0)
                                                                                               {
                                                                                                   while (_pauseSignsAndSymptomsLoad) {}

                                                                                                   foreach (string record in records)
                                                                                                   {
                                                                                                       var parts = record.Split('^');

                                                                                                       //! Hack - We are doing this to protect ourselves from an infinite
                                                                                                       //! loop if the RPC starts ignoring the start parameter.  I think this could turn into a bad
                                                                                                       //! situation if something happens as we start splitting away from this kernel code base.  However
                                                                                                       //! I am not seeing how we can really protect from this much more.
                                                                                                       if (records.Count == 1 && name == parts[1])
                                                                                                       {
                                                                                                           done = true;
                                                                                                           break;
                                                                                                       }

                                                                                                       var ien = parts[0];
                                                                                                       // name advances to each row's name, so after the
                                                                                                       // loop it holds the last one, which becomes the next
                                                                                                       // page's start.
                                                                                                       name = parts[1];

                                                                                                       // IENs already cached, such as the top-ten entries,
                                                                                                       // keep their existing object.
                                                                                                       if (!_symptoms.ContainsKey(ien))
                                                                                                       {
                                                                                                           var symptom = new SignSymptom
                                                                                                                             {
                                                                                                                                 IEN = ien,
                                                                                                                                 Name = name,
                                                                                                                                 IsSelectable = true
                                                                                                                             };
                                                                                                           _symptoms.Add(ien, symptom);
                                                                                                       }
                                                                                                   }
                                                                                                   // Raised once per non-empty page, after all of its
                                                                                                   // rows are merged.
                                                                                                   SignsAndSymptomsUpdated(done);
                                                                                               }
                                                                                               if (done)
                                                                                               {
                                                                                                   onComplete();
                                                                                               }
                                                                                               else
                                                                                               {
                                                                                                   LoadSignsAndSymptoms(onComplete, name);
                                                                                               }
                                                                                           });
            }
            catch (Exception e)
            {
                _logger.Error("Error in LoadSignsAndSymptoms()", e);
                throw;
            }
        }

        /// <summary>
        /// Caches information sources from IEN^text rows keyed by IEN and swaps the table in whole
        /// before reporting completion; a repeated IEN makes Add throw.
        /// </summary>
        private void LoadInformationSources(Action onComplete)
        {
            try
            {
                _rpcClient.CallListAsync("BEHOARMU REASONS", new object[]{"S"}, (records) =>
                                                                          {
                                                                              Dictionary<string, InformationSource> retVal =
                                                                                  new Dictionary<string, InformationSource>
                                                                                      ();
                                                                              foreach (var record in records)
                                                                              {
                                                                                  string[] parts = record.Split('^');
                                                                                  InformationSource source =
                                                                                      new InformationSource
                                                                                          {IEN = parts[0], Str = parts[1]};
                                                                                  retVal.Add(source.IEN, source);
                                                                              }
                                                                              _informationSources = retVal;
                                                                              onComplete();
                                                                          });
            }
            catch (Exception e)
            {
                _logger.Error("Error in LoadInformationSources()", e);
                throw;
            }
        }

        /// <summary>
        /// Creates a fresh client over the current session and fetches the same reason list that
        /// LoadInformationSources caches, but returns the raw '^' rows unparsed for
        /// InfoSourceFormat to search.
        /// </summary>
        private IList<string> GetInfoSources()
        {
            var rpcClient = new RpcClient(Session);
            IList<string> records = rpcClient.CallList("BEHOARMU REASONS", new object[] { "S" });
           
            return records;
        }

    }
}
