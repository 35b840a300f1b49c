/*
 * Wraps the server's remote procedures for the problem list behind static methods: each one builds
 * caret-joined parameters, calls RpcClient, and turns the ^-delimited reply rows into record
 * objects or an OperationResult. Read paths either refetch every time or keep results in static
 * dictionaries and lists that live as long as the class, so every caller shares them. Most writes
 * tell RefreshManager about the pending save or delete first, then call the server, and withdraw
 * that notice when GetOperationResult reports failure. The patient, encounter and user handles
 * come from the shared Context, so a patient and encounter must be in context before most calls.
 */
using NORVOTRO.Util;
using MSC.VC.Common;
using CDACommon.VueCentric;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using NORVOTRO.Util.Refresh;
using MSC.VC.Common.Service.Logging;
using CDACommon.Service.Message;

namespace NORVOTRO.Model.Repository
{
    /// <summary>
    /// Gives the class a fixed GUID for COM interop.
    /// </summary>
    [GuidAttribute("E925531D-1789-4873-B5B8-2E1AC65C5872")]
    public class ProblemRepos
    {
        #region Class Variables

        /// <summary>
        /// Classifications from the most recent LoadAsthmaClassifications, keyed by classification
        /// text; it stays null until that first load, and each load replaces the whole set.
        /// </summary>
        static Dictionary<string, AsthmaClassRecord> _classifications;
        /// <summary>
        /// Treatment records built from _treatmentsCache; GetTreatments rebuilds them on every
        /// call, so callers get fresh objects with IsSelected false.
        /// </summary>
        private static Dictionary<string, TreatmentRecord> _treatmentRecords;
        /// <summary>
        /// The four qualifier dictionaries are keyed by Term and are replaced by a fresh server
        /// read on every matching Get call, so they hold no data across calls beyond the last load.
        /// </summary>
        private static Dictionary<string, QualifierRecord> _episodicityRecords;
        private static Dictionary<string, QualifierRecord> _severityRecords;
        private static Dictionary<string, QualifierRecord> _clinicalCourseRecords;
        private static Dictionary<string, QualifierRecord> _findingSiteRecords;
        /// <summary>
        /// Keyed by SNOMED concept ID; filled by GetICDSemantics and never emptied anywhere in this
        /// class.
        /// </summary>
        private static Dictionary<string, string[]> _icdSemanticsCache = new Dictionary<string, string[]>();
        /// <summary>
        /// Keyed "conceptID_visitIEN"; it holds failed lookups as false as well, so a failure is
        /// not retried.
        /// </summary>
        private static Dictionary<string, bool> _isTaxonomyInjuryCache = new Dictionary<string, bool>();
        /// <summary>
        /// Keyed by SNOMED description ID followed directly by the qualifier type, with no
        /// separator.
        /// </summary>
        private static Dictionary<string, bool> _showAbnormCache = new Dictionary<string, bool>();
        /// <summary>
        /// Keyed by SNOMED concept ID; true unless the fracture RPC replied exactly "^".
        /// </summary>
        private static Dictionary<string, bool> _showFractureHealingsCache = new Dictionary<string, bool>();
        /// <summary>
        /// Raw topic rows, fetched once; an empty first reply is kept too, so later calls do not
        /// ask again.
        /// </summary>
        private static List<string> _cachedEdSubTopicData = null;
        /// <summary>
        /// Raw treatment rows, fetched once on the first LoadTreatments and reused afterwards.
        /// </summary>
        private static List<string> _treatmentsCache = null;

        /// <summary>
        /// The Load methods only ever set these flags to true when the server sends a repeated key;
        /// nothing in this class sets them back to false.
        /// </summary>
        public static bool HasDuplicateEpisodicities;
        public static bool HasDuplicateSeverities;
        public static bool HasDuplicateClinicalCourses;
        public static bool HasDuplicateFindingSites;
        public static bool HasDuplicateTreatments;

        #endregion

        /// <summary>
        /// Every member is static, so the private constructor keeps anyone from creating an
        /// instance.
        /// </summary>
        private ProblemRepos()
        {
        }

        #region Read Now Properties

        public static List<ReadinessRecord> ReadinessRecords { get; set; }

        /// <summary>
        /// Every education write or delete sets this to true; nothing in this class sets it back to
        /// false.
        /// </summary>
        public static bool EducationDataIsStale { get; set; }

        #endregion

        #region methods

        /// <summary>
        /// Calls the server on every use, then returns the loaded episodicities in the dictionary's
        /// own enumeration order, without sorting.
        /// </summary>
        public static List<QualifierRecord> GetStaticEpisodicities()
        {
            LoadEpisodicities();
            return _episodicityRecords.Values.ToList();
        }
        /// <summary>
        /// Each reply row is Term^DescID^ConceptID; the records are tagged Type "E" and Delete "0"
        /// so they can go straight into save parameters.
        /// </summary>
        private static void LoadEpisodicities()
        {
            var dic = new Dictionary<string, QualifierRecord>();

            var tmplist = RpcClient.CallList("BGOSNLK SUBSET", "EHR IPL POV EPISODICITIES");

            foreach (var list in tmplist)
            {
                var record = new QualifierRecord
                {
                    Term = list.Piece("^", 1),
                    SNOMEDDescID = list.Piece("^", 2),
                    SNOMEDConceptID = list.Piece("^", 3),
                    Type = "E",
                    Delete = "0",
                };
                try
                {
                    // Dictionary.Add throws when a Term repeats, so the first row for a Term wins
                    // and the later one is dropped, with only the flag recording it.
                    dic.Add(record.Term, record);
                }
                catch
                {
                    HasDuplicateEpisodicities = true;
                }
            }
            // The dictionary is assigned only after it is fully built, so readers of the field
            // never see a half-filled set.
            _episodicityRecords = dic;
        }

        /// <summary>
        /// Reloads from the server on each call and returns the severities without sorting.
        /// </summary>
        public static List<QualifierRecord> GetSeverities()
        {
            LoadSeverities();
            return _severityRecords.Values.ToList();
        }
        /// <summary>
        /// Same layout as the episodicity loader, with Type "S"; a repeated Term keeps the first
        /// row and sets HasDuplicateSeverities.
        /// </summary>
        private static void LoadSeverities()
        {
            var dic = new Dictionary<string, QualifierRecord>();
            var tmplist = RpcClient.CallList("BGOSNLK SUBSET", "EHR IPL SEVERITY");

            foreach (var list in tmplist)
            {
                var record = new QualifierRecord
                {
                    Term = list.Piece("^", 1),
                    SNOMEDDescID = list.Piece("^", 2),
                    SNOMEDConceptID = list.Piece("^", 3),
                    Type = "S",
                    Delete = "0",
                };
                try
                {
                    dic.Add(record.Term, record);
                }
                catch
                {
                    HasDuplicateSeverities = true;
                }
            }
            _severityRecords = dic;
        }

        /// <summary>
        /// Unlike the other qualifier lists, this one is sorted by ordinal string comparison, so
        /// case and character codes decide the order rather than culture rules.
        /// </summary>
        public static List<QualifierRecord> GetClinicalCourses()
        {
            LoadClinicalCourses();
            var list = _clinicalCourseRecords.Values.ToList();
            list.Sort((x, y) => string.CompareOrdinal(x.Term, y.Term));
            return list;
        }

        /// <summary>
        /// Same layout as the other qualifier loaders, with Type "C"; a repeated Term keeps the
        /// first row and sets HasDuplicateClinicalCourses.
        /// </summary>
        private static void LoadClinicalCourses()
        {
            var dic = new Dictionary<string, QualifierRecord>();
            var tmplist = RpcClient.CallList("BGOSNLK SUBSET", "EHR IPL CLINICAL COURSE");

            foreach (var list in tmplist)
            {
                var record = new QualifierRecord
                {
                    Term = list.Piece("^", 1),
                    SNOMEDDescID = list.Piece("^", 2),
                    SNOMEDConceptID = list.Piece("^", 3),
                    Type = "C",
                    Delete = "0",
                };
                try
                {
                    dic.Add(record.Term, record);
                }
                catch
                {
                    HasDuplicateClinicalCourses = true;
                }
            }
            _clinicalCourseRecords = dic;
        }

        /// <summary>
        /// Reloads from the server on each call and returns the finding sites without sorting.
        /// </summary>
        public static List<QualifierRecord> GetFindingSites()
        {
            LoadFindingSites();
            return _findingSiteRecords.Values.ToList();
        }

        /// <summary>
        /// Same layout as the other qualifier loaders, with Type "F"; a repeated Term keeps the
        /// first row and sets HasDuplicateFindingSites.
        /// </summary>
        private static void LoadFindingSites()
        {
            var dic = new Dictionary<string, QualifierRecord>();
            var tmplist = RpcClient.CallList("BGOSNLK SUBSET", "EHR IPL FINDING SITE");

            foreach (var list in tmplist)
            {
                var record = new QualifierRecord
                {
                    Term = list.Piece("^", 1),
                    SNOMEDDescID = list.Piece("^", 2),
                    SNOMEDConceptID = list.Piece("^", 3),
                    Type = "F",
                    Delete = "0",
                };
                try
                {
                    dic.Add(record.Term, record);
                }
                catch
                {
                    HasDuplicateFindingSites = true;
                }
            }
            _findingSiteRecords = dic;
        }

        /// <summary>
        /// The server rows are read once per process, but the records are rebuilt on every call.
        /// </summary>
        public static List<TreatmentRecord> GetTreatments()
        {
            LoadTreatments();
            return _treatmentRecords.Values.ToList();
        }
        /// <summary>
        /// Each cached row supplies SNOMEDDesc^DescID^ConceptID^ICD^Status^Group; rows are keyed by
        /// the value Piece(1) returns, and a repeated key is skipped after the flag is set.
        /// </summary>
        private static void LoadTreatments()
        {
            var tmplist = new Dictionary<string, TreatmentRecord>();

            if (_treatmentsCache == null)
                _treatmentsCache = RpcClient.CallList("BGOSNLK TREAT", "").ToList();

            foreach (var s in _treatmentsCache)
            {
                string snomedDesc = s.Piece(1);
                // ContainsKey is checked before Add here, so duplicates are skipped without an
                // exception; the first occurrence wins.
                if (tmplist.ContainsKey(snomedDesc))
                {
                    HasDuplicateTreatments = true;
                    continue;
                }

                var tr = new TreatmentRecord
                {
                    SNOMEDDesc = snomedDesc,
                    SNOMEDDescID = s.Piece("^", 2),
                    SNOMEDConceptID = s.Piece("^", 3),
                    ICD = s.Piece("^", 4),
                    Status = s.Piece("^", 5),
                    Group = s.Piece("^", 6),
                    IsSelected = false
                };
                tmplist.Add(snomedDesc, tr);
            }
            _treatmentRecords = tmplist;
        }

        /// <summary>
        /// Sends IEN^concept^visit^problem^patient^^provider; the IEN helper turns a zero or
        /// negative IEN into an empty piece, which the set call receives for a new treatment.
        /// </summary>
        public static OperationResult AddTreatment(TreatmentRecord tr)
        {
            string parms = Params(IEN(tr.IEN), tr.SNOMEDConceptID, tr.VisitIEN.ToString(), tr.ProblemIEN.ToString(), tr.PatientIEN.ToString(), "", tr.ProviderIEN.ToString());
            string response = RpcClient.CallString("BGOVTR SET", Context.Patient.Handle, new string[] { parms });
            return GetOperationResult(response);
        }
        /// <summary>
        /// Deletes by the treatment's IEN; the reply is parsed by GetOperationResult.
        /// </summary>
        public static OperationResult DeleteTreatment(TreatmentRecord tr)
        {
            string response = RpcClient.CallString("BGOVTR DEL", tr.IEN);
            return GetOperationResult(response);
        }

        /// <summary>
        /// Returns the server's raw reply for the patient's next problem ID, with no parsing.
        /// </summary>
        public static string GetProblemID(int patientIEN)
        {
            return RpcClient.CallString("BGOPROB NEXTID", patientIEN);
        }

        /// <summary>
        /// Takes the handle returned by GetProblemStubsAsync or GetProblemRecordsAsync and logs it
        /// before the abort.
        /// </summary>
        public static void CancelAsyncCall(int handle)
        {
            LogService.Debug($"Canceling async call with handle '{handle}'");
            RpcClient.AbortAsyncRpc(handle);
        }

        /// <summary>
        /// Joins with "^", so Params("a", "", "b") gives "a^^b"; a null element adds an empty
        /// piece, which keeps the piece numbers of later fields stable.
        /// </summary>
        private static string Params(params string[] rowData)
        {
            return string.Join("^", rowData);
        }

        #region POV

        /// <summary>
        /// Finds the visit's POV row whose piece 24 equals the problem IEN and copies its injury
        /// fields into pr.Injury; with no matching row it returns before pvm is touched.
        /// </summary>
        public static void GetInjuryForProblem(ref ProblemRecord pr, int visitIEN, ViewModel.ProblemViewModel pvm)
        {
            long problemIEN = pr.IEN;
            var tmplist = RpcClient.CallList("BGOVPOV GET", visitIEN);
            var row = tmplist.FirstOrDefault(i => i.Piece("^", 24).ToIntDef(0) == problemIEN);
            if (string.IsNullOrEmpty(row))
                return;

            // Piece 13 holds the injury date; without it no InjuryRecord is built, but the
            // fracture healing below is still applied.
            string strDateTime = row.Piece("^", 13);
            IPDate idt = string.IsNullOrEmpty(strDateTime) ? null : IPDate.ToIPDate(strDateTime);

            if (idt != null)
            {
                DateTime? date = idt.DateTime;

                var injury = new InjuryRecord
                {
                    Date = date,
                    AssociatedWith = row.Piece("^", 12),
                    Cause = row.Piece("^", 14),
                    Code = row.Piece("^", 25),
                    Place = row.Piece("^", 15),
                    Episodicity = row.Piece("^", 11),
                    VisitIEN = visitIEN,
                };

                // A row with every injury field blank leaves pr.Injury alone and also returns
                // before the fracture healing is set.
                if (AllInjuryFieldsAreEmpty(injury))
                    return;

                // A place that contains "~" but is not exactly "~" is cut to the text before the
                // first "~", so "HOME~X" becomes "HOME"; a lone "~" is kept and counts as empty.
                if (injury.Place != "~" && injury.Place.Contains("~"))
                {
                    string szPlace = injury.Place.Substring(0, injury.Place.IndexOf('~'));
                    injury.Place = szPlace;
                }
                pr.Injury = injury;

            }
            // Piece 30 carries the healing data; the same HealingRecord is set on the view model
            // and on its active POV, so both refer to one object.
            pvm.SelectedFractureHealing = new HealingRecord(row.Piece("^", 30));
            pvm.ActivePOV.SelectedHealing = pvm.SelectedFractureHealing;
        }

        /// <summary>
        /// "Empty" means every text field is null or "", with a place of just "~" also counting as
        /// empty.
        /// </summary>
        private static bool AllInjuryFieldsAreEmpty(InjuryRecord inj)
        {
            return
                string.IsNullOrEmpty(inj.AssociatedWith) &&
                string.IsNullOrEmpty(inj.Cause) &&
                string.IsNullOrEmpty(inj.Code) &&
                string.IsNullOrEmpty(inj.Episodicity) &&
                (string.IsNullOrEmpty(inj.Place) || inj.Place == "~");
        }

        /// <summary>
        /// A visit IEN of 0 returns an empty list without calling the server.
        /// </summary>
        public static List<POVRecord> GetPOVs(int visitIEN)
        {
            if (visitIEN == 0)
                return new List<POVRecord>();

            var resultList = RpcClient.CallList("BGOVPOV GET", visitIEN);

            var list = new List<POVRecord>();

            foreach (string s in resultList)
            {
                var rec = new POVRecord(s);
                // A healing counts as selected exactly when it has a SNOMED concept ID, so list
                // controls can show the saved choice checked.
                rec.SelectedHealing.IsSelected = rec.SelectedHealing.SNOMEDConceptID != "";
                list.Add(rec);
            }

            return list;
        }

        /// <summary>
        /// Asks for one POV with the argument "visitIEN^povIen"; an empty reply returns null rather
        /// than a blank record.
        /// </summary>
        public static POVRecord GetPOV(int visitIEN, long povIen)
        {
            var resultString = RpcClient.CallString("BGOVPOV GET", $"{visitIEN}^{povIen}");

            if (string.IsNullOrEmpty(resultString))
                return null;

            var rec = new POVRecord(resultString);
            rec.SelectedHealing.IsSelected = rec.SelectedHealing.SNOMEDConceptID != "";
            return rec;
        }

        /// <summary>
        /// Each reply row gives the IEN in piece 2, the display text in piece 3 and the mapped ICD
        /// in piece 4; other pieces are ignored.
        /// </summary>
        public static List<ItemRecord> RetrieveInjuryCauses(string term, int isLexicon, DateTime visitDate,
            string gender, int eCodeMode, int displayTextMode)
        {
            var list = new List<ItemRecord>();
            // The visit date is converted by DateToFMDate and written with the invariant culture,
            // so the number text does not change with the user's locale.
            string parms = Params(term, isLexicon.ToString(),
                visitDate.DateToFMDate().ToString(CultureInfo.InvariantCulture), gender, eCodeMode.ToString(),
                displayTextMode.ToString());
            var tmplist = RpcClient.CallList("BGOICDLK ICDLKUP", parms);

            foreach (string s in tmplist)
            {
                var rec = new ItemRecord
                {
                    SNOMEDDesc = s.Piece("^", 3),
                    IEN = s.Piece("^", 2).ToIntDef(0),
                    MappedICD = s.Piece("^", 4)
                };

                list.Add(rec);
            }

            return list;
        }

        /// <summary>
        /// The delete notice goes out before the call and is withdrawn only when StatusOk is an
        /// explicit false.
        /// </summary>
        public static OperationResult DeletePOV(POVRecord pov)
        {
            RefreshManager.NotifyDeleting(pov);
            var response = RpcClient.CallString("BGOVPOV DEL", pov.POVIEN, pov.ProblemIEN);
            var result = GetOperationResult(response);

            if (result.StatusOk == false) RefreshManager.CancelDeleting(pov);
            return result;
        }

        /// <summary>
        /// Marks the problem as used for the inpatient visit; DeleteUsedForInpatient calls the same
        /// procedure with an extra 1 to undo it.
        /// </summary>
        public static OperationResult SetUsedForInpatient(long problemIEN, long visitIEN)
        {
            string response = RpcClient.CallString("BGOHOS HOSP", problemIEN, visitIEN);
            return GetOperationResult(response);
        }
        public static OperationResult DeleteUsedForInpatient(long problemIEN, long visitIEN)
        {
            string response = RpcClient.CallString("BGOHOS HOSP", problemIEN, visitIEN, 1);
            return GetOperationResult(response);
        }

        /// <summary>
        /// With both inputs empty it returns false without a server call; otherwise it is true only
        /// when the status is OK and the raw reply is exactly "1", so a reply like "1^text" counts
        /// as false.
        /// </summary>
        internal static bool IsAsthmaCode(string iCdCode, string snomedDescId)
        {
            if (string.IsNullOrEmpty(iCdCode) && string.IsNullOrEmpty(snomedDescId))
                return false;

            string response = RpcClient.CallString("BGOASLK CHKASM", iCdCode, snomedDescId);
            var result = GetOperationResult(response);
            // A failing status is shown to the user, but the method still returns false instead of
            // throwing.
            if (result.StatusOk.HasValue && !result.StatusOk.Value) MessageService.ErrorMessage(result.Message, "Error IsAsthmaCode");
            return result.StatusOk == true && response == "1";
        }

        /// <summary>
        /// With both an empty concept and a zero visit it returns false at once; otherwise the
        /// first answer for each concept/visit pair is cached and reused.
        /// </summary>
        internal static bool IsTaxonomyInjury(string conceptID, int visitIEN)
        {
            if (string.IsNullOrEmpty(conceptID) && visitIEN == 0)
            {
                return false;
            }

            string key = $"{conceptID}_{visitIEN}";
            if (!_isTaxonomyInjuryCache.ContainsKey(key))
            {
                string response = RpcClient.CallString("BGOVPOV2 INJURY", conceptID, visitIEN);
                var result = GetOperationResult(response);
                if (result.StatusOk.HasValue && !result.StatusOk.Value) MessageService.ErrorMessage(result.Message, "Error IsTaxonomyInjury");
                // The cached value is true only when the reply is exactly "1", so an error reply
                // is cached as false.
                _isTaxonomyInjuryCache.Add(key, response == "1");
            }

            return _isTaxonomyInjuryCache[key];
        }

        #endregion

        #region Asthma classification

        /// <summary>
        /// Reloads the classifications for this ICD/SNOMED pair, replacing the shared set that
        /// GetAsthmaClassification reads.
        /// </summary>
        public static IList<AsthmaClassRecord> GetAsthmaClassifications(string iCdCode, string sNomedDescId)
        {
            LoadAsthmaClassifications(iCdCode, sNomedDescId);

            return _classifications.Values.ToList();
        }

        /// <summary>
        /// Reads the set loaded by the last GetAsthmaClassifications call, so that call must come
        /// first; an empty code or an unknown key gives a new blank record.
        /// </summary>
        public static AsthmaClassRecord GetAsthmaClassification(string code)
        {
            return code != "" && _classifications.ContainsKey(code)
                ? _classifications[code]
                : new AsthmaClassRecord();
        }

        /// <summary>
        /// Each row's piece 2 becomes both the key and the Classification; VAsthmaIEN starts at 0
        /// because the record is not yet linked to a saved entry.
        /// </summary>
        private static void LoadAsthmaClassifications(string iCdCode, string sNomedDescId)
        {
            var dic = new Dictionary<string, AsthmaClassRecord>();
            var tmplist = RpcClient.CallList("BGOPROB GET CLASS", $"{iCdCode}^{sNomedDescId}^ASTHMA SEVERITY");

            foreach (var s in tmplist)
            {
                var record = new AsthmaClassRecord
                {
                    Classification = s.Piece("^", 2),
                    VAsthmaIEN = 0
                };

                dic.Add(record.Classification, record);
            }
            _classifications = dic;
        }

        #endregion

        #region Education HM

        /// <summary>
        /// Rows come back as IEN^Term; any exception, including a repeated Term rejected by
        /// Dictionary.Add, is shown to the user, and the records added before it are still
        /// returned.
        /// </summary>
        public static List<ReadinessRecord> GetReadinessRecords()
        {
            var list = new Dictionary<string, ReadinessRecord>();

            try
            {
                var tmplist = RpcClient.CallList("BGOUTL DICLKUP", "99999.15^^^1^^^^1^");
                foreach (var s in tmplist)
                {
                    var rec = new ReadinessRecord
                    {
                        IEN = s.Piece("^", 1).ToIntDef(0),
                        Term = s.Piece("^", 2)
                    };
                    list.Add(rec.Term, rec);
                }
            }
            catch (Exception e)
            {
                MessageService.ErrorMessage("GetReadinessRecords : " + e.Message, e, "GetReadinessRecords() Error");

            }

            return list.Values.ToList();
        }

        /// <summary>
        /// Returns a new collection on each call, so callers may edit theirs without affecting
        /// others.
        /// </summary>
        public static ObservableCollection<string> GetComprehensionLevels()
        {
            var list = new ObservableCollection<string>
            {
                "POOR",
                "FAIR",
                "GOOD",
                "GROUP-NO ASSESSMENT",
                "REFUSED"
            };
            return list;
        }

        public static ObservableCollection<string> AsthmaControls { get; set; }

        /// <summary>
        /// Returns a new collection on each call, with the three control levels in fixed display
        /// order.
        /// </summary>
        public static ObservableCollection<string> GetAsthmaControls()
        {
            var list = new ObservableCollection<string>
            {
                "WELL CONTROLLED",
                "NOT WELL CONTROLLED",
                "VERY POORLY CONTROLLED"
            };
            return list;
        }


        /// <summary>
        /// Builds one EducationRecord per non-empty row; an empty reply returns an empty list.
        /// </summary>
        public static List<EducationRecord> GetVisitEducations(int visitIEN)
        {
            var list = new List<EducationRecord>();
            var data = RpcClient.CallList("BGOVPED2 GETPVED", visitIEN);
            if (data.Count <= 0) return list;

            foreach (string row in data)
            {
                if (string.IsNullOrEmpty(row))
                {
                    continue;
                }

                var mneumonic = "";
                // The mnemonic is read only when the row has at least 12 pieces, taking the text
                // after the first "-" in piece 12; shorter rows keep "".
                if (row.PieceCount("^") > 11)
                {
                    mneumonic = row.Piece("^", 12).Piece("-", 2);
                }

                var rec = new EducationRecord
                {
                    ProblemIEN = row.Piece("^", 1).ToIntDef(0),
                    Description = row.Piece("^", 2),
                    ProviderIEN = row.Piece("^", 4).ToIntDef(0),
                    ProviderName = row.Piece("^", 5),
                    IEN = row.Piece("^", 6).ToIntDef(0),
                    EducationType = row.Piece("^", 7),
                    Topic = row.Piece("^", 8),
                    ComprehensionLevel = row.Piece("^", 9),
                    PortionOfDuration =
                        row.Piece("^", 10) == ""
                            ? 0
                            : Convert.ToInt32(row.Piece("^", 10)),
                    ReadinessToLearn = row.Piece("^", 11),
                    EdMneumonic = mneumonic,
                    VisitIEN = visitIEN,
                };
                // A date that will not parse is reported, and the record is still added with its
                // default date.
                try
                {
                    rec.EducationDate = Convert.ToDateTime(row.Piece("^", 3));
                }
                catch (Exception ex)
                {
                    MessageService.ErrorMessage(ex, "GetVisitEducations Exception");
                }
                list.Add(rec);
            }
            return list;
        }

        /// <summary>
        /// The topic rows are fetched once and then reused, but new EducationRecord objects with
        /// IsSelected false are built each time, so selections do not carry across calls.
        /// </summary>
        public static ObservableCollection<EducationRecord> GetEdSubtopics()
        {
            var list = new ObservableCollection<EducationRecord>();

            if (_cachedEdSubTopicData == null)
            {
                _cachedEdSubTopicData = RpcClient.CallList("BGOVPED2 TOPIC").ToList();
                if (!(_cachedEdSubTopicData.Count > 0))
                    return list;
            }

            foreach (string row in _cachedEdSubTopicData)
            {
                var rec = new EducationRecord
                {
                    IEN = row.Piece("^", 1).ToIntDef(0),
                    Topic = row.Piece("^", 2),
                    EdMneumonic = row.Piece("^", 3),
                    IsSelected = false
                };
                list.Add(rec);
            }
            return list;
        }

        /// <summary>
        /// Deletes by IEN; the reply is parsed by GetOperationResult.
        /// </summary>
        public static OperationResult DeleteAsthmaControl(int ien)
        {
            string response = RpcClient.CallString("BGOVAST DEL", ien);
            return GetOperationResult(response);
        }

        /// <summary>
        /// Sends one visit-level parameter and one row per topic; the save notice goes out first
        /// and is withdrawn only on an explicit false status.
        /// </summary>
        public static OperationResult AddVisitEducation(ProblemRecord pr, EducationRecord[] education, int visitIEN, string comprehensionLevel, ReadinessRecord readiness, int educationDuration, bool isMultipleProblems = false)
        {
            EducationDataIsStale = true;
            RefreshManager.NotifySaving(education);

            // With multiple problems the duration is per item: 5 minutes for 3 topics gives 15. A
            // single problem sends the duration as given, raised to the item count when smaller,
            // so 2 with 3 topics becomes 3.
            int numOfEdItem = isMultipleProblems ? educationDuration * education.Length : educationDuration;
            if (numOfEdItem > 0 && numOfEdItem < education.Length)
                numOfEdItem = education.Length;


            // "@" marks an empty field: no comprehension level, a zero duration, or a readiness
            // that is null or has no Term and IEN 0.
            string visitParams = Params(comprehensionLevel ?? "@",
                educationDuration == 0 ? "@" : numOfEdItem.ToString(),
                readiness == null ? "@" : (readiness.Term == null && readiness.IEN == 0) ? "@" : readiness.Term,
                education.Length.ToString());

            var edParams = new string[education.Length];
            for (int i = 0; i < education.Length; i++)
            {
                var topic = education[i].Topic;
                // A topic containing "-" sends only the text after the first "-"; topics without
                // one go as they are.
                if (education[i].Topic.Contains("-")) topic = education[i].Topic.Piece("-", 2);
                edParams[i] = Params(pr.IEN.ToString(), pr.SNOMEDDescID, topic, education[i].IEN.ToString());
            }

            string response = RpcClient.CallString("BGOVPED2 PROBEDU",
                Params(Context.Patient.Handle.ToString(), visitIEN.ToString()),
                visitParams,
                edParams);

            var result = GetOperationResult(response);
            if (result.StatusOk == false) RefreshManager.CancelSaving(education);
            return result;
        }

        /// <summary>
        /// The stale flag is set even when nothing is deleted; an IEN of 0 means nothing was saved,
        /// so it returns an OperationResult(0, "") without a server call.
        /// </summary>
        public static OperationResult DeleteVisitEducation(EducationRecord ed)
        {
            EducationDataIsStale = true;
            if (ed.IEN == 0)
                return new OperationResult(0, string.Empty);

            RefreshManager.NotifyDeleting(ed);
            string response = RpcClient.CallString("BGOVPED DEL", ed.IEN);
            var result = GetOperationResult(response);
            if (result.StatusOk == false) RefreshManager.CancelDeleting(ed);
            return result;
        }

        /// <summary>
        /// Picks this problem's saved educations whose mnemonic no longer appears in
        /// prob.Educations and deletes them one at a time.
        /// </summary>
        public static OperationResult DeleteUncheckedEducations(ProblemRecord prob, IEnumerable<EducationRecord> allEducationsForVisit)
        {
            var deletions = allEducationsForVisit.Where(x => x.ProblemIEN == prob.IEN && !prob.Educations.Any(y => y.EdMneumonic == x.EdMneumonic));

            EducationDataIsStale = true;
            foreach (var ed in deletions)
            {
                RefreshManager.NotifyDeleting(ed);
                string response = RpcClient.CallString("BGOVPED DEL", ed.IEN);
                var result = GetOperationResult(response);
                // The first failure withdraws only that item's delete notice and returns its
                // result; deletions already made stay done.
                if (result.StatusOk != true)
                {
                    RefreshManager.CancelDeleting(ed);
                    return result;
                }
            }

            return new OperationResult(0, string.Empty);
        }

        #endregion




        #region Active Problems

        /// <summary>
        /// The flag argument is 2 when OB notes are wanted and 1 otherwise; blank or whitespace
        /// rows are dropped before ProblemRecord.FromRecords parses them.
        /// </summary>
        public static List<ProblemRecord> GetProblemRecords(
            bool getOBNotes,
            string type = "C, A, E, O, S, P, R",
            string cptyp = "A", int num = 999,
            IEnumerable<long> problemIENs = null)
        {
            var tempList = RpcClient.CallList("BGOPROB GET", Context.Patient.Handle, type, cptyp, num, getOBNotes ? 2 : 1,
                problemIENs == null ? null : problemIENs.ToArray())
                .Where(s => !string.IsNullOrEmpty(s.Trim()));

            return ProblemRecord.FromRecords(tempList.ToList());
        }

        /// <summary>
        /// Error callback for the async list calls; it shows the RPC code and message with the
        /// handle in the title.
        /// </summary>
        private static void _notifyOfError(int handle, int code, string message)
        {
            MessageService.ErrorMessage($"RPC error ({code}) '{message}'", $"Error - RPC handle {handle}");
        }

        /// <summary>
        /// Starts the stub request in the background and returns its handle for CancelAsyncCall;
        /// the rows reach handler with that handle.
        /// </summary>
        public static int GetProblemStubsAsync(
            Action<int, IList<string>> handler, 
            bool getOBNotes,
            string type = "C, A, E, O, S, P, R",
            string cptyp = "A", int num = 999)
        {
            return RpcClient.CallListAsync("BGOPROB1 EDPROB",
                new object[] { Context.Patient.Handle, 1 },
                handler,
                _notifyOfError);
        }

        /// <summary>
        /// Starts the full problem list request in the background; it sends the same first five
        /// arguments as GetProblemRecords but no problem IEN filter.
        /// </summary>
        public static int GetProblemRecordsAsync(
            Action<int, IList<string>> handler, 
            bool getOBNotes, 
            string type = "C, A, E, O, S, P, R", 
            string cptyp = "A", int num = 999)
        {
            var args = new object[]
            {
                Context.Patient.Handle, type, cptyp, num, getOBNotes ? 2 : 1
            };
            return RpcClient.CallListAsync("BGOPROB GET", args,
                handler,
                _notifyOfError);
        }

        /// <summary>
        /// Runs the same stub request synchronously and parses it with FromStubData.
        /// </summary>
        public static List<ProblemRecord> GetProblemStubs()
        {
            var tempList = RpcClient.CallList("BGOPROB1 EDPROB", 
                Context.Patient.Handle, 1);

            return ProblemRecord.FromStubData(tempList);
        }

        /// <summary>
        /// Asks for type "P" with OB notes included, and passes the rows to FromRecords without
        /// dropping blank ones.
        /// </summary>
        public static List<ProblemRecord> GetPersonalHistory()
        {
            var tempList = RpcClient.CallList("BGOPROB GET", Context.Patient.Handle, "P", "A", 999, 2);
            return ProblemRecord.FromRecords(tempList);
        }

        /// <summary>
        /// Defaults to type "I"; blank rows are dropped, the same as in GetProblemRecords.
        /// </summary>
        public static List<ProblemRecord> GetInactiveProblemRecords(bool getOBNotes,
            string type = "I", string cptyp = "A", int num = 999)
        {
            var tempList = RpcClient.CallList("BGOPROB GET", Context.Patient.Handle, type, cptyp, num, getOBNotes ? 2 : 1)
                .Where(s => !string.IsNullOrEmpty(s.Trim()))
                .ToList();

            return ProblemRecord.FromRecords(tempList);
        }

        /// <summary>
        /// Returns ICD codes per concept, asking the server only for concepts not yet cached. Reply
        /// rows starting "C" open a concept, and "~t" rows add piece 3 as a code. For example
        /// "C^111", "~t^x^A1", "~t^x^A2", "C^222", "~t^x^B1" gives 111 → [A1, A2] and 222 → [B1].
        /// </summary>
        public static Dictionary<string, string[]> GetICDSemantics(string[] conceptIDs)
        {
            var dic = new Dictionary<string, string[]>();
            // This query runs lazily, so each later enumeration checks the cache again.
            var ids = conceptIDs.Where(x => !_icdSemanticsCache.ContainsKey(x));
            var tmparry = ids.ToArray();

            if (tmparry.Length != 0)
            {
                var resultList = RpcClient.CallList("BGOPROB2 MAP", (object)tmparry);

                // "XXX" marks that no concept row has been seen yet, so codes are only stored once
                // a real concept ID is current.
                string currentConceptId = "XXX";
                List<string> icdCodes = null;
                for (int i = 0, loopTo = resultList.Count; i < loopTo; i++)
                {
                    if (resultList[i].StartsWith("C"))
                    {
                        string nextConceptId = resultList[i].Piece("^", 2);
                        // When a new concept starts, the previous concept's codes are stored; a
                        // concept with no "~t" rows gets no entry at all.
                        if (currentConceptId != "XXX")
                        {
                            if (icdCodes != null)
                            {
                                if (!dic.Keys.Contains(currentConceptId))
                                {
                                    dic.Add(currentConceptId, icdCodes.ToArray());
                                    _icdSemanticsCache.Add(currentConceptId, icdCodes.ToArray());
                                }

                                icdCodes = null;
                            }
                        }

                        currentConceptId = nextConceptId;
                    }
                    else if (resultList[i].StartsWith("~t"))
                    {
                        if (icdCodes == null)
                        {
                            icdCodes = new List<string> { resultList[i].Piece("^", 3) };
                        }
                        else
                        {
                            icdCodes.Add(resultList[i].Piece("^", 3));
                        }
                    }

                    // The last row closes the current concept, because no later "C" row will come
                    // to store it; a concept that repeats keeps its first codes, as above.
                    if (i == resultList.Count - 1)
                    {
                        if (icdCodes != null && !dic.Keys.Contains(currentConceptId))
                        {
                            dic.Add(currentConceptId, icdCodes.ToArray());
                            _icdSemanticsCache.Add(currentConceptId, icdCodes.ToArray());
                        }
                    }
                }
            }

            // don't forget about items already in ICD semantics cache (they were not in return resultList from the RPC call)
            if (dic.Count != conceptIDs.Length)
            {
                // Adds the requested concepts that were already cached; concepts the server
                // returned no codes for stay out of the result.
                var extras = conceptIDs.Except(ids).Where(x => !dic.ContainsKey(x));
                foreach (var x in extras)
                {
                    dic.Add(x, _icdSemanticsCache[x]);
                }
            }

            return dic;
        }

        /// <summary>
        /// Sends "1" to include the OB note and "" otherwise; returns null when no non-blank row
        /// comes back.
        /// </summary>
        public static ProblemRecord GetProblemRecord(long problemIEN, bool getOBNote = false)
        {
            var tempList = RpcClient.CallList("BGOPROB1 GETONE", problemIEN, getOBNote ? "1" : "");

            var filteredList = tempList.Where(s => !string.IsNullOrEmpty(s.Trim())).ToList();

            return ProblemRecord.FromRecords(filteredList).FirstOrDefault();
        }

        /// <summary>
        /// BEHPOVCVG builds read care plan data from the OB procedure, and all other builds from
        /// the visit instruction procedure.
        /// </summary>
        public static IList<string> GetCarePlanData(long problemIEN, int maxNum)
        {
            return RpcClient.CallList(IsBEHPovCvg ? "BGOVOB PROBDATA" : "BGOVVI PROBDATA", problemIEN, maxNum);
        }

        /// <summary>
        /// Set once from the assembly name when the type is first used, then left for callers to
        /// change.
        /// </summary>
        public static bool IsBEHPovCvg { get; set; } = GetBEHPovCvg;

        /// <summary>
        /// True only when the assembly name, upper-cased, is exactly "BEHPOVCVG".
        /// </summary>
        public static bool GetBEHPovCvg
        {
            get
            {
                return ProductName.ToUpper() == "BEHPOVCVG";
            }
        }

        /// <summary>
        /// Reads the short assembly name, without version or culture.
        /// </summary>
        public static string ProductName
        {
            get
            {
                Assembly assem = typeof(ProblemRepos).Assembly;
                return assem.GetName().Name;
            }
        }

        #endregion

        #region ProblemDetails

        /// <summary>
        /// Returns the raw detail rows for a problem with no parsing.
        /// </summary>
        public static List<string> GetProblemDetails(long problemIEN, long patientIEN)
        {
            var tempList = RpcClient.CallList("BGOPRDD DETAIL", problemIEN, patientIEN);
            return tempList.ToList();
        }

        #endregion

        #region Add/Edit Problem

        /// <summary>
        /// Sends the rows from ProblemRecord.ToRecords as an array; a non-positive visit IEN goes
        /// as an empty piece, and the last argument is "1" only for BEHPOVCVG builds.
        /// </summary>
        public static OperationResult AddProblem(ProblemRecord record)
        {
            RefreshManager.NotifySaving(record);
            var result = ProblemRecord.ToRecords(record);
            var tempParams = new string[result.Count];
            result.CopyTo(tempParams, 0);

            string response = RpcClient.CallString("BGOPROB SET",
                Context.Patient.Handle,
                record.IEN,
                IEN(record.Visit.IEN),
                tempParams,
                "",
                IsBEHPovCvg ? "1" : "0");

            var resultX = GetOperationResult(response);
            // Once the new problem has been added we need to go get it back from the server to include the ICD code.
            if (string.IsNullOrEmpty(record.ICD) && resultX.StatusOk == true)
            {
                // On success the result code is used as the problem IEN to read the record back.
                var newProb = GetProblemRecord(resultX.Code, false);
                if (newProb != null) record.ICD = newProb.ICD;
            }
            else if (resultX.StatusOk == false)
                RefreshManager.CancelSaving(record);

            return resultX;
        }

        /// <summary>
        /// Normalizes the status before building the rows: a status other than PersonalHx clears
        /// IsPersonalHistory, and a problem still flagged as personal history is sent as Inactive.
        /// </summary>
        public static OperationResult UpdateProblem(ProblemRecord problem)
        {
            RefreshManager.NotifySaving(problem);

            if (problem.Status != ProblemStatus.PersonalHx)
                problem.IsPersonalHistory = false;

            if (problem.IsPersonalHistory)
                problem.Status = ProblemStatus.Inactive;

            // ToRecords must run after the status changes above, or the server would receive the
            // old values.
            var tmpList = ProblemRecord.ToRecords(problem);
            var tempParams = new string[tmpList.Count];
            tmpList.CopyTo(tempParams, 0);

            string response = RpcClient.CallString("BGOPROB1 EDIT",
                Context.Patient.Handle,
                IEN(problem.IEN),
                IEN(Context.Encounter.Handle),
                tempParams);

            var result = GetOperationResult(response);

            // Any result other than an explicit true, including a missing status, withdraws the
            // save notice.
            if (result.StatusOk != true) RefreshManager.CancelSaving(problem);
            return result;
        }

        /// <summary>
        /// Sends IEN^P-flag^deleteType^otherReason^ProblemID, where the P flag appears only for
        /// personal history entries.
        /// </summary>
        public static OperationResult DeleteProblem(ProblemRecord record, string deleteType, string otherReason)
        {
            RefreshManager.NotifyDeleting(record);
            string response = RpcClient.CallString("BGOPROB DEL", Params(record.IEN.ToString(),
                record.IsPersonalHistory ? "P" : "",
                deleteType,
                otherReason,
                record.ProblemID));
            var result = GetOperationResult(response);

            if (result.StatusOk != true) RefreshManager.CancelDeleting(record);
            return result;
        }

        #endregion

        #region Additional Comments

        /// <summary>
        /// A reply that is empty or starts with "-" is an error: the save notice is withdrawn, the message is
        /// shown, and a blank CommentRecord comes back. Any other reply gets "N^" prepended and is
        /// parsed into the returned record.
        /// </summary>
        public static CommentRecord AddCommentRecord(CommentRecord record)
        {
            RefreshManager.NotifySaving(record);
            var result = CommentRecord.ToRecords(record);
            var tempParams = new string[result.Count];
            result.CopyTo(tempParams, 0);
            string response = RpcClient.CallString("BGOPRBN SET", tempParams);

            var rtr = new CommentRecord();

            if (!string.IsNullOrEmpty(response) && response[0] != '-')
            {
                response = "N^" + response;
                rtr = CommentRecord.FromRecord(response);
            }
            else
            {
                RefreshManager.CancelSaving(record);
                MessageService.ErrorMessage(response, "Error adding Comment");
            }

            return rtr;
        }

        /// <summary>
        /// Identifies the comment by problem, facility and comment IEN; any result other than an
        /// explicit true withdraws the delete notice.
        /// </summary>
        public static OperationResult DeleteCommentRecord(CommentRecord record)
        {
            RefreshManager.NotifyDeleting(record);
            string response = RpcClient.CallString("BGOPRBN DEL",
                Params(record.ProblemIEN.ToString(), record.FacilityIEN.ToString(), record.CommentIEN.ToString()));

            var result = GetOperationResult(response);

            if (result.StatusOk != true) RefreshManager.CancelDeleting(record);
            return result;
        }

        #endregion

        #region Visit Instruction

        /// <summary>
        /// Sends the record's IEN as it stands, so 0 goes as "0", followed by visit, problem and
        /// patient, two empty pieces, and the text rows.
        /// </summary>
        public static OperationResult AddVisitInstruction(VisitInstruction record)
        {
            string response = RpcClient.CallString("BGOVVI SET", Params(
                record.IEN.ToString(),
                record.VisitIEN.ToString(),
                record.ProblemIEN.ToString(),
                record.PatientIEN.ToString(),
                "",
                ""),
                record.Texts.GetRows());
            var result = GetOperationResult(response);

            return result;
        }

        /// <summary>
        /// Same layout as AddVisitInstruction, but sent to the OB note procedure.
        /// </summary>
        public static OperationResult AddOBNote(VisitInstruction record)
        {
            string response = RpcClient.CallString("BGOVOB SET", Params(
                record.IEN.ToString(),
                record.VisitIEN.ToString(),
                record.ProblemIEN.ToString(),
                record.PatientIEN.ToString(),
                "",
                ""),
                record.Texts.GetRows());
            var result = GetOperationResult(response);

            return result;
        }

        /// <summary>
        /// Blank text is refused with code -1 before any server call; the current user is sent as
        /// the provider and as the author in the status piece.
        /// </summary>
        public static OperationResult AddCarePlan(PlanningInstruction record)
        {
            if (record.Texts.Value.Length == 0) return new OperationResult(-1, "Cannot add blank Instruction");

            string response = RpcClient.CallString("BGOCPLAN SET", record.PatientIEN,
                record.ProblemIEN,
                Params(record.TypeCh, IEN(record.IEN), record.Event.DateToFMDateStr(), Context.User.Handle.ToString()),
                Params("", "A", Context.User.Handle.ToString(), record.Event.DateToFMDateStr()),
                record.Texts.GetRows());

            return GetOperationResult(response);
        }

        /// <summary>
        /// Same call as AddCarePlan, but it sends the record's own ProviderIEN and skips the
        /// blank-text check.
        /// </summary>
        public static OperationResult ReactivatePlan(PlanningInstruction record)
        {
            string response = RpcClient.CallString("BGOCPLAN SET", record.PatientIEN,
                record.ProblemIEN,
                Params(record.TypeCh, IEN(record.IEN), record.Event.DateToFMDateStr(), record.ProviderIEN.ToString()),
                Params("", "A", Context.User.Handle.ToString(), record.Event.DateToFMDateStr()),
                record.Texts.GetRows());

            var result = GetOperationResult(response);

            return result;
        }

        /// <summary>
        /// Sends exactly the same arguments as ReactivatePlan; the server's handling of the record
        /// decides the outcome.
        /// </summary>
        public static OperationResult LogicalDeleteRestorePlan(PlanningInstruction record)
        {
            string response = RpcClient.CallString("BGOCPLAN SET", record.PatientIEN,
                record.ProblemIEN,
                Params(record.TypeCh, IEN(record.IEN), record.Event.DateToFMDateStr(), record.ProviderIEN.ToString()),
            Params("", "A", Context.User.Handle.ToString(), record.Event.DateToFMDateStr()),
            record.Texts.GetRows());

            var result = GetOperationResult(response);

            return result;
        }

        /// <summary>
        /// Null and blank text are refused with -1; the IEN goes through the IEN helper, so a
        /// non-positive value is sent as an empty piece.
        /// </summary>
        public static OperationResult ReplaceVisitInstruction(VisitInstruction record)
        {
            if (record == null) return new OperationResult(-1, "Null record");
            if (record.Texts.Value.Length == 0) return new OperationResult(-1, "Cannot replace with a blank Instruction");

            string response = RpcClient.CallString("BGOVVI SET", Params(
                IEN(record.IEN),
                record.VisitIEN.ToString(),
                record.ProblemIEN.ToString(),
                record.PatientIEN.ToString(),
                "",
                ""),
                record.Texts.GetRows());
            var result = GetOperationResult(response);

            return result;
        }

        /// <summary>
        /// Same checks and layout as ReplaceVisitInstruction, sent to the OB note procedure.
        /// </summary>
        public static OperationResult ReplaceOBNote(VisitInstruction record)
        {
            if (record == null) return new OperationResult(-1, "Null record");
            if (record.Texts.Value.Length == 0) return new OperationResult(-1, "Cannot replace with a blank OB Note");

            string response = RpcClient.CallString("BGOVOB SET", Params(
                IEN(record.IEN),
                record.VisitIEN.ToString(),
                record.ProblemIEN.ToString(),
                record.PatientIEN.ToString(),
                "",
                ""),
                record.Texts.GetRows());
            var result = GetOperationResult(response);

            return result;
        }

        /// <summary>
        /// Adds oldIEN as a fifth piece of the status parameter so the server knows which plan is
        /// being replaced.
        /// </summary>
        public static OperationResult ReplaceCarePlan(PlanningInstruction record, long oldIEN)
        {
            if (record == null) return new OperationResult(-1, "Null record");
            if (record.Texts.Value.Length == 0) return new OperationResult(-1, "Cannot replace with a blank Instruction");

            string response = RpcClient.CallString("BGOCPLAN SET", record.PatientIEN,
                record.ProblemIEN,
                Params(record.TypeCh, IEN(record.IEN), record.Event.DateToFMDateStr(), record.ProviderIEN.ToString()),
                Params("", "A", Context.User.Handle.ToString(), record.Event.DateToFMDateStr(), oldIEN.ToString()),
                record.Texts.GetRows());

            var result = GetOperationResult(response);

            return result;
        }

        /// <summary>
        /// IEN(0) and IEN(-5) give "", and IEN(42) gives "42", so a missing ID is sent as an empty
        /// piece.
        /// </summary>
        private static string IEN(long ien)
        {
            return ien <= 0 ? "" : ien.ToString();
        }

        /// <summary>
        /// VisitIns selects the visit instruction procedure and every other type selects the care
        /// plan procedure; the current user is the signer.
        /// </summary>
        public static OperationResult SignInstruction(InstructionType type, long iIEN)
        {
            string response;
            string restype = type == InstructionType.VisitIns ? "BGOVVI" : "BGOCPLAN";
            response = RpcClient.CallString(restype + " SIGN", iIEN, Context.User.Handle);
            return GetOperationResult(response);
        }

        public static OperationResult SignOBNote(long iIEN)
        {
            string response;
            response = RpcClient.CallString("BGOVOB SIGN", iIEN, Context.User.Handle);
            return GetOperationResult(response);
        }

        /// <summary>
        /// Chooses the procedure by type the same way as SignInstruction.
        /// </summary>
        public static OperationResult DeleteInstruction(InstructionType type, long instrIEN)
        {
            string response;
            string resType = type == InstructionType.VisitIns ? "BGOVVI" : "BGOCPLAN";
            response = RpcClient.CallString(resType + " DEL", instrIEN);
            return GetOperationResult(response);
        }

        public static OperationResult DeleteOBNote(VisitInstruction obNote)
        {
            string response;
            response = RpcClient.CallString("BGOVOB DEL", obNote.IEN);
            return GetOperationResult(response);
        }

        /// <summary>
        /// The three entered-in-error methods send IEN^reason^otherReason to their own procedures.
        /// </summary>
        public static OperationResult SetCarePlanEnteredInError(PlanningInstruction record, string reason, string otherReason)
        {
            string response = RpcClient.CallString("BGOCPLAN EIE", Params(
                record.IEN.ToString(),
                reason,
                otherReason));

            return GetOperationResult(response);
        }

        public static OperationResult SetVisitInstructionEnteredInError(VisitInstruction record, string reason, string otherReason)
        {
            string response = RpcClient.CallString("BGOVVI EIE", Params(
                record.IEN.ToString(),
                reason,
                otherReason));

            return GetOperationResult(response);
        }

        public static OperationResult SetOBNoteEnteredInError(VisitInstruction record, string reason, string otherReason)
        {
            string response = RpcClient.CallString("BGOVOB EIE", Params(
                record.IEN.ToString(),
                reason,
                otherReason));

            return GetOperationResult(response);
        }

        /// <summary>
        /// Chooses the procedure by type the same way as SignInstruction, and returns true only
        /// when the reply is exactly "1".
        /// </summary>
        public static bool ProviderCanDelete(InstructionType type, long cpIen, long provIen)
        {
            string response;
            string restype = type == InstructionType.VisitIns ? "BGOVVI" : "BGOCPLAN";
            response = RpcClient.CallString(restype + " OKDEL", cpIen, provIen);
            return response == "1";
        }

        /// <summary>
        /// Sends the plan IEN, problem IEN, new status and comment as separate arguments.
        /// </summary>
        public static OperationResult ChangeCarePlanStatus(PlanningInstruction record, string status, string comment)
        {
            string response = RpcClient.CallString(
                "BGOCPLAN UPSTAT",
                record.IEN,
                record.ProblemIEN,
                status,
                comment);

            return GetOperationResult(response);
        }

        #endregion

        #region ICD Get / Set

        /// <summary>
        /// With no ICD it returns ".9999" when both SNOMED IDs are set and "" otherwise. An ICD
        /// already containing "|" comes back unchanged. With an additional ICD, "A1" and "B2" give
        /// "A1 | B2" when padded and "A1|B2" when not.
        /// </summary>
        public static string GetCombinedICD(ProblemRecord problem, bool padResults = true)
        {
            if (string.IsNullOrEmpty(problem.ICD))
            {
                var lexIcd = "";
                if (!string.IsNullOrEmpty(problem.SNOMEDConceptID) && !string.IsNullOrEmpty(problem.SNOMEDDescID))
                    lexIcd = ".9999";
                return lexIcd;
            }

            if (problem.ICD.Contains("|")) return problem.ICD;
            if (!string.IsNullOrEmpty(problem.AdditionalICD))
                return problem.ICD + (padResults ? " | " : "|") + problem.AdditionalICD;

            return problem.ICD;
        }

        #endregion

        #region CPT / EM Codes

        /// <summary>
        /// Returns null when there are no rows or the first row is an error (which is also shown);
        /// otherwise it builds a StringId from pieces 4 and 11 of the last row.
        /// </summary>
        public static StringId EMGetCPTCode(int visitIEN, int patientIEN)
        {
            StringId result = null;
            var tempList = RpcClient.CallList("BGOVCPT GET", Params(patientIEN.ToString(), "", visitIEN.ToString(), "MEDICAL")).ToList();
            if (tempList.Count > 0)
            {
                if (tempList[0].StartsWith("-"))
                    MessageService.ErrorMessage("EMGetCPTCode error: " + tempList[0].Piece("^", 1) + "  Message: " +
                                                   tempList[0].Piece("^", 2), "EMGetCPTCode error");
                //message=p1^This code is not on file to patient or visit file.   p1^patIEN^visitIEN
                else
                    result = new StringId(tempList.Last().Piece("^", 4), tempList.Last().Piece("^", 11));
            }
            return result;
        }

        public static string EMGetCPTLongName(string cptCode)
        {
            string result = RpcClient.CallString("BGOCPTPR GETLNAME", cptCode);
            return result;
        }

        /// <summary>
        /// Deletes the old CPT entry first and adds the new code only if that delete did not fail.
        /// A missing status counts as success. With no original and an empty code it returns null.
        /// </summary>
        public static OperationResult EMSaveCPTCode(int visitIEN, string cptCode, int patientIEN, string originalCPTIEN)
        {
            OperationResult result = null;

            bool deletionOK = true;
            if (!string.IsNullOrEmpty(originalCPTIEN))
            {
                result = GetOperationResult(RpcClient.CallString("BGOVCPT DEL", originalCPTIEN));
                if (result.StatusOk.HasValue) deletionOK = result.StatusOk.Value;
            }

            if (deletionOK && !string.IsNullOrEmpty(cptCode))
            {
                result = GetOperationResult(RpcClient.CallString("BGOVCPT SET", Params(visitIEN.ToString(), cptCode, patientIEN.ToString())));
            }
            return result;
        }


        #endregion

        #region User Security

        public static SecurityKeys CheckSecurity(string sDisableParam = "", string sFunctionKey = "")
        {
            SecurityKeys result;

            // Asks about three fixed keys plus the function key, followed by "^" and the parameter
            // to check; the reply's first piece holds "|"-separated flags and its second piece
            // holds user~class values.
            string s = "PROVIDER|BGOZ CAC|BGOZ VIEW ONLY|" + sFunctionKey + "^" + sDisableParam;
            s = RpcClient.CallString("BGOUTL CHKSEC", s);

            string roleParam = s.Piece("^", 1);
            string disableParam = s.Piece("^", 2);

            result.IsProvider = roleParam.Piece("|", 1) == "1";
            result.IsCAC = roleParam.Piece("|", 2) == "1";
            result.IsViewOnly = roleParam.Piece("|", 3) == "1";
            // An empty function key always counts as enabled; the non-short-circuit | still
            // evaluates both sides.
            result.IsEnabled = roleParam.Piece("|", 4) == "1" | string.IsNullOrEmpty(sFunctionKey);

            // An empty disable parameter marks the feature disabled for the user, and
            // DisabledForClass can be true only when a parameter was given and the class piece is
            // non-empty.
            result.DisabledForUser = disableParam.Piece("~", 1) == "1" |
                                     string.IsNullOrEmpty(sDisableParam);
            result.DisabledForClass = !string.IsNullOrEmpty(disableParam.Piece("~", 2)) &
                                      !string.IsNullOrEmpty(sDisableParam);
            return result;
        }



        #endregion

        #region Injury Lookup Values

        /// <summary>
        /// Takes piece 2 of each row, upper-cased so it matches the upper-case injury values used
        /// elsewhere.
        /// </summary>
        public static ObservableCollection<string> GetInjuryPlaces()
        {
            var placesList = new ObservableCollection<string>();
            var data = RpcClient.CallList("BGOUTL3 GETSET", "9000010.07", ".11");
            foreach (string row in data)
            {
                placesList.Add(row.Piece("^", 2).ToUpper());
            }
            return placesList;
        }

        /// <summary>
        /// Same read as GetInjuryPlaces with a different field number, also upper-cased.
        /// </summary>
        public static ObservableCollection<string> GetInjuryAssociatedReasons()
        {
            var placesList = new ObservableCollection<string>();
            var data = RpcClient.CallList("BGOUTL3 GETSET", "9000010.07", ".07");
            foreach (string row in data)
            {
                placesList.Add(row.Piece("^", 2).ToUpper());
            }
            return placesList;
        }

        #endregion

        #region Findings

        /// <summary>
        /// A failed read is reported, and the method returns whatever headers were added, usually
        /// none.
        /// </summary>
        public static List<string> GetFindingHeaders()
        {
            var headers = new List<string>();
            try
            {
                var resultList = RpcClient.CallList("CIAVMRPC GETPARLI", "BGO NORMAL/ABNORMAL");
                headers.AddRange(resultList);
            }
            catch (Exception e)
            {
                MessageService.ErrorMessage(e, "GetFindingHeaders Exception");
            }
            return headers;
        }

        /// <summary>
        /// The parameter name is built from type; errors are reported and an empty list comes back.
        /// </summary>
        public static List<string> GetTemplates(string type)
        {
            var templates = new List<string>();
            try
            {
                var resultList = RpcClient.CallList("CIAVMRPC GETPARLI", $"BGO IPL {type} TEMPLATE", "ALL", "N", Context.User.Handle.ToString());
                templates.AddRange(resultList);
            }
            catch (Exception e)
            {
                MessageService.ErrorMessage(e, "GetTemplates Exception");
            }
            return templates;
        }

        /// <summary>
        /// True only when the stored value is exactly "1".
        /// </summary>
        public static bool GetIncludeEyeRelated()
        {
            string result = RpcClient.CallString("CIAVMRPC GETPAR", "BGO IPL EYE DX", "ALL");
            return result == "1";
        }

        /// <summary>
        /// Stores the value at the USR level, so it changes the setting only for the current user.
        /// </summary>
        public static void SetIncludeEyeRelated(string value)
        {
            RpcClient.CallString("CIAVMRPC SETPAR", "BGO IPL EYE DX", value, "USR");
        }

        /// <summary>
        /// Maps true to "1" and false to "0" for the string overload.
        /// </summary>
        public static void SetIncludeEyeRelated(bool value) => SetIncludeEyeRelated(value ? "1" : "0");

        public static string GetCoreTabSettings()
        {
            return RpcClient.CallString("CIAVMRPC GETPAR", "BGO IPL CORE TABS", "ALL");
        }

        /// <summary>
        /// Stores the core tab settings at the USR level.
        /// </summary>
        public static void SetCoreTabSettings(string settings)
        {
            RpcClient.CallString("CIAVMRPC SETPAR", "BGO IPL CORE TABS", settings, "USR");
        }

        /// <summary>
        /// Passes id before setting; SetAppSettings passes value, then id, then setting.
        /// </summary>
        public static string GetAppSettings(string setting, string id)
        {
            return RpcClient.CallString("CIAVMRPC GETPAR", "BEH PARAMETER", id, setting);
        }

        public static void SetAppSettings(string setting, string id, string value)
        {
            RpcClient.CallList("CIAVMRPC SETPAR", "BEH PARAMETER", value, id, setting);
        }

        #endregion

        #region Generic OperationResult Method

        /// <summary>
        ///     Parses an RPC reply of the form code^message. A code starting with "-" marks a failure;
        ///     an empty reply counts as success.
        /// </summary>
        private static OperationResult GetOperationResult(string rpcResponse)
        {
            // A null or empty reply counts as success with code 0.
            if (string.IsNullOrEmpty(rpcResponse))
                return new OperationResult(0, "", true);

            //This forcefully parses the reply into the Integer and Message components
            if (rpcResponse.PieceCount("^") == 1)
                return new OperationResult(rpcResponse.Piece("^", 1).ToIntDef(0), "",
                    !rpcResponse.Piece("^", 1).StartsWith("-"));

            // For "-1^No access", the first piece starts with "-", so StatusOk is false and the
            // message is "No access".
            if (rpcResponse.PieceCount("^") > 1)
                return new OperationResult(rpcResponse.Piece("^", 1).ToIntDef(0),
                    rpcResponse.Piece("^", 2), !rpcResponse.Piece("^", 1).StartsWith("-")
                    );

            return new OperationResult(0, "", true);
        }

        #endregion

        #region Visit

        /// <summary>
        /// Piece 6 of the reply, if it parses as an int, becomes the visit IEN, and any piece 8
        /// other than "0" marks the visit locked. On failure the error is shown and the visit comes
        /// back unchanged.
        /// </summary>
        public static Visit GetVisitIEN(Visit visit, int patientIen)
        {
            try
            {
                string r = RpcClient.CallString("BEHOENCX FETCH", patientIen, visit.VisitStr, visit.Provider.SIEN, "1");
                if (int.TryParse(r.Piece("^", 6).Trim(), out var r0))                 // 123456;3220102.123^ADD^1018^810^2~222222- Med Other Indication fo...
                {
                    visit.IEN = r0;
                    // Introduced in 3.8.24, don't trust visit.VIsit.IsLocked from the driver
                    visit.IsLocked = r.Piece("^", 8) != "0";
                }
            }
            catch (Exception e)
            {
                MessageService.ErrorMessage("CreateVisit failed: " + e.Message, e);
            }
            return visit;
        }

        #endregion

        #region Fracture healings

        /// <summary>
        /// Returns the raw reply for the concept; the other overload parses a reply of this form.
        /// </summary>
        public static string GetFractureHealings(string snomedConceptID)
        {
            string response = RpcClient.CallString("BGOVPOV1 FRAC", snomedConceptID);
            return response;
        }

        /// <summary>
        /// Piece 1 is the summary and piece 2 a ";" list of healings. For "S^h1;h2" this gives
        /// summary "S", records for h1 and h2, and then an extra "NA/Unk" record. A reply with no
        /// healings gets no NA/Unk entry.
        /// </summary>
        public static ObservableCollection<HealingRecord> GetFractureHealings(string row, out string fractureSummary)
        {
            fractureSummary = row.Piece("^", 1);
            string healings = row.Piece("^", 2);
            int count = healings.PieceCount(";");
            var records = new ObservableCollection<HealingRecord>();
            for (int i = 1; i <= count; i++)
            {
                string recordData = healings.Piece(";", i);
                var hr = new HealingRecord(recordData);
                records.Add(hr);
            }

            if (count > 0)
            {
                var unknown = new HealingRecord("NA/Unk|");
                records.Add(unknown);
            }

            return records;
        }

        /// <summary>
        /// Uses the same procedure as GetFractureHealings but caches only whether anything came
        /// back beyond a bare "^".
        /// </summary>
        public static bool GetShowFractureHealings(string snomedConceptID)
        {
            if (!_showFractureHealingsCache.ContainsKey(snomedConceptID))
            {
                string response = RpcClient.CallString("BGOVPOV1 FRAC", snomedConceptID);
                bool show = response != "^";
                _showFractureHealingsCache.Add(snomedConceptID, show);
            }

            return _showFractureHealingsCache[snomedConceptID];
        }

        #endregion

        #region Findings/Qualifiers

        /// <summary>
        /// Caches per description ID and type; shows the control only when the reply is exactly
        /// "1".
        /// </summary>
        public static bool GetShowAbNorm(string snomedDescID, string type)
        {
            string key = snomedDescID + type;
            if (!_showAbnormCache.ContainsKey(key))
            {
                string response = RpcClient.CallString("BGOVPOV1 QUALLK", snomedDescID, type);
                bool show = response == "1";
                _showAbnormCache.Add(key, show);
            }
            return _showAbnormCache[key];
        }

        #endregion

        /// <summary>
        /// Saves every given POV in one EDIT call that carries the POV IEN list. An empty list is
        /// refused with -1 and a message.
        /// </summary>
        public static OperationResult SetAsPOVSpecial(ViewModel.ProblemViewModel pvm, IList<POVRecord> povs)
        {
            var problem = pvm.Problem;
            bool isPriorPOV = pvm.IsPrimaryPOV;
            string provider = pvm.POVProviderText;
            var snomedConceptID = problem.FindingSNOMEDConceptID;
            var asthmaControl = problem.AsthmaControl;
            var injury = problem.Injury;

            // An empty provider, or one still equal to the original text, is replaced with the
            // problem's current provider text.
            if (string.IsNullOrEmpty(provider))
                provider = problem.ProviderText;
            else if (provider == problem.OriginalProviderText)
                provider = problem.ProviderText;

            if (povs.Any() == false)
            {
                MessageService.ErrorMessage("Should not be calling this routine since there are no POVs.", "Zero POVs call error");
                return new OperationResult(-1, "Not POVs invalid call to the SetAsPOVSpecial function", false);
            }

            // Save notices are sent only when the problem has no finding concept.
            if (string.IsNullOrEmpty(snomedConceptID))
            {
                foreach (POVRecord povRecord in povs)
                    RefreshManager.NotifySaving(povRecord);
            }

            string fractureHealing = null;
            var s = pvm.SelectedFractureHealing;
            if (s != null)
                {
                fractureHealing = pvm.SelectedFractureHealing.SNOMEDConceptID;
            }

            // The POV IEN and ICD pieces are left empty here because the POV IENs travel in
            // parmArray; "Primary" marks the primary POV, and the last piece is the selected
            // healing's concept.
            string parms = Params("",
                Context.Encounter.Handle.ToString(),
                problem.IEN.ToString(),
                Context.Patient.Handle.ToString(),
                provider,
                problem.SNOMEDDescID,
                problem.SNOMEDConceptID,
                "",
                isPriorPOV ? "Primary" : "",
                Context.User.Handle.ToString(),
                asthmaControl,
                "",
                "",
                fractureHealing
            );

            var parmArray = povs.Select(pov => pov.POVIEN.ToString()).ToArray();
            // Only the first episodicity qualifier (Type "E") is sent, encoded as
            // Q^type^term^concept^enteredBy^enteredDate^delete.
            var match = problem.Qualifiers.Find(qr => qr.Type == "E");
            string episodicityParams = "";
            if (match != null)
                episodicityParams = Params("Q", match.Type, match.Term, match.SNOMEDConceptID, match.EnteredByIEN.ToString(), match.EnteredDate,
                    match.Delete);

            string injuryParams = "";
            if (injury != null)
            {
                // A "~" place is cleared on the problem's own injury object, not on a copy.
                if (injury.Place == "~") injury.Place = "";
                // "@" stays "@", "FIRST VISIT" becomes "First", and every other value, including
                // empty, becomes "Revisit".
                string episodicity = injury.Episodicity == "@"
                    ? "@"
                    : injury.Episodicity == "FIRST VISIT"
                        ? "First"
                        : "Revisit";

                var nulls = injury.AssociatedWith == "@" &&
                            injury.Code == "@" &&
                            injury.Place == "@" &&
                            injury.AssociatedWith == "@" &&
                            injury.Episodicity == "@";

                // The onset is sent as DateToFMDateStr(false) of its display value, or as "" when
                // there is no onset.
                string ipDesc = injury.Onset == null
                    ? ""
                    : injury.Onset.Display.DateToFMDateStr(false);

                injuryParams = Params(
                    injury.AssociatedWith,
                    injury.Code,
                    injury.Place,
                    episodicity,
                    nulls ? "@" : "", // null string
                    ipDesc
                    );
            }

            var findingString = snomedConceptID;
            string response = RpcClient.CallString(
                "BGOVPOV3 EDIT",
                parms,
                parmArray,
                episodicityParams,
                injuryParams,
                findingString
            );

            var result = GetOperationResult(response);

            // Any result other than an explicit true withdraws the save notice for every POV.
            if (result.StatusOk != true)
            {
                foreach (POVRecord povRecord in povs)
                    RefreshManager.CancelSaving(povRecord);
            }

            return result;
        }

        /// <summary>
        /// Because of the pending save we can't make a single call to save everying
        /// we have to do them one by one
        /// </summary>
        public static OperationResult SetAsPOV(ViewModel.ProblemViewModel pvm, IList<POVRecord> povs)
        {
            // The notice covers the view model and the POV list together, and only when the
            // problem has no finding concept.
            if (string.IsNullOrEmpty(pvm.Problem.FindingSNOMEDConceptID))
                RefreshManager.NotifySaving(pvm, povs);

            // Reused for every call: slot 0 holds each POV's parameters, slot 1 the episodicity,
            // slot 2 the injury, and slot 3 the finding concept.
            var response = new string[4];

            // Unlike SetAsPOVSpecial, this writes the fallback provider text back into the view
            // model.
            if (string.IsNullOrEmpty(pvm.POVProviderText))
                pvm.POVProviderText = pvm.Problem.ProviderText;
            else if (pvm.POVProviderText == pvm.Problem.OriginalProviderText)
                pvm.POVProviderText = pvm.Problem.ProviderText;

            string hvalue = null;
            var largs = new List<string>(); // 1..many calls to BGOVPOV SET

            // With no existing POVs a single row is built from the problem's own POVIEN, with the
            // unpadded combined ICD, so there is always at least one call.
            if (povs.Any() == false)
            {
                // The selected healing is sent only when the problem's POV is the active one;
                // otherwise hvalue stays null and joins as an empty piece.
                if (pvm.Problem.POVIEN == pvm.ActivePOV.POVIEN)
                {
                    var fractureHealing = pvm.SelectedFractureHealing;
                    if (fractureHealing != null) hvalue = fractureHealing.SNOMEDConceptID;
                }
                largs.Add(Params(
                    pvm.Problem.POVIEN.ToString(),
                    Context.Encounter.Handle.ToString(),
                    pvm.Problem.IEN.ToString(),
                    Context.Patient.Handle.ToString(),
                    pvm.POVProviderText,
                    pvm.Problem.SNOMEDDescID,
                    pvm.Problem.SNOMEDConceptID,
                    GetCombinedICD(pvm.Problem, false),
                    pvm.IsPrimaryPOV ? "Primary" : "",
                    Context.User.Handle.ToString(),
                    pvm.Problem.AsthmaControl,
                    "",
                    "",
                    hvalue
                ));
            }
            else
            {
                foreach (POVRecord pov in povs)
                {
                    // Reset for each POV so that only the active POV carries the healing concept.
                    hvalue = "";
                    if (pov.POVIEN == pvm.ActivePOV.POVIEN)
                    {
                        var fractureHealing = pvm.SelectedFractureHealing;
                        if (fractureHealing != null) hvalue = fractureHealing.SNOMEDConceptID;
                    }

                    largs.Add(Params(
                        pov.POVIEN.ToString(),
                        Context.Encounter.Handle.ToString(),
                        pvm.Problem.IEN.ToString(),
                        Context.Patient.Handle.ToString(),
                        pvm.POVProviderText,
                        pvm.Problem.SNOMEDDescID,
                        pvm.Problem.SNOMEDConceptID,
                        pov.ICD,
                        pvm.IsPrimaryPOV ? "Primary" : "",
                        Context.User.Handle.ToString(),
                        pov.AsthmaControl,
                        "",
                        "",
                        hvalue
                    ));
                }
            }

            var match = pvm.Problem.Qualifiers.Find(qr => qr.Type == "E");

            response[1] = match == null
                ? ""
                : Params("Q", match.Type, match.Term, match.SNOMEDConceptID, match.EnteredByIEN.ToString(), match.EnteredDate,
                    match.Delete);

            var injury = pvm.Problem.Injury;

            // Slot 2 stays null when there is no injury; the injury mapping is the same as in
            // SetAsPOVSpecial.
            if (injury != null)
            {
                if (injury.Place == "~") injury.Place = "";

                string episodicity = injury.Episodicity == "@"
                    ? "@"
                    : injury.Episodicity == "FIRST VISIT"
                        ? "First"
                        : "Revisit";

                var nulls = injury.AssociatedWith == "@" &&
                            injury.Code == "@" &&
                            injury.Place == "@" &&
                            injury.AssociatedWith == "@" &&
                            injury.Episodicity == "@";

                string ipDesc = injury.Onset == null
                    ? ""
                    : injury.Onset.Display.DateToFMDateStr(false);

                response[2] = Params(
                    injury.AssociatedWith,
                    injury.Code,
                    injury.Place,
                    episodicity,
                    nulls ? "@" : "", // null string
                    ipDesc
                );
            }
            response[3] = pvm.Problem.FindingSNOMEDConceptID;

            var result = new OperationResult(0, "", true);

            // The POVs are saved one call at a time. The first explicit failure withdraws the
            // notice for the failing parameters and stops, and the POVs saved before it stay
            // saved.
            foreach (string strParam in largs)
            {
                response[0] = strParam;
                string r = RpcClient.CallString("BGOVPOV SET", response);

                result = GetOperationResult(r);
                if (result.StatusOk == false)
                {
                    RefreshManager.CancelSaving(pvm, povs, strParam);
                    break;
                }
            }

            return result; // result from last strParams call
        }

        #region cache

        /// <summary>
        /// The int overload turns the ID into a string first, so the server gets the same argument
        /// as the string overload.
        /// </summary>
        public static string GetCachedValue(string rpcName) => GetCachedValue(rpcName, new object[] { });
        public static string GetCachedValue(string rpcName, int id) => GetCachedValue(rpcName, new object[] { id.ToString() });
        public static string GetCachedValue(string rpcName, string id) => GetCachedValue(rpcName, new object[] { id });

        /// <summary>
        /// The key is the RPC name plus "^" and each argument, so ("X", 5) gives "X^5" and a null
        /// argument adds an empty piece. The first reply is kept for the life of the process,
        /// errors included.
        /// </summary>
        public static string GetCachedValue(string rpcName, params object[] args)
        {
            var key = rpcName;
            foreach (var arg in args) key += "^" + (arg != null ? arg.ToString() : $"{arg}");
            if (!CachedValues.ContainsKey(key))
                CachedValues.Add(key, RpcClient.CallString(rpcName, args));
            return CachedValues[key];
        }

        private static readonly Dictionary<string, string> CachedValues =
            new Dictionary<string, string>();

        #endregion




        #region LatDup check

        /// <summary>
        /// A null reply returns null; otherwise every row becomes a LatDupRecord built with true.
        /// </summary>
        public static List<LatDupRecord> GetLateralityEquivalents(ProblemRecord problem)
        {
            var resultAr = RpcClient.CallList("BGOVPOV1 LATCHK", Params(Context.Patient.Handle.ToString(), problem.SNOMEDConceptID, problem.IEN.ToString()));

            if (resultAr == null)
                return null;

            var resultencodings = new List<LatDupRecord>();

            foreach (string s in resultAr)
            {
                var selectionAndVerificationRecord = new LatDupRecord(s, true);

                resultencodings.Add(selectionAndVerificationRecord);
            }

            return resultencodings;
        }

        /// <summary>
        /// A positive exactMatchIEN is sent as the fourth piece, otherwise it is left empty.
        /// </summary>
        public static List<LatDupRecord> CheckForDuplication(ProblemRecord problem, long exactMatchIEN = 0)
        {
            var ien = exactMatchIEN > 0 ? exactMatchIEN.ToString() : "";
            var resultAr = RpcClient.CallList("BGOPROB2 DUPCHK", Params(Context.Patient.Handle.ToString(), problem.SNOMEDConceptID, problem.Laterality, ien));

            if (resultAr == null)
                return null;

            var rslt = new List<LatDupRecord>();

            string description = "";
            bool laterality = false;

            // Order matters: an "Add" row saves its description and laterality, and every later
            // "Select/Edit" row becomes "Select/Replace". For example "Left knee" gets " with
            // Right knee" appended after a lateralized Add row for "Right knee".
            foreach (var s in resultAr)
            {
                var sv = new LatDupRecord(s, false);
                switch (sv.Action)
                {
                    case "Add": // save desc for use below
                        description = sv.Desc;
                        if (sv.Lateralized)
                            laterality = true;
                        break;

                    case "Select/Edit":
                        if (laterality)
                        {
                            sv.Action = "Select/Replace";
                            if (description != "") sv.Desc = sv.Desc + " with " + description;
                        }
                        break;
                }

                rslt.Add(sv);
            }

            return rslt;
        }
        #endregion

        /// <summary>
        /// Returns the server's count as an integer read with ToIntDef(0).
        /// </summary>
        public static int ResetItemStatuses(long ien)
        {
            string r = RpcClient.CallString("BGOSNOP2 UPSTAT", ien);
            return r.ToIntDef(0); //returns count of items updated
        }

        #endregion
    }
}
