/*
 * Wraps the server calls behind a problem-list editor as static methods. It covers lookups of
 * qualifiers, treatments, education topics, parameters and security flags, and writes for
 * problems, purpose-of-visit entries, comments, instructions, care plans, OB notes and procedure
 * codes. Every call goes through the one RPCClient created in the static constructor. Arguments
 * are mostly built by joining fields with "^" through Params, replies are "^"-delimited rows read
 * by piece position, and most writes turn their one-string reply into an OperationResult through
 * GetOperationResult. Shared static state includes lookup dictionaries rebuilt on each Get call,
 * their duplicate flags, asthma classifications that GetAsthmaClassification reads only after
 * GetAsthmaClassifications has loaded them, and a reply cache keyed by call name and arguments.
 */
using NORVOTRO.Interface.Rpc;
using NORVOTRO.Model.Value;
using NORVOTRO.Model.View;
using NORVOTRO.Util;
using NORVOTRO.VueCentric.Logging;
using NORVOTRO.VueCentric.Rpc;
using NORVOTRO.ViewModel;
using CIA_CSS;
using CSS_User;
using MSC.VC.Common;
using MSC.VC.Interface.Extensibility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;

namespace NORVOTRO.Model.Repository
{
    /// <summary>
    /// The fixed Guid attribute gives the class a stable COM identity.
    /// </summary>
    [Guid("E925531D-1789-4873-B5B8-2E1AC65C5872")]
    public class ProblemRepos
    {
        #region Initializers
        /// <summary>
        /// Created once in the static constructor and shared by every method, so all calls use the
        /// same client instance.
        /// </summary>
        private static readonly IRpcClient RPCClient;
        /// <summary>
        /// Filled only by LoadAsthmaClassifications and keyed by Classification. It stays null
        /// until GetAsthmaClassifications has run once, and GetAsthmaClassification depends on
        /// that.
        /// </summary>
        private static Dictionary<string, AsthmaClassRecord> _classifications;
        private static Dictionary<string, TreatmentRecord> _treatmentRecords;
        /// <summary>
        /// These qualifier maps are keyed by Term and replaced whole on each matching Get call, so
        /// a returned list is a fresh snapshot, not a live view.
        /// </summary>
        private static Dictionary<string, QualifierRecord> _episodicityRecords;
        private static Dictionary<string, QualifierRecord> _severityRecords;
        private static Dictionary<string, QualifierRecord> _clinicalCourseRecords;
        private static Dictionary<string, QualifierRecord> _findingSiteRecords;
        /// <summary>
        /// Set to true by the matching Load method when a reply holds a repeated key; the Load
        /// methods only set these flags and never clear them.
        /// </summary>
        public static bool HasDuplicateEpisodicities;
        public static bool HasDuplicateSeverities;
        public static bool HasDuplicateClinicalCourses;
        public static bool HasDuplicateFindingSites;
        public static bool HasDuplicateTreatments;
        /// <summary>
        /// Reply cache for GetCachedValue, keyed by the call name plus its arguments joined with
        /// "^". Entries are never removed, so a cached reply does not follow later server changes.
        /// </summary>
        private static readonly Dictionary<string, string> CachedValues = new Dictionary<string, string>();

        /// <summary>
        /// Runs once before first use: creates the shared client and fixes IsBEHPovCvg from the
        /// assembly name, so the choice between the OB and visit-instruction call families is made
        /// here unless the property is later set.
        /// </summary>
        static ProblemRepos()
        {
            RPCClient = new RpcClient();
            IsBEHPovCvg = GetBEHPovCvg;
        }

        /// <summary>
        /// Private so the class is used only through its static members.
        /// </summary>
        private ProblemRepos()
        {
        }
        #endregion Initializers

        #region VC Interop Getters
        /// <summary>
        /// Each of these getters asks VCInit again on every access, so a patient or user change in
        /// the host is seen by the next call; Encounter builds a new NewEncounter object each time
        /// it is read.
        /// </summary>
        private static ICSS_User Provider { get { return VCInit.VCUser(); } }
        private static CSS_Patient.ICSS_Patient Patient { get { return VCInit.VCPatient(); } }
        private static ICSS_Session Session { get { return VCInit.VCSession(); } }
        private static NewEncounter Encounter { get { return new NewEncounter(); } }
        #endregion VC Interop Getters

        public static List<ReadinessRecord> ReadinessRecords { get; set; }

        #region Episodicities
        /// <summary>
        /// Reloads from the server on every call rather than reusing the earlier dictionary; the
        /// list order follows Dictionary value enumeration, unlike GetClinicalCourses, which sorts.
        /// </summary>
        public static List<QualifierRecord> GetStaticEpisodicities()
        {
            LoadEpisodicities();
            var lst = _episodicityRecords.Values.ToList();
            return lst;
        }

        /// <summary>
        /// Each reply row is "term^description id^concept id" and rows are keyed by term. A
        /// repeated term makes Dictionary.Add throw into the catch, so the first row is kept and
        /// only HasDuplicateEpisodicities is set.
        /// </summary>
        private static void LoadEpisodicities()
        {
            var result = new Dictionary<string, QualifierRecord>();
            var list = RPCClient.CallList("BGOSNLK SUBSET", "EHR IPL POV EPISODICITIES");
            foreach (var r in list)
            {
                var record = new QualifierRecord
                {
                    Term = r.Piece("^", 1),
                    SNOMEDDescID = r.Piece("^", 2),
                    SNOMEDConceptID = r.Piece("^", 3),
                    Type = "E", // [E]pisodicity Qualifier 
                    Delete = "0"
                };
                try
                {
                    result.Add(record.Term, record);
                }
                catch
                {
                    HasDuplicateEpisodicities = true;
                }
            }
            // The field is assigned only after the loop, so it holds either the previous map or
            // the complete new one.
            _episodicityRecords = result;
        }
        #endregion Episodcities

        #region Severities
        /// <summary>
        /// Same reload-per-call pattern as episodicities, using the severity subset and type "S";
        /// duplicates keep the first row and set HasDuplicateSeverities.
        /// </summary>
        public static List<QualifierRecord> GetSeverities()
        {
            LoadSeverities();
            return _severityRecords.Values.ToList();
        }

        private static void LoadSeverities()
        {
            var result = new Dictionary<string, QualifierRecord>();
            var list = RPCClient.CallList("BGOSNLK SUBSET", "EHR IPL SEVERITY");
            foreach (var r in list)
            {
                var record = new QualifierRecord
                {
                    Term = r.Piece("^", 1),
                    SNOMEDDescID = r.Piece("^", 2),
                    SNOMEDConceptID = r.Piece("^", 3),
                    Type = "S", // [S]everity Qualifier 
                    Delete = "0"
                };
                try
                {
                    result.Add(record.Term, record);
                }
                catch
                {
                    HasDuplicateSeverities = true;
                }
            }
            _severityRecords = result;
        }
        #endregion Severities

        #region ClinicalCourses
        /// <summary>
        /// Sorted with string.CompareOrdinal, so order follows character codes: "Worsening" comes
        /// before "improving" because uppercase letters sort ahead of lowercase ones.
        /// </summary>
        public static List<QualifierRecord> GetClinicalCourses()
        {
            LoadClinicalCourses();
            var list = _clinicalCourseRecords.Values.ToList();
            list.Sort(delegate(QualifierRecord x, QualifierRecord y)
            {
                return string.CompareOrdinal(x.Term, y.Term);
            });
            return list;
        }

        private static void LoadClinicalCourses()
        {
            var result = new Dictionary<string, QualifierRecord>();
            var list = RPCClient.CallList("BGOSNLK SUBSET", "EHR IPL CLINICAL COURSE");
            foreach (var r in list)
            {
                var record = new QualifierRecord
                {
                    Term = r.Piece("^", 1),
                    SNOMEDDescID = r.Piece("^", 2),
                    SNOMEDConceptID = r.Piece("^", 3),
                    Type = "C", // [C]linical Course Qualifier 
                    Delete = "0"
                };
                try
                {
                    result.Add(record.Term, record);
                }
                catch
                {
                    HasDuplicateClinicalCourses = true;
                }
            }
            _clinicalCourseRecords = result;
        }
        #endregion ClinicalCourses

        #region FindingSites
        /// <summary>
        /// Same pattern with the finding-site subset and type "F"; the result is left unsorted.
        /// </summary>
        public static List<QualifierRecord> GetFindingSites()
        {
            LoadFindingSites();
            var lst = _findingSiteRecords.Values.ToList();
            return lst;
        }

        private static void LoadFindingSites()
        {
            var result = new Dictionary<string, QualifierRecord>();
            var list = RPCClient.CallList("BGOSNLK SUBSET", "EHR IPL FINDING SITE");
            foreach (var r in list)
            {
                var record = new QualifierRecord
                {
                    Term = r.Piece("^", 1),
                    SNOMEDDescID = r.Piece("^", 2),
                    SNOMEDConceptID = r.Piece("^", 3),
                    Type = "F", // [F]inding Site Qualifier 
                    Delete = "0"
                };
                try
                {
                    result.Add(record.Term, record);
                }
                catch
                {
                    HasDuplicateFindingSites = true;
                }
            }
            _findingSiteRecords = result;
        }
        #endregion FindingSites

        #region Treatments
        public static List<TreatmentRecord> GetTreatments()
        {
            LoadTreatments();
            var lst = _treatmentRecords.Values.ToList();
            return lst;
        }

        /// <summary>
        /// Treatment rows carry six "^" pieces: description, description id, concept id, ICD,
        /// status and group. They are keyed by description, so two treatments with the same
        /// description text keep only the first and set HasDuplicateTreatments.
        /// </summary>
        private static void LoadTreatments()
        {
            var result = new Dictionary<string, TreatmentRecord>();
            var list = RPCClient.CallList("BGOSNLK TREAT", "");
            foreach (var r in list)
            {
                var record = new TreatmentRecord
                {
                    SNOMEDDesc = r.Piece("^", 1),
                    SNOMEDDescID = r.Piece("^", 2),
                    SNOMEDConceptID = r.Piece("^", 3),
                    ICD = r.Piece("^", 4),
                    Status = r.Piece("^", 5),
                    Group = r.Piece("^", 6),
                    IsSelected = false
                };
                try
                {
                    result.Add(record.SNOMEDDesc, record);
                }
                catch
                {
                    HasDuplicateTreatments = true;
                }
            }
            _treatmentRecords = result;
        }
        #endregion Treatments

        /// <summary>
        /// Sends one "^"-joined row of treatment IEN (empty when zero or less, through IEN),
        /// concept id, visit, problem, patient, an empty piece and provider. For IEN 0, concept
        /// 123, visit 5, problem 7, patient 9 and provider 11 the row is "^123^5^7^9^^11"; the
        /// patient handle goes as a separate argument.
        /// </summary>
        public static OperationResult AddTreatment(TreatmentRecord tr)
        {
            string[] arr = new string[1];
            arr[0] = Params(IEN(tr.IEN), tr.SNOMEDConceptID, tr.VisitIEN.ToString(),
                            tr.ProblemIEN.ToString(), tr.PatientIEN.ToString(), "",
                            tr.ProviderIEN.ToString());
            string rpcResponse = RPCClient.CallString("BGOVTR SET", Patient.Handle, arr);
            return GetOperationResult(rpcResponse);
        }

        /// <summary>
        /// Deletes by the record's IEN alone; the reply goes through GetOperationResult like the
        /// other writes.
        /// </summary>
        public static OperationResult DeleteTreatment(TreatmentRecord tr)
        {
            string rpcResponse = RPCClient.CallString("BGOVTR DEL", tr.IEN);
            return GetOperationResult(rpcResponse);
        }

        /// <summary>
        /// Returns the raw reply with no OperationResult parsing, so any reply, including one
        /// starting with "-", reaches the caller unchanged.
        /// </summary>
        public static string GetProblemID(int patientIEN)
        {
            string rpcResponse = RPCClient.CallString("BGOPROB NEXTID", patientIEN);
            return rpcResponse;
        }

        /// <summary>
        /// Joins its arguments with "^", and null entries become empty pieces as string.Join does;
        /// Params("", "5", "7") gives "^5^7".
        /// </summary>
        private static string Params(params string[] rowData)
        {
            return string.Join("^", rowData);
        }

        /// <summary>
        /// Fills pr.Injury from the visit's purpose-of-visit rows, using the first row whose piece
        /// 24 equals the problem IEN and reading the injury from pieces 11 to 15 and 25. The
        /// problem is left untouched when no row matches, when piece 13 is empty or yields no date,
        /// or when every text field is empty.
        /// </summary>
        public static void GetInjuryForProblem(ref ProblemRecord pr, int visitIEN)
        {
            long problemIEN = pr.IEN;
            IList<string> rows = RPCClient.CallList("BGOVPOV GET", visitIEN);
            // FirstOrDefault gives null when nothing matches, which the IsNullOrEmpty check below
            // treats the same as an empty row.
            string povRecord = rows.FirstOrDefault(i => i.Piece("^", 24).ToIntDef(0) == problemIEN);
            if (string.IsNullOrEmpty(povRecord))
            {
                return;
            }
            string providerDate = povRecord.Piece("^", 13);
            // An empty date piece is not parsed and leaves fmdt null, which skips the injury
            // entirely.
            IPDate fmdt = string.IsNullOrEmpty(providerDate) ? null : IPDate.ToIPDate(providerDate);
            if (fmdt != null)
            {
                var injrec = new InjuryRecord
                {
                    Date = fmdt.DateTime,
                    AssociatedWith = povRecord.Piece("^", 12),
                    Cause = povRecord.Piece("^", 14),
                    Code = povRecord.Piece("^", 25),
                    Place = povRecord.Piece("^", 15),
                    Episodicity = povRecord.Piece("^", 11),
                    VisitIEN = visitIEN
                };
                if (AllInjuryFieldsAreEmpty(injrec))
                {
                    return;
                }
                // Place arrives as "text~code". Only the text before "~" is kept, and a bare "~"
                // is left as is for the emptiness check used elsewhere. A Place with no "~" at all
                // is kept as it is.
                if (injrec.Place != "~" && injrec.Place.IndexOf('~') >= 0)
                {
                    var place = injrec.Place.Substring(0, injrec.Place.IndexOf('~')); //throw away vista coded place value. Set by user if needed.
                    injrec.Place = place;
                }
                pr.Injury = injrec;
                return;
            }
            return;
        }

        /// <summary>
        /// True only when associated-with, cause, code and episodicity are all null or empty and
        /// place is empty or the bare "~"; Date and VisitIEN are not checked, so a dated row with
        /// blank fields still counts as empty.
        /// </summary>
        static private bool AllInjuryFieldsAreEmpty(InjuryRecord inj)
        {
            return (string.IsNullOrEmpty(inj.AssociatedWith) && string.IsNullOrEmpty(inj.Cause) &&
                string.IsNullOrEmpty(inj.Code) && string.IsNullOrEmpty(inj.Episodicity) &&
                (string.IsNullOrEmpty(inj.Place) || inj.Place == "~"));
        }
        /// <summary>
        /// Builds one POVRecord per reply row without filtering blank rows. Piece 16 must be
        /// exactly "PRIMARY" for the primary flag, and piece 20 holds "asthma ien;control", so
        /// "12;WELL CONTROLLED" gives AsthmaIEN 12 and AsthmaControl "WELL CONTROLLED".
        /// </summary>
        public static List<POVRecord> GetPOVs(int visitIEN)
        {
            const string rpcGetVisitPOVInformation = "BGOVPOV GET";
            var rurd = RPCClient.CallList(rpcGetVisitPOVInformation, visitIEN);
            var result = new List<POVRecord>();
            foreach (var entry in rurd)
            {
                // Episodicity is found by searching the whole row text, not one piece, and the
                // first phrase matched in the listed order wins. A row that mentions both "New
                // episode" and "Old episode" gets "New episode", and a row with none of the five
                // gets an empty term.
                var povrecord = new POVRecord
                {
                    POVIEN = entry.Piece("^", 1).ToIntDef(0),
                    ProblemIEN = entry.Piece("^", 24).ToIntDef(0),
                    IsPrimaryPOV = entry.Piece("^", 16) == "PRIMARY",
                    POVProviderText = entry.Piece("^", 22),
                    EpisodicityTerm = entry.Contains("First episode")
                            ? "First episode"
                            : entry.Contains("New episode")
                                ? "New episode"
                                : entry.Contains("Old episode")
                                    ? "Old episode"
                                    : entry.Contains("Ongoing episode")
                                        ? "Ongoing episode"
                                        : entry.Contains("Undefined episodicity")
                                            ? "Undefined episodicity"
                                            : "",
                    ICD = entry.Piece("^", 5),
                    FindingFlag = entry.Piece("^", 28),
                    AsthmaControl = entry.Piece(entry.Piece("^", 20), ";", 2),
                    AsthmaIEN = entry.Piece(entry.Piece("^", 20), ";", 1).ToIntDef(0)
                };
                result.Add(povrecord);
            }
            return result;
        }

        /// <summary>
        /// Sends one "^"-joined argument: term, lexicon flag, visit date as converted by
        /// DateToFMDate in invariant culture, gender and the two mode numbers. Each reply row gives
        /// IEN from piece 2, description from piece 3 and mapped ICD from piece 4; piece 1 is not
        /// read.
        /// </summary>
        public static List<ItemRecord> RetrieveInjuryCauses(string term, int isLexicon, DateTime visitDate, string gender, int eCodeMode, int displayTextMode)
        {
            var result = new List<ItemRecord>();
            string rpcParams = Params(term, isLexicon.ToString(), visitDate.DateToFMDate()
                    .ToString(CultureInfo.InvariantCulture), gender, eCodeMode.ToString(), displayTextMode.ToString());

            IList<string> list = RPCClient.CallList("BGOICDLK ICDLKUP", rpcParams);
            foreach (var r in list)
            {
                var record = new ItemRecord
                {
                    SNOMEDDesc = r.Piece("^", 3),
                    IEN = r.Piece("^", 2).ToIntDef(0),
                    MappedICD = r.Piece("^", 4)
                };
                result.Add(record);
            }

            return result;
        }

        /// <summary>
        /// The purpose-of-visit IEN and problem IEN go as two separate arguments in an object
        /// array, not as one "^" string.
        /// </summary>
        public static OperationResult DeletePOV(long povIEN, long problemIEN)
        {
            string rpcResponse = RPCClient.CallString("BGOVPOV DEL", new object[] { povIEN, problemIEN });
            return GetOperationResult(rpcResponse);
        }

        /// <summary>
        /// Setting and clearing use the same call; DeleteUsedForInpatient differs only by the extra
        /// third argument 1.
        /// </summary>
        public static OperationResult SetUsedForInpatient(long problemIEN, long visitIEN)
        {
            string rpcResponse = RPCClient.CallString("BGOHOS HOSP", new object[] { problemIEN, visitIEN });
            return GetOperationResult(rpcResponse);
        }

        public static OperationResult DeleteUsedForInpatient(long problemIEN, long visitIEN)
        {
            string rpcResponse = RPCClient.CallString("BGOHOS HOSP", new object[] { problemIEN, visitIEN, 1 });
            return GetOperationResult(rpcResponse);
        }

        /// <summary>
        /// Skips the server only when both codes are empty; with either one present the check runs.
        /// A reply of "1" parses as success and returns true, "0" parses as success but returns
        /// false, and a reply starting with "-" shows its message and returns false.
        /// </summary>
        internal static bool IsAsthmaCode(string iCdCode, string snomedDescId)
        {
            if (string.IsNullOrEmpty(iCdCode) && string.IsNullOrEmpty(snomedDescId))
            {
                return false;
            }
            string rpcResponse = RPCClient.CallString("BGOASLK CHKASM", iCdCode, snomedDescId);
            OperationResult result = GetOperationResult(rpcResponse);
            if (result.StatusOk != null && !result.StatusOk.Value)
            {
                Utility.ShowError(result.Message, "Error IsAsthmaCode");
            }
            if (result.StatusOk != null && result.StatusOk.Value)
            {
                return rpcResponse == "1";
            }
            return false;
        }

        /// <summary>
        /// Reads the reply the same way as IsAsthmaCode. The early false needs both an empty
        /// concept id and a zero visit, so an empty concept with a real visit still goes to the
        /// server.
        /// </summary>
        internal static bool IsTaxonomyInjury(string conceptID, int visitIEN)
        {
            if (string.IsNullOrEmpty(conceptID) && visitIEN == 0)
            {
                return false;
            }
            string rpcResponse = RPCClient.CallString("BGOVPOV2 INJURY", new object[] { conceptID, visitIEN });
            OperationResult result = GetOperationResult(rpcResponse);
            if (result.StatusOk != null && !result.StatusOk.Value)
            {
                Utility.ShowError(result.Message, "Error IsTaxonomyInjury");
            }
            if (result.StatusOk != null && result.StatusOk.Value)
            {
                return rpcResponse == "1";
            }
            return false;
        }

        /// <summary>
        /// Replaces _classifications as a side effect, and later GetAsthmaClassification calls read
        /// that map.
        /// </summary>
        public static IList<AsthmaClassRecord> GetAsthmaClassifications(string iCdCode, string sNomedDescId)
        {
            LoadAsthmaClassifications(iCdCode, sNomedDescId);
            var classifications = _classifications.Values.ToList();
            return classifications;
        }

        /// <summary>
        /// Looks up the map left by the last GetAsthmaClassifications call. An empty or unknown
        /// code gives a new blank AsthmaClassRecord instead of null, while a non-empty code before
        /// any load reaches ContainsKey on a null map.
        /// </summary>
        public static AsthmaClassRecord GetAsthmaClassification(string code)
        {
            return code != "" && _classifications.ContainsKey(code) ? _classifications[code] : new AsthmaClassRecord();
        }

        /// <summary>
        /// Sends "icd^description id^ASTHMA SEVERITY" and keys each row by piece 2. There is no
        /// catch here, so a repeated classification throws out of this method and leaves the
        /// previous map in place.
        /// </summary>
        private static void LoadAsthmaClassifications(string iCdCode, string sNomedDescId)
        {
            var result = new Dictionary<string, AsthmaClassRecord>();
            var list = RPCClient.CallList("BGOPROB GET CLASS", string.Format("{0}^{1}^ASTHMA SEVERITY", iCdCode, sNomedDescId));
            foreach (var r in list)
            {
                var record = new AsthmaClassRecord
                {
                    Classification = r.Piece("^", 2),
                    VAsthmaIEN = 0
                };
                result.Add(record.Classification, record);
            }
            _classifications = result;
        }

        /// <summary>
        /// Builds the list fresh on each call, keyed by term. Any exception in the try, including a
        /// repeated term from Dictionary.Add, shows a message box and returns the records gathered
        /// before it, so the list can be partial.
        /// </summary>
        public static List<ReadinessRecord> GetReadinessRecords()
        {
            var result = new Dictionary<string, ReadinessRecord>();
            try
            {
                IList<string> list = RPCClient.CallList("BGOUTL DICLKUP", "99999.15^^^1^^^^1^");
                foreach (var r in list)
                {
                    var record = new ReadinessRecord
                    {
                        IEN = r.Piece("^", 1).ToIntDef(0),
                        Term = r.Piece("^", 2)
                    };
                    result.Add(record.Term, record);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("GetReadinessRecords : " + e.Message + "\r\n\r\nStack Trace\r\n" + e.StackTrace, "GetReadinessRecords() Error");
            }
            return result.Values.ToList();
        }

        private static void LoadReadinessRecords()
        {
        }

        /// <summary>
        /// Returns a new collection on each call, so a caller may change its copy without affecting
        /// other callers; GetAsthmaControls works the same way.
        /// </summary>
        public static ObservableCollection<string> GetComprehensionLevels()
        {
            return new ObservableCollection<string> { "POOR", "FAIR", "GOOD", "GROUP-NO ASSESSMENT", "REFUSED" };
        }

        public static ObservableCollection<string> AsthmaControls { get; set; }
        public static ObservableCollection<string> GetAsthmaControls()
        {
            return new ObservableCollection<string>
                    {
                        "WELL CONTROLLED",
                        "NOT WELL CONTROLLED",
                        "VERY POORLY CONTROLLED"
                    };
        }

        /// <summary>
        /// Reads one education row per entry and skips empty strings. Pieces map to problem,
        /// description, date, provider, IEN, type, topic, comprehension, duration and readiness;
        /// the mnemonic is the second "-" piece of piece 12, taken only when the row has more than
        /// 11 pieces.
        /// </summary>
        public static List<EducationRecord> GetVisitEducations(int visitIEN)
        {
            var result = new List<EducationRecord>();
            var list = RPCClient.CallList("BGOVPED2 GETPVED", visitIEN);
            if (list.Count > 0)
            {
                foreach (var r in list)
                {
                    if (string.IsNullOrEmpty(r))
                    {
                        continue;
                    }
                    string edmn = "";
                    if (StringExtensions.PieceCount(r, "^") > 11) edmn = r.Piece("^", 12).Piece("-", 2);
                    // An empty piece 10 gives a duration of 0, and any other value goes through
                    // Convert.ToInt32. That conversion is outside the try below, so a non-numeric
                    // duration throws out of the whole method.
                    var record = new EducationRecord
                    {
                        ProblemIEN = r.Piece("^", 1).ToIntDef(0),
                        Description = r.Piece("^", 2),
                        ProviderIEN = r.Piece("^", 4).ToIntDef(0),
                        ProviderName = r.Piece("^", 5),
                        IEN = r.Piece("^", 6).ToIntDef(0),
                        EducationType = r.Piece("^", 7),
                        Topic = r.Piece("^", 8),
                        ComprehensionLevel = r.Piece("^", 9),
                        PortionOfDuration = (r.Piece("^", 10) == "") ? 0 : Convert.ToInt32(r.Piece("^", 10)),
                        ReadinessToLearn = r.Piece("^", 11),
                        EdMneumonic = edmn,
                        VisitIEN = visitIEN
                    };
                    // A date that Convert.ToDateTime cannot read only shows an error; the record
                    // is still added with EducationDate left unset.
                    try
                    {
                        record.EducationDate = Convert.ToDateTime(r.Piece("^", 3));
                    }
                    catch (Exception ex)
                    {
                        MSC.VC.Common.Utility.ShowError("Exception getting EducationDate: [" + r.Piece("^", 3) + "]\n\n" + ex.Message, "GetVisitEducations Exception");
                    }
                    result.Add(record);
                }
            }
            return result;
        }

        /// <summary>
        /// Lists every topic row as an unselected EducationRecord with IEN, topic and mnemonic from
        /// pieces 1 to 3; the call is made with a null argument.
        /// </summary>
        public static ObservableCollection<EducationRecord> GetEdSubtopics()
        {
            var result = new ObservableCollection<EducationRecord>();
            var list = RPCClient.CallList("BGOVPED2 TOPIC", null);
            if (list.Count > 0)
            {
                foreach (var r in list)
                {
                    var record = new EducationRecord()
                    {
                        IEN = r.Piece("^", 1).ToIntDef(0),
                        Topic = r.Piece("^", 2),
                        EdMneumonic = r.Piece("^", 3),
                        IsSelected = false
                    };
                    result.Add(record);
                }
            }
            return result;
        }
        
        public static OperationResult DeleteAsthmaControl(int ien)
        {
            string rpcResponse = RPCClient.CallString("BGOVAST DEL", ien);
            return GetOperationResult(rpcResponse);
        }

        /// <summary>
        /// Sends one call for all topics: a "patient^visit" header, a settings string of
        /// comprehension, total duration, readiness and topic count, and one row per topic. "@" is
        /// sent for a null comprehension, a zero duration, or a readiness that is null or has
        /// neither term nor IEN.
        /// </summary>
        public static OperationResult AddVisitEducation(ProblemRecord pr, EducationRecord[] education, int visitIEN, string comprehensionLevel, ReadinessRecord readiness, int educationDuration, bool isMultipleProblems = false)
        {
            // With several problems the minutes are multiplied by the topic count, and any
            // positive total below the topic count is raised to it. For example, 2 minutes over 3
            // topics for multiple problems gives 6, while 1 minute over 3 topics for one problem
            // gives 1, which is raised to 3.
            var educationDurationTotal = isMultipleProblems
                ? educationDuration * education.Length
                : educationDuration;
            if (educationDurationTotal > 0 && educationDurationTotal < education.Length)
            {
                educationDurationTotal = education.Length;
            }
            // The zero test uses educationDuration, not the adjusted total, so only an input of 0
            // sends "@".
            string[] parameter = { comprehensionLevel ?? "@", educationDuration == 0 ? "@" : educationDurationTotal.ToString(),
                                      readiness == null ? "@" : readiness.Term == null && readiness.IEN == 0 ? "@" : readiness.Term, education.Length.ToString() };
            string param = Params(parameter);

            string[] topicArray = new string[education.Length];
            for (int i = 0; i < education.Length; i++)
            {
                var edTopic = education[i].Topic;
                // A topic containing "-" is cut to its second "-" piece, so "ASM-MEDS" is sent as
                // "MEDS". Each row is problem IEN, description id, topic and education IEN.
                if (education[i].Topic.Contains("-"))
                {
                    edTopic = education[i].Topic.Piece("-", 2);
                }
                topicArray[i] = Params(new string[] { pr.IEN.ToString(), pr.SNOMEDDescID, edTopic, education[i].IEN.ToString() });
            }

            string rpcResponse = RPCClient.CallString("BGOVPED2 PROBEDU", new object[] { Params(new string[] { Patient.Handle.ToString(), visitIEN.ToString() }), param, topicArray });
            OperationResult result = GetOperationResult(rpcResponse);
            return result;
        }

        /// <summary>
        /// Deletes one education entry by IEN through BGOVPED DEL, a different call name from the
        /// BGOVPED2 reads and adds above.
        /// </summary>
        public static OperationResult DeleteVisitEducation(long educationIEN)
        {
            string rpcResponse = RPCClient.CallString("BGOVPED DEL", educationIEN);
            return GetOperationResult(rpcResponse);
        }

        /// <summary>
        /// Asks for up to num problems of the given type list for the current patient, sending 2
        /// when OB notes are wanted and 1 otherwise. Rows that are empty after trimming are dropped
        /// before ProblemRecord.FromRecords parses them.
        /// </summary>
        public static List<ProblemRecord> GetProblemRecords(bool getOBNotes, string type = "C, A, E, O, S, P, R", string cptyp = "A", int num = 999)
        {
            var subset = RPCClient.CallList("BGOPROB GET", Patient.Handle, type, cptyp, num, getOBNotes ? 2 : 1);
            var newSet = subset.Where(s => !string.IsNullOrEmpty(s.Trim())).ToList();
            return ProblemRecord.FromRecords(newSet);
        }

        /// <summary>
        /// Same call as GetProblemRecords, with type "I" by default.
        /// </summary>
        public static List<ProblemRecord> GetInactiveProblemRecords(bool getOBNotes, string type = "I", string cptyp = "A", int num = 999)
        {
            var subset = RPCClient.CallList("BGOPROB GET", Patient.Handle, type, cptyp, num, getOBNotes ? 2 : 1);
            var newSet = subset.Where(s => !string.IsNullOrEmpty(s.Trim())).ToList();
            return ProblemRecord.FromRecords(newSet);
        }
        /// <summary>
        /// Maps each code in the reply to its term list. Rows starting with "C" open a group whose
        /// code is piece 2, and rows starting with "~t" add their piece 3 to it. A group is stored
        /// when the next "C" row or the last row is reached; a code seen twice keeps its first
        /// list, and a "C" row with no "~t" rows after it adds nothing. For "C^111", "~t^x^A",
        /// "~t^x^B", "C^222", "~t^x^C" the map is 111 → [A, B] and 222 → [C].
        /// </summary>
        public static Dictionary<string, string[]> GetICDSemantics(string[] conceptIDs)
        {
            var map = new Dictionary<string, string[]>();
            int ct = conceptIDs.Length;
            // The ids are copied into a new array, which is passed as the single element of an
            // object array, so the call receives one argument holding the whole list.
            string[] pArray = new string[ct];
            for (int i = 0; i < ct; i++)
            {
                pArray[i] = conceptIDs[i];
            }
            var list = RPCClient.CallList("BGOPROB2 MAP", new object[] { pArray });
            // "XXX" marks that no "C" row has been read yet, so the first "C" row has no earlier
            // group to store.
            string code = "XXX";
            List<string> currList = null;
            int listCt = list.Count;
            for (int i = 0; i < listCt; i++)
            {
                if (list[i].StartsWith("C"))
                {
                    string temp = list[i].Piece("^", 2);
                    if (code != "XXX" && currList != null)
                    {
                        if (!map.Keys.Contains(code))
                        {
                            map.Add(code, currList.ToArray());
                        }
                        currList = null;
                    }
                    code = temp;
                }
                else if (list[i].StartsWith("~t"))
                {
                    if (currList == null)
                    {
                        currList = new List<string> { list[i].Piece("^", 3) };
                    }
                    else
                    {
                        currList.Add(list[i].Piece("^", 3));
                    }
                }
                // The last group has no following "C" line to flush it, so it is added here.
                // Like the check above, a final code that already appeared earlier in the reply
                // keeps its first term list.
                if (i == listCt - 1 && currList != null && !map.ContainsKey(code))
                {
                    map.Add(code, currList.ToArray());
                }
            }
            return map;
        }

        /// <summary>
        /// Passes "1" to include the OB note and an empty string otherwise; returns null when no
        /// non-blank row comes back.
        /// </summary>
        public static ProblemRecord GetProblemRecord(long problemIEN, bool getOBNote = false)
        {
            var rows = RPCClient.CallList("BGOPROB1 GETONE", problemIEN, getOBNote ? "1" : "");
            var newSet = rows.Where(s => !string.IsNullOrEmpty(s.Trim())).ToList();
            return ProblemRecord.FromRecords(newSet).FirstOrDefault();
        }

        /// <summary>
        /// Picks the OB call family when IsBEHPovCvg is true and the visit-instruction family
        /// otherwise, passing the problem IEN and row limit.
        /// </summary>
        public static IList<string> GetCarePlanData(long problemIEN, int maxNum)
        {
            return RPCClient.CallList(IsBEHPovCvg ? "BGOVOB PROBDATA" : "BGOVVI PROBDATA", problemIEN, maxNum);
        }

        public static bool IsBEHPovCvg { get; set; }

        /// <summary>
        /// Compares the assembly's simple name in upper case, so any casing of BEHPOVCVG matches;
        /// the static constructor copies this result into IsBEHPovCvg once.
        /// </summary>
        public static bool GetBEHPovCvg
        {
            get { return ProductName.ToUpper() == "BEHPOVCVG"; }
        }

        /// <summary>
        /// Reads the name of the assembly that contains ProblemRepos, not the name of the host's
        /// entry assembly.
        /// </summary>
        public static string ProductName
        {
            get
            {
                Assembly assembly = typeof(ProblemRepos).Assembly;
                return assembly.GetName().Name;
            }
        }

        /// <summary>
        /// Copies the reply into a new List so callers get a list they can modify.
        /// </summary>
        public static List<string> GetProblemDetails(long problemIEN, long patientIEN)
        {
            IList<string> details = RPCClient.CallList("BGOPRDD DETAIL", problemIEN, patientIEN);
            return details.ToList();
        }

        /// <summary>
        /// Sends the patient, the record's IEN as is, the visit IEN (empty when zero or less), the
        /// rows from ProblemRecord.ToRecords, an empty argument, and "1" or "0" from IsBEHPovCvg.
        /// </summary>
        public static OperationResult AddProblem(ProblemRecord record)
        {
            IList<string> rows = ProblemRecord.ToRecords(record);
            var arr = new string[rows.Count];
            rows.CopyTo(arr, 0);

            //PRBIEN^ENCIEN^PATIENTIEN^ARRAY^ARRAY
            string rpcResponse = RPCClient.CallString("BGOPROB SET", Patient.Handle, record.IEN, IEN(record.Visit.IEN), arr, "", IsBEHPovCvg ? "1" : "0");
            var result = GetOperationResult(rpcResponse);

            if (String.IsNullOrEmpty(record.ICD) && (result.StatusOk != null && result.StatusOk.Value)) //the ICD will not be returned, Pin back problem just to get the ICD
            {
                // A successful reply's code is taken as the problem's IEN, and the caller's record
                // receives the server's ICD; if the fetch finds nothing, the ICD stays empty.
                var problem = GetProblemRecord(result.Code);
                if (problem != null)
                {
                    record.ICD = problem.ICD;
                }
            }

            return result;
        }

        /// <summary>
        /// Sets the history flags before sending: any status other than PersonalHx clears
        /// IsPersonalHistory, then a record still flagged as history is sent as Inactive. The order
        /// matters, because a PersonalHx problem passes the first check with its flag kept and is
        /// then rewritten to Inactive. Both changes are made on the caller's object.
        /// </summary>
        public static OperationResult UpdateProblem(ProblemRecord problem)
        {
            if (problem.Status != ProblemStatus.PersonalHx)
            {
                problem.IsPersonalHistory = false;
            }
            if (problem.IsPersonalHistory)
            {
                problem.Status = ProblemStatus.Inactive;
            }
            IList<string> rows = ProblemRecord.ToRecords(problem);
            var arr = new string[rows.Count];
            rows.CopyTo(arr, 0);
            
            // Encounter is a new NewEncounter object read at call time, and IEN sends an empty
            // piece for a zero problem or encounter IEN.
            string rpcResponse = RPCClient.CallString("BGOPROB1 EDIT", Patient.Handle, IEN(problem.IEN), IEN(Encounter.IEN), arr);
            return GetOperationResult(rpcResponse);
        }

        /// <summary>
        /// Sends one "^" row of IEN, "P" for a personal-history problem or empty, delete type,
        /// other reason and problem id, wrapped in a one-element string array.
        /// </summary>
        public static OperationResult DeleteProblem(ProblemRecord record, string deleteType, string otherReason)
        {
            string rpcResponse = RPCClient.CallString("BGOPROB DEL", new[] { Params(record.IEN.ToString(), record.IsPersonalHistory ? "P" : "", deleteType, otherReason, record.ProblemID) });
            return GetOperationResult(rpcResponse);
        }

        /// <summary>
        /// Returns an empty CommentRecord and shows an error when the reply starts with "-"
        /// (character code 45). Otherwise the reply is prefixed with "N^" so that it parses as a
        /// comment row. An empty reply is shown as an error too.
        /// </summary>
        public static CommentRecord AddCommentRecord(CommentRecord record)
        {
            IList<string> rows = CommentRecord.ToRecords(record);
            var arr = new string[rows.Count];
            rows.CopyTo(arr, 0);
            string resp = RPCClient.CallString("BGOPRBN SET", arr);
            var cr = new CommentRecord();
            if (!string.IsNullOrEmpty(resp) && resp[0] != 45)
            {
                resp = "N^" + resp;
                cr = CommentRecord.FromRecord(resp);
            }
            else
            {
                MSC.VC.Common.Utility.ShowError(resp, "Error adding Comment");
            }
            return cr;
        }

        /// <summary>
        /// Identifies the comment by problem, facility and comment IEN in one "^" row.
        /// </summary>
        public static OperationResult DeleteCommentRecord(CommentRecord record)
        {
            string rpcResponse = RPCClient.CallString("BGOPRBN DEL", new[] { Params(record.ProblemIEN.ToString(), record.FacilityIEN.ToString(), record.CommentIEN.ToString()) });
            return GetOperationResult(rpcResponse);
        }

        /// <summary>
        /// Sends the IEN through ToString, so an unsaved record sends "0" rather than the empty
        /// piece that ReplaceVisitInstruction sends through IEN; the text rows follow as the second
        /// argument.
        /// </summary>
        public static OperationResult AddVisitInstruction(VisitInstruction record)
        {
            object[] rpcArgs = new object[] { Params(record.IEN.ToString(), record.VisitIEN.ToString(),
                record.ProblemIEN.ToString(), record.PatientIEN.ToString(), "", ""), record.Texts.GetRows() };
            string rpcResponse = RPCClient.CallString("BGOVVI SET", rpcArgs);
            return GetOperationResult(rpcResponse);
        }
        /// <summary>
        /// Same layout as AddVisitInstruction, sent to the OB note call.
        /// </summary>
        public static OperationResult AddOBNote(VisitInstruction record)
        {
            object[] rpcArgs = new object[] { Params(record.IEN.ToString(), record.VisitIEN.ToString(),
                record.ProblemIEN.ToString(), record.PatientIEN.ToString(), "", ""), record.Texts.GetRows() };
            string rpcResponse = RPCClient.CallString("BGOVOB SET", rpcArgs);
            return GetOperationResult(rpcResponse);
        }

        /// <summary>
        /// An instruction with empty text is refused here with code -1 and no server call. The
        /// first row carries type, IEN, event date and the current user's handle; the second
        /// carries an empty piece, "A", the current user's handle and the event date again,
        /// followed by the text rows.
        /// </summary>
        public static OperationResult AddCarePlan(PlanningInstruction record)
        {
            if (record.Texts.Value.Length == 0)
            {
                return new OperationResult(-1, "Cannot add blank Instruction");
            }
            string rpcResponse = RPCClient.CallString("BGOCPLAN SET", record.PatientIEN, record.ProblemIEN,
                Params(record.TypeCh, IEN(record.IEN), record.Event.DateToFMDateStr(), Provider.Handle.ToString()),
                Params("", "A", Provider.Handle.ToString(), record.Event.DateToFMDateStr()),
                record.Texts.GetRows());
            return GetOperationResult(rpcResponse);
        }

        /// <summary>
        /// Same arguments as AddCarePlan, except that the first row names the record's own
        /// ProviderIEN rather than the current user, and there is no blank-text check.
        /// </summary>
        public static OperationResult ReactivatePlan(PlanningInstruction record)
        {
            string rpcResponse = RPCClient.CallString("BGOCPLAN SET", record.PatientIEN, record.ProblemIEN,
                Params(record.TypeCh, IEN(record.IEN), record.Event.DateToFMDateStr(), record.ProviderIEN.ToString()),
                Params("", "A", Provider.Handle.ToString(), record.Event.DateToFMDateStr()),
                record.Texts.GetRows());
            return GetOperationResult(rpcResponse);
        }

        /// <summary>
        /// Builds the same arguments as ReactivatePlan, so any difference between the two calls
        /// comes from the record passed in.
        /// </summary>
        public static OperationResult LogicalDeleteRestorePlan(PlanningInstruction record)
        {
            string rpcResponse = RPCClient.CallString("BGOCPLAN SET", record.PatientIEN, record.ProblemIEN,
                Params(record.TypeCh, IEN(record.IEN), record.Event.DateToFMDateStr(), record.ProviderIEN.ToString()),
                Params("", "A", Provider.Handle.ToString(), record.Event.DateToFMDateStr()),
                record.Texts.GetRows());
            return GetOperationResult(rpcResponse);
        }

        /// <summary>
        /// A null record and blank text are both refused with code -1 before any call. Otherwise
        /// the row starts with IEN(record.IEN), which sends a saved IEN and turns a zero one into
        /// an empty piece.
        /// </summary>
        public static OperationResult ReplaceVisitInstruction(VisitInstruction record)  //Also updates (edits) an instruction if the original value is passed in
        {
            if (record == null)
            {
                return new OperationResult(-1, "Null record");
            }
            if (record.Texts.Value.Length == 0)
            {
                return new OperationResult(-1, "Cannot replace with a blank Instruction");
            }
            string rpcResponse = RPCClient.CallString("BGOVVI SET", new object[] { Params(IEN(record.IEN),
                record.VisitIEN.ToString(), record.ProblemIEN.ToString(), record.PatientIEN.ToString(), "", ""),
                record.Texts.GetRows()});
            return GetOperationResult(rpcResponse);
        }
        
        /// <summary>
        /// Same checks and layout as ReplaceVisitInstruction, sent to the OB note call.
        /// </summary>
        public static OperationResult ReplaceOBNote(VisitInstruction record)  //Also updates (edits) an instruction if the original value is passed in
        {
            if (record == null)
            {
                return new OperationResult(-1, "Null record");
            }
            if (record.Texts.Value.Length == 0)
            {
                return new OperationResult(-1, "Cannot replace with a blank OB Note");
            }
            string rpcResponse = RPCClient.CallString("BGOVOB SET", new object[] { Params(IEN(record.IEN),
                record.VisitIEN.ToString(), record.ProblemIEN.ToString(), record.PatientIEN.ToString(), "", ""),
                record.Texts.GetRows()});
            return GetOperationResult(rpcResponse);
        }

        /// <summary>
        /// Same checks as ReplaceVisitInstruction. The old IEN is sent as a fifth piece of the
        /// second row, which is the only difference from ReactivatePlan's arguments.
        /// </summary>
        public static OperationResult ReplaceCarePlan(PlanningInstruction record, long oldIEN)  //Also updates (edits) an instruction if the original value is passed in
        {
            if (record == null)
            {
                return new OperationResult(-1, "Null record");
            }
            if (record.Texts.Value.Length == 0)
            {
                return new OperationResult(-1, "Cannot replace with a blank Instruction");
            }
            string rpcResponse = RPCClient.CallString("BGOCPLAN SET", record.PatientIEN, record.ProblemIEN,
                Params(record.TypeCh, IEN(record.IEN), record.Event.DateToFMDateStr(), record.ProviderIEN.ToString()),
                Params("", "A", Provider.Handle.ToString(), record.Event.DateToFMDateStr(), oldIEN.ToString()),
                record.Texts.GetRows());
            return GetOperationResult(rpcResponse);
        }

        /// <summary>
        /// Returns the IEN as text only when it is positive: 42 gives "42", while 0 and -5 give "",
        /// so unsaved records send an empty piece.
        /// </summary>
        private static string IEN(long ien)
        {
            return ien > 0 ? ien.ToString() : "";
        }

        /// <summary>
        /// VisitIns selects "BGOVVI SIGN", and every other InstructionType value selects "BGOCPLAN
        /// SIGN". The current user's handle is sent as the signer.
        /// </summary>
        public static OperationResult SignInstruction(InstructionType type, long iIEN)
        {
            string rpc = ((type == InstructionType.VisitIns) ? "BGOVVI" : "BGOCPLAN") + " SIGN";
            string rpcResponse = RPCClient.CallString(rpc, iIEN, Provider.Handle);
            return GetOperationResult(rpcResponse);
        }

        public static OperationResult SignOBNote(long iIEN)
        {
            string rpcResponse = RPCClient.CallString("BGOVOB SIGN", iIEN, Provider.Handle);
            return GetOperationResult(rpcResponse);
        }
        /// <summary>
        /// Same VisitIns-or-care-plan choice as SignInstruction, with " DEL" appended.
        /// </summary>
        public static OperationResult DeleteInstruction(InstructionType type, long instrIEN)
        {
            string rpc = ((type == InstructionType.VisitIns) ? "BGOVVI" : "BGOCPLAN") + " DEL";
            string rpcResponse = RPCClient.CallString(rpc, instrIEN);
            return GetOperationResult(rpcResponse);
        }
        public static OperationResult DeleteOBNote(long instrIEN)
        {
            string rpcResponse = RPCClient.CallString("BGOVOB DEL", instrIEN);
            return GetOperationResult(rpcResponse);
        }

        /// <summary>
        /// Sends "IEN^reason^other reason" as one argument; the record's IEN is sent as is, even
        /// when it is zero.
        /// </summary>
        public static OperationResult SetCarePlanEnteredInError(PlanningInstruction record, string reason, string otherReason)
        {
            string rpcResponse = RPCClient.CallString("BGOCPLAN EIE", Params(record.IEN.ToString(), reason, otherReason));
            return GetOperationResult(rpcResponse);
        }

        public static OperationResult SetVisitInstructionEnteredInError(VisitInstruction record, string reason, string otherReason)
        {
            string rpcResponse = RPCClient.CallString("BGOVVI EIE", Params(record.IEN.ToString(), reason, otherReason));
            return GetOperationResult(rpcResponse);
        }
        public static OperationResult SetOBNoteEnteredInError(VisitInstruction record, string reason, string otherReason)
        {
            string rpcResponse = RPCClient.CallString("BGOVOB EIE", Params(record.IEN.ToString(), reason, otherReason));
            return GetOperationResult(rpcResponse);
        }

        /// <summary>
        /// Only a reply of exactly "1" allows the delete; "0", any other text or null gives false.
        /// The call name follows the same VisitIns rule as SignInstruction.
        /// </summary>
        public static bool ProviderCanDelete(InstructionType type, long cpIen, long provIen)
        {
            string rpc = ((type == InstructionType.VisitIns) ? "BGOVVI" : "BGOCPLAN") + " OKDEL";
            string rpcResponse = RPCClient.CallString(rpc, cpIen, provIen);
            return rpcResponse == "1";
        }

        /// <summary>
        /// Sends the plan IEN, problem IEN, new status and comment as four separate arguments.
        /// </summary>
        public static OperationResult ChangeCarePlanStatus(PlanningInstruction record, string status, string comment)
        {
            string rpcResponse = RPCClient.CallString("BGOCPLAN UPSTAT", record.IEN, record.ProblemIEN, status, comment);
            return GetOperationResult(rpcResponse);
        }

        /// <summary>
        /// With no ICD, returns ".9999" when both SNOMED ids are present and "" otherwise. An ICD
        /// that already holds "|" is returned unchanged. Otherwise the additional ICD is appended,
        /// so "A01" and "B02" give "A01 | B02" when padded and "A01|B02" when not.
        /// </summary>
        public static string GetCombinedICD(ProblemRecord problem, bool padResults = true)
        {
            if (string.IsNullOrEmpty(problem.ICD))
            {
                return string.IsNullOrEmpty(problem.SNOMEDConceptID) || string.IsNullOrEmpty(problem.SNOMEDDescID) ? "" : ".9999";
            }
            if (problem.ICD.Contains("|"))
            {
                return problem.ICD;
            }
            if (string.IsNullOrEmpty(problem.AdditionalICD))
            {
                return problem.ICD;
            }
            return problem.ICD + (padResults ? " | " : "|") + problem.AdditionalICD;
        }

        /// <summary>
        /// Reads the visit's procedure rows. A first row starting with "-" is shown as an error
        /// using its first two pieces and null is returned; otherwise the result comes from pieces
        /// 4 and 11 of the last row. An empty reply also gives null.
        /// </summary>
        public static StringId EMGetCPTCode(int visitIEN, int patientIEN)
        {
            StringId result = null;
            List<string> cpts = RPCClient.CallList("BGOVCPT GET", Params(patientIEN.ToString(), string.Empty, visitIEN.ToString(), "MEDICAL")).ToList();
            if (cpts.Count > 0)
            {
                if (cpts[0].StartsWith("-"))
                {
                    MSC.VC.Common.Utility.ShowError("EMGetCPTCode error: " + cpts[0].Piece("^",1) + "  Message: " + cpts[0].Piece("^",2), "EMGetCPTCode error");
                    return result;
                }
                result = new StringId(cpts.Last().Piece("^", 4), cpts.Last().Piece("^", 11));
            }
            return result;
        }

        public static string EMGetCPTLongName(string cptCode)
        {
            var rpcResponse = RPCClient.CallString("BGOCPTPR GETLNAME", cptCode);
            return rpcResponse;
        }

        /// <summary>
        /// Replaces a code in two steps. The original entry is deleted first when its IEN is given,
        /// and the new code is set only if that delete succeeded (or its status was null) and a
        /// code was supplied. If the delete replies "-1^locked", nothing is set and that failure is
        /// returned; with no original and no new code, null is returned.
        /// </summary>
        public static OperationResult EMSaveCPTCode(int visitIEN, string cptCode, int patientIEN, string originalCPTIEN)
        {
            OperationResult result = null;
            var deleteOriginalCode = true;
            if (!string.IsNullOrEmpty(originalCPTIEN))
            {
                result = GetOperationResult(RPCClient.CallString("BGOVCPT DEL", originalCPTIEN));
                if (result.StatusOk != null) deleteOriginalCode = result.StatusOk.Value;
            }
            if (deleteOriginalCode && !string.IsNullOrEmpty(cptCode))
            {
                result = GetOperationResult(RPCClient.CallString("BGOVCPT SET", Params(visitIEN.ToString(), cptCode, patientIEN.ToString())));
            }
            // The local REFRESH event fires on every path, including a failed delete or no change
            // at all.
            Session.EventFireLocal("REFRESH", "");
            return result;
        }

        /// <summary>
        /// Asks about three fixed keys plus the optional function key, with the disable parameter
        /// after "^". For key "K" and parameter "D" the request is "PROVIDER|BGOZ CAC|BGOZ VIEW
        /// ONLY|K^D". The reply's piece 1 holds "|"-separated flags in that order, and piece 2
        /// holds "~"-separated disable values.
        /// </summary>
        public static SecurityKeys CheckSecurity(string sDisableParam = "", string sFunctionKey = "")
        {
            // result is declared without new, which compiles only because SecurityKeys is a struct
            // whose fields are all assigned below; a new field would need an assignment here too.
            SecurityKeys result;
            var parms = "PROVIDER|BGOZ CAC|BGOZ VIEW ONLY|" + sFunctionKey + "^" + sDisableParam;
            parms = RPCClient.CallString("BGOUTL CHKSEC", parms);
            var functionKeySecurity = parms.Piece("^", 1);
            var disablesForProvider = parms.Piece("^", 2);

            result.IsProvider = functionKeySecurity.Piece("|", 1) == "1";
            result.IsCAC = functionKeySecurity.Piece("|", 2) == "1";
            result.IsViewOnly = functionKeySecurity.Piece("|", 3) == "1";
            // An empty function key counts as enabled, and an empty disable parameter sets
            // DisabledForUser to true, because those tests are ORed with the emptiness checks.
            // DisabledForClass needs both a disable parameter and a non-empty second "~" piece.
            result.IsEnabled = (functionKeySecurity.Piece("|", 4) == "1") | string.IsNullOrEmpty(sFunctionKey);
            result.DisabledForUser = (disablesForProvider.Piece("~", 1) == "1") | string.IsNullOrEmpty(sDisableParam);
            result.DisabledForClass = !string.IsNullOrEmpty(disablesForProvider.Piece("~", 2)) && !string.IsNullOrEmpty(sDisableParam);
            return result;
        }

        /// <summary>
        /// Returns piece 2 of each row in upper case; GetInjuryAssociatedReasons does the same for
        /// the other field argument.
        /// </summary>
        public static ObservableCollection<string> GetInjuryPlaces()
        {
            ObservableCollection<string> result = new ObservableCollection<string>();
            IList<string> list = RPCClient.CallList("BGOUTL3 GETSET", new object[] { "9000010.07", ".11" });
            foreach (var r in list)
            {
                result.Add(r.Piece("^", 2).ToUpper());
            }
            return result;
        }
        public static ObservableCollection<string> GetInjuryAssociatedReasons()
        {
            ObservableCollection<string> result = new ObservableCollection<string>();
            IList<string> list = RPCClient.CallList("BGOUTL3 GETSET", new object[] { "9000010.07", ".07" });
            foreach (var r in list)
            {
                result.Add(r.Piece("^", 2).ToUpper());
            }
            return result;
        }

        /// <summary>
        /// A failed call shows an error and returns an empty list, since AddRange runs only after
        /// the call has returned.
        /// </summary>
        public static List<string> GetFindingHeaders()
        {
            var headers = new List<string>();
            try
            {
                var headerDefaults = RPCClient.CallList("CIAVMRPC GETPARLI", "BGO NORMAL/ABNORMAL");
                headers.AddRange(headerDefaults);
            }
            catch (Exception ex)
            {
                MSC.VC.Common.Utility.ShowError("Exception getting Findings Headers: " + ex.Message, "GetFindingHeaders Exception");
            }
            return headers;
        }

        /// <summary>
        /// The parameter name is built as "BGO IPL " + type + " TEMPLATE" and read for all entities
        /// with the current user's handle. On failure an error is shown and an empty list is
        /// returned.
        /// </summary>
        public static List<string> GetTemplates(string type)
        {
            var templates = new List<string>();
            try
            {
                var DFN = Provider.Handle;
                templates.AddRange(RPCClient.CallList("CIAVMRPC GETPARLI", "BGO IPL " + type + " TEMPLATE", "ALL", "N", DFN.ToString()));
            }
            catch (Exception ex)
            {
                MSC.VC.Common.Utility.ShowError("Exception processing template list. Exception is: " + ex.Message, "GetTemplates Exception");
            }
            return templates;
        }

        /// <summary>
        /// Only "1" means on; the setter below writes the value at the user level.
        /// </summary>
        public static bool GetIncludeEyeRelated()
        {
            string rpcResponse = RPCClient.CallString("CIAVMRPC GETPAR", "BGO IPL EYE DX", "ALL");
            return rpcResponse == "1";
        }

        public static void SetIncludeEyeRelated(string value)
        {
            RPCClient.CallString("CIAVMRPC SETPAR", "BGO IPL EYE DX", value, "USR");
        }

        /// <summary>
        /// The settings are read and stored as one string, read for all entities and written at the
        /// user level.
        /// </summary>
        public static string GetCoreTabSettings()
        {
            return RPCClient.CallString("CIAVMRPC GETPAR", "BGO IPL CORE TABS", "ALL");
        }

        public static void SetCoreTabSettings(string settings)
        {
            RPCClient.CallString("CIAVMRPC SETPAR", "BGO IPL CORE TABS", settings, "USR");
        }

        /// <summary>
        /// The getter sends id and then setting, while SetAppSettings sends value, id and setting;
        /// SetAppSettings makes a list call and discards the reply.
        /// </summary>
        public static string GetAppSettings(string setting, string id)
        {
            return RPCClient.CallString("CIAVMRPC GETPAR", "BEH PARAMETER", id, setting);
        }

        public static void SetAppSettings(string setting, string id, string value)
        {
            RPCClient.CallList("CIAVMRPC SETPAR", "BEH PARAMETER", value, id, setting);
        }

        /// <summary>
        /// Piece 1 gives the code and piece 2 the message, and success means piece 1 does not start
        /// with "-". "1234" gives code 1234 and success, and "-3^Not found" gives code -3, message
        /// "Not found" and failure. A null reply is treated as success with code 0.
        /// </summary>
        private static OperationResult GetOperationResult(string rpcResponse)
        {
            if (rpcResponse == null)
            {
                return new OperationResult(0, "", true);
            }
            if (rpcResponse.PieceCount("^") == 1)
            {
                return new OperationResult(rpcResponse.Piece("^", 1).ToIntDef(0), "",
                                           (!rpcResponse.Piece("^", 1).StartsWith("-")));
            }
            if (rpcResponse.PieceCount("^") > 1)
            {
                var op = new OperationResult(rpcResponse.Piece("^", 1).ToIntDef(0), rpcResponse.Piece("^", 2),
                                             (!rpcResponse.Piece("^", 1).StartsWith("-")));
                return op;
            }
            // Reached only when PieceCount reports fewer than one piece; that case is also treated
            // as success.
            return new OperationResult(0, "", true);
        }

        /// <summary>
        /// Sends the patient, visit string and provider, then copies piece 6 into visit.IEN and
        /// sets IsLocked when piece 8 is not "0". The same object is returned: an unparseable piece
        /// 6 leaves it unchanged, and an exception is logged instead of thrown.
        /// </summary>
        public static Visit GetVisitIEN(Visit visit, int patientIen)
        {
            try
            {
                var visitResponse = RPCClient.CallString("BEHOENCX FETCH", patientIen, visit.VisitStr, visit.Provider.SIEN, "1");
                int newVisitIEN;
                if (int.TryParse(visitResponse.Piece("^", 6).Trim(), out newVisitIEN))
                {
                    visit.IEN = newVisitIEN;
                    visit.IsLocked = visitResponse.Piece("^", 8) != "0";
                }
            }
            catch (Exception ex)
            {
                Logger.Get().Error("CreateVisit failed", ex);
            }
            return visit;
        }

        /// <summary>
        /// Only a reply of "1" returns true.
        /// </summary>
        public static bool GetShowAbNorm(string snomedDescID, string type)
        {
            var rpcResponse = RPCClient.CallString("BGOVPOV1 QUALLK", snomedDescID, type);
            return rpcResponse == "1";
        }

        /// <summary>
        /// Updates every existing purpose-of-visit entry for the problem in one call. The call
        /// carries a main row, the array of POV IENs, the episodicity qualifier, the injury data
        /// and the finding concept id. It refuses to run with no POVs, returning code -1 after
        /// showing an error.
        /// </summary>
        public static OperationResult SetAsPOVSpecial(ProblemViewModel pvm, IList<POVRecord> povs)
        {
            var pr = pvm.Problem;
            var pPOV = pvm.IsPrimaryPOV;
            var povProvider = pvm.POVProviderText;
            var findingSNOMEDConceptID = pr.FindingSNOMEDConceptID;
            var asthmaControl = pr.AsthmaControl;
            var injury = pr.Injury;
            // Provider text that is empty, or that still equals the original text, is replaced by
            // the problem's current provider text.
            if (string.IsNullOrEmpty(povProvider))
            {
                povProvider = pr.ProviderText;
            }
            else if (povProvider == pr.OriginalProviderText)
            {
                povProvider = pr.ProviderText;
            }

            if (!povs.Any())
            {
                MSC.VC.Common.Utility.ShowError("Should not be calling this routine since there are no POVs.", "Zero POVs call error");
                return new OperationResult(-1, "Not POVs invalid call to the SetAsPOVSpecial function", false);
            }
            // The row starts with an empty POV IEN and leaves the ICD piece empty, unlike
            // SetAsPOV, which sends each POV's own IEN and ICD.
            var pArray = Params("", Encounter.IEN.ToString(), pr.IEN.ToString(),
                Patient.Handle.ToString(), povProvider,
                pr.SNOMEDDescID, pr.SNOMEDConceptID, "", pPOV ? "Primary" : "", Provider.Handle.ToString(), asthmaControl);

            // Getting the IEN's returned from the call to the RPC call BGOVPOV GET
            var pArray2 = povs.Select(pov => pov.POVIEN.ToString()).ToArray();

            string qualifiers = "";
            // Only the first qualifier of type "E", the type the episodicity loader assigns, is
            // sent, as "Q^type^term^concept^entered by^date^delete".
            var qualifier = pr.Qualifiers.Find(qr => qr.Type == "E");
            if (qualifier != null)
            {
                qualifiers = Params("Q",
                    qualifier.Type,
                    qualifier.Term,
                    qualifier.SNOMEDConceptID,
                    qualifier.EnteredByIEN.ToString(),
                    qualifier.EnteredDate,
                    qualifier.Delete);
            }


            string injurydata = "";
            if (injury != null)
            {
                // A bare "~" place is cleared on the problem's own injury object, so the change
                // remains after the call.
                if (injury.Place == "~")
                {
                    injury.Place = "";
                }
                // Episodicity maps "@" to "@", "FIRST VISIT" to "First", and anything else, even
                // an empty value, to "Revisit".
                var episodicity = injury.Episodicity == "@" ? "@" : (injury.Episodicity == "FIRST VISIT" ? "First" : "Revisit");
                // When the checked fields are all "@", a fifth piece "@" is added. The onset date
                // is sent through DateToFMDateStr, or left empty when no onset is set.
                var clear = injury.AssociatedWith == "@" && injury.Code == "@" && injury.Place == "@" &&
                            injury.AssociatedWith == "@" && injury.Episodicity == "@";
                var onsetdt = injury.Onset == null ? "" : injury.Onset.Display.DateToFMDateStr(false);
                injurydata = Params(
                    injury.AssociatedWith,
                    injury.Code,
                    injury.Place,
                    episodicity,
                    clear ? "@" : "",
                    onsetdt);
            }

            var findingSNOMED = findingSNOMEDConceptID;

            string rpcResponse = RPCClient.CallString("BGOVPOV3 EDIT", pArray, pArray2, qualifiers, injurydata, findingSNOMED);
            return GetOperationResult(rpcResponse);
        }

        /// <summary>
        /// Sends one BGOVPOV SET call per row and stops at the first failed reply, returning the
        /// last result. At least one row is always built, so at least one call is made.
        /// </summary>
        public static OperationResult SetAsPOV(ProblemViewModel pvm, IList<POVRecord> povs)
        {
            var arr = new string[4];
            string rpcResponse;
            // The provider-text fallback writes back to pvm.POVProviderText, so the view model
            // keeps the replaced value after the call.
            if (string.IsNullOrEmpty(pvm.POVProviderText))
            {
                pvm.POVProviderText = pvm.Problem.ProviderText;
            }
            else if (pvm.POVProviderText == pvm.Problem.OriginalProviderText)
            {
                pvm.POVProviderText = pvm.Problem.ProviderText;
            }
            var param = new List<string>();
            // With no existing POVs, one row uses the problem's POVIEN and its unpadded combined
            // ICD. Otherwise each POV gets its own row with its own IEN, ICD and asthma control.
            if (!povs.Any())
            {
                param.Add(Params(pvm.Problem.POVIEN.ToString(), Encounter.IEN.ToString(), pvm.Problem.IEN.ToString(),
                    Patient.Handle.ToString(), pvm.POVProviderText,
                    pvm.Problem.SNOMEDDescID, pvm.Problem.SNOMEDConceptID,
                    GetCombinedICD(pvm.Problem, false), pvm.IsPrimaryPOV ? "Primary" : "",
                    Provider.Handle.ToString(), pvm.Problem.AsthmaControl));
            }
            else
            {
                foreach (POVRecord pov in povs)
                {
                    param.Add(Params(pov.POVIEN.ToString(), Encounter.IEN.ToString(), pvm.Problem.IEN.ToString(),
                        Patient.Handle.ToString(), pvm.POVProviderText,
                        pvm.Problem.SNOMEDDescID, pvm.Problem.SNOMEDConceptID,
                        pov.ICD, pvm.IsPrimaryPOV ? "Primary" : "", Provider.Handle.ToString(),pov.AsthmaControl));
                }
            }
            QualifierRecord qual = pvm.Problem.Qualifiers.Find(qr => qr.Type == "E");
            // arr keeps the same qualifier, injury and finding slots for every row, and only
            // arr[0] changes in the loop; arr[2] stays null when there is no injury.
            arr[1] = qual == null
                ? ""
                : Params("Q", qual.Type, qual.Term, qual.SNOMEDConceptID, qual.EnteredByIEN.ToString(),
                    qual.EnteredDate, qual.Delete);

            InjuryRecord inj = pvm.Problem.Injury;
            if (inj != null)
            {
                if (inj.Place == "~")
                {
                    inj.Place = "";
                }
                // Same episodicity and clear rules as SetAsPOVSpecial.
                string episodicity = inj.Episodicity == "@"
                    ? "@"
                    : (inj.Episodicity == "FIRST VISIT" ? "First" : "Revisit");
                bool clear = inj.AssociatedWith == "@" && inj.Code == "@" && inj.Place == "@" &&
                             inj.AssociatedWith == "@" && inj.Episodicity == "@";
                string onsetdt = inj.Onset == null ? "" : inj.Onset.Display.DateToFMDateStr(false);
                arr[2] = Params(inj.AssociatedWith, inj.Code, inj.Place, episodicity,
                                clear ? "@" : "", onsetdt);
            }
            arr[3] = pvm.Problem.FindingSNOMEDConceptID;
            OperationResult final = new OperationResult(0, "", true);
            foreach (var line in param)
            {
                arr[0] = line;
                rpcResponse = RPCClient.CallString("BGOVPOV SET", arr);
                final = GetOperationResult(rpcResponse);
                if (final.StatusOk != null && !final.StatusOk.Value)
                {
                    break;
                }
            }
            return final;
        }


        /// <summary>
        /// These overloads turn their id into a string and share the cache of the params version;
        /// the no-argument form keys on the call name alone.
        /// </summary>
        public static string GetCachedValue(string rpcName)
        {
            return GetCachedValue(rpcName, new string[]{});
        }
        public static string GetCachedValue(string rpcName, int id)
        {
            return GetCachedValue(rpcName, new[] { id.ToString() });
        }
        public static string GetCachedValue(string rpcName, string id)
        {
            return GetCachedValue(rpcName, new[] { id });
        }
        /// <summary>
        /// Builds the key as the call name followed by "^" and each argument, so ("CIAVMRPC
        /// GETPAR", "BGO X", "ALL", "1") gives "CIAVMRPC GETPAR^BGO X^ALL^1". A missing key
        /// triggers one call whose reply is stored even if it is null or error text, and later
        /// calls return that stored reply.
        /// </summary>
        public static string GetCachedValue(string rpcName, params object[] args)
        {
            string key = rpcName;
            foreach (object arg in args)
            {
                key += "^" + arg;
            }
            if (!CachedValues.ContainsKey(key))
            {
                CachedValues.Add(key, RPCClient.CallString(rpcName, args));
            }
            return CachedValues[key];
        }

        /// <summary>
        /// With returnCached true, the default, the first stored reply is reused; false always
        /// calls the server and does not update the cache.
        /// </summary>
        public static string GetParam(string paramName, bool returnCached = true)
        {
            return returnCached ? GetCachedValue("CIAVMRPC GETPAR", paramName) : RPCClient.CallString("CIAVMRPC GETPAR", paramName);
        }

        /// <summary>
        /// The instance is turned into text before the cache lookup, so GetParam("X", "ALL") and
        /// GetParam("X", "ALL", "1") build the same key and share one cached reply.
        /// </summary>
        public static string GetParam(string paramName, string entity, int instance = 1, bool returnCached = true)
        {
            return returnCached ? GetCachedValue("CIAVMRPC GETPAR", paramName, entity, instance.ToString()) : RPCClient.CallString("CIAVMRPC GETPAR", paramName, entity, instance.ToString());
        }

        public static string GetParam(string paramName, string entity, string setting, bool returnCached = true)
        {
            return returnCached ? GetCachedValue("CIAVMRPC GETPAR", paramName, entity, setting) : RPCClient.CallString("CIAVMRPC GETPAR", paramName, entity, setting);
        }

        /// <summary>
        /// This list read is not cached.
        /// </summary>
        public static IList<string> GetParamList(string paramName)
        {
            return RPCClient.CallList("CIAVMRPC GETPARLI", paramName);
        }
        
        /// <summary>
        /// Returns null when the call returns null. Otherwise each row becomes a LatDupRecord built
        /// with true as its second argument, where CheckForDuplication passes false.
        /// </summary>
        public static List<LatDupRecord> GetLateralityEquivalents(ProblemRecord problem)
        {
            var result = RPCClient.CallList("BGOVPOV1 LATCHK", Params(Patient.Handle.ToString(), problem.SNOMEDConceptID, problem.IEN.ToString()));
            if (result == null)
            {
                return null;
            }
            var latDupList = new List<LatDupRecord>();
            foreach (var ldr in result)
            {
                LatDupRecord latDupRecord = new LatDupRecord(ldr, true);
                latDupList.Add(latDupRecord);
            }
            return latDupList;
        }

        /// <summary>
        /// Sends patient, concept, laterality and the exact-match IEN, which is empty when zero or
        /// less. Rows are read in order: an "Add" row stores its description and, if lateralized,
        /// turns on isRecord1Lat, after which each later "Select/Edit" row becomes
        /// "Select/Replace".
        /// </summary>
        public static List<LatDupRecord> CheckForDuplication(ProblemRecord problem, long exactMatchIEN = 0)
        {
            var eMatch = exactMatchIEN > 0 ? exactMatchIEN.ToString() : "";
            IList<string> rpcResult = RPCClient.CallList("BGOPROB2 DUPCHK", Params(Patient.Handle.ToString(), problem.SNOMEDConceptID, problem.Laterality, eMatch));
            if (rpcResult == null)
            {
                return null;
            }

            var latDupList = new List<LatDupRecord>();
            var record1LatName = "";
            var isRecord1Lat = false;

            foreach (var ldrr in rpcResult)
            {
                LatDupRecord latDupRecord = new LatDupRecord(ldrr, false);
                // For a lateralized "Add" row "Left knee pain" followed by a "Select/Edit" row
                // "Knee pain", the second becomes "Select/Replace" with "Knee pain with Left knee
                // pain". Select/Edit rows before any lateralized Add row stay as they are, and
                // once isRecord1Lat is set it stays on for the rest of the reply.
                switch (latDupRecord.Action) // Replace if record1 is Laterized
                {
                    case "Add":
                        record1LatName = latDupRecord.Desc;
                        if (latDupRecord.Lateralized)
                        {
                            isRecord1Lat = true;
                        }

                        break;

                    case "Select/Edit":
                        if (isRecord1Lat) //record1 had laterality, and we have discovered record2 is being selected...then "sandwich" in
                        {
                            latDupRecord.Action = "Select/Replace";
                            if (record1LatName != "")
                            {
                                latDupRecord.Desc = latDupRecord.Desc + " with " + record1LatName;
                            }
                        }
                        break;
                }
                latDupList.Add(latDupRecord);
            }
            return latDupList;
        }

        /// <summary>
        /// Converts the reply with ToIntDef(0) and returns that number.
        /// </summary>
        public static int ResetItemStatuses(long ien)
        {
            string rpc = "BGOSNOP2 UPSTAT";
            string result = RPCClient.CallString(rpc, ien);
            return result.ToIntDef(0);
        }
    }
}
