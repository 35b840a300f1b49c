/*
 * Wraps an RPC client to read lookup lists and problem data from the server and to write problem,
 * visit-diagnosis, treatment, education, comment, visit-instruction and care-plan changes back as
 * caret-delimited strings. Lookup lists are parsed into static dictionaries keyed by display text,
 * which the single-item accessors then read, so a list must be loaded before its accessor is used.
 * The constructor stores the client and the instance in static fields shared by every method, so
 * one instance must exist before any static loader runs. Most writes pass the raw reply through
 * GetOperationResult, and SaveProbReconciledData drives add, update and delete for each signed
 * reconciled entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using sydeLor.Model;
using sydeLor.Model.Problems;
using sydeLor.Util;
using sydeLor.VueCentric;
using sydeLor.ViewModel.Problems;
using sydeLor.Views.Problems;
using CSS_Patient;
using MSC.VC.Common;
using sydeLor.ViewModel;
using System.Windows;
using System.Threading;

namespace sydeLor.Service.ProblemSupport
{
    public class ProblemRecordsRepository
    {
        /// <summary>
        /// Static so the static Load methods can use it. It is assigned only in the constructor, so
        /// a call made before any instance exists meets a null client. Each new instance replaces
        /// the client used by all earlier ones.
        /// </summary>
        private static  IRpcClient _rpcClient;
        /// <summary>
        /// Lookup caches, each replaced as a whole by its loader rather than updated in place.
        /// Until that loader has run the field is null, and the matching single-item accessor
        /// throws.
        /// </summary>
        private static Dictionary<string, AsthmaClassRecord> _classifications;
        private static Dictionary<string, ReadinessRecord> _readinessRecords;
        private static Dictionary<string, TreatmentRecord> _treatmentRecords;
        /// <summary>
        /// The four qualifier caches are keyed by Term, not by a code, so the code argument of
        /// GetEpisodicity and its siblings must be the display term.
        /// </summary>
        private static Dictionary<string, QualifierRecord> _episodicityRecords;
        private static Dictionary<string, QualifierRecord> _severityRecords;
        private static Dictionary<string, QualifierRecord> _clinicalCourseRecords;
        private static Dictionary<string, QualifierRecord> _findingSiteRecords;
        /// <summary>
        /// The matching loader sets a flag to true when a term repeats. The loaders never set them
        /// back to false, so once raised a flag stays raised across later loads.
        /// </summary>
        public static bool HasDuplicateEpisodicities = false;
        public static bool HasDuplicateSeverities = false;
        public static bool HasDuplicateClinicalCourses = false;
        public static bool HasDuplicateFindingSites = false;
        public static bool HasDuplicateTreatments = false;

        /// <summary>
        /// Holds the most recently constructed instance; Get returns null until the constructor has
        /// run once.
        /// </summary>
        static private ProblemRecordsRepository _instance;
        static public ProblemRecordsRepository Get()
        {
            return _instance;
        }

        /// <summary>
        /// Read from VCInit on every access rather than cached, so each method uses whichever
        /// patient is current at call time.
        /// </summary>
        static ICSS_Patient Patient
        {
            get
            {
                return VCInit.VCPatient();
            }
        }

        /// <summary>
        /// Besides storing the client, the constructor initialises the logger with the current
        /// session. Constructing a second instance redirects Get and every static loader to the new
        /// client.
        /// </summary>
        public ProblemRecordsRepository(IRpcClient rpcClient)
        {
            _instance = this;
            _rpcClient = rpcClient;
            VueCentric.Logger.Init(VCInit.VCSession());

        }

        private BEHESigService.ESigService eSIG;
        public BEHESigService.ESigService ESig
        {
            get { return eSIG; }
            set { eSIG = value; }
        }

        /// <summary>
        /// Saves all reconciled problems depending on Sign checkbox
        /// </summary>

        public void SaveProbReconciledData(CIRPaneViewModel cirPaneVM)
        {
            OperationResult result;
            // Entries are handled in list order, and a failure never stops the loop. Each failed
            // server call adds an AcceptErrorModel to cirPaneVM.AcceptErrors, and the next entry
            // is handled.
            foreach (ReconciledProblemRecord rec in cirPaneVM.ReconciledProblems)
            {
                // Only entries whose Sign box is set are written; unsigned ones cause no server
                // call.
                if (!rec.IsSigned)
                    continue;

                switch (rec.ActionCode)
                {
                    case ActionCodes.Code.AcRPMSAdded:
                    case ActionCodes.Code.AcCCDAAdded:
                        // On success AddProblem writes the new server IEN into rec.Problem.IEN.
                        // The comment below must follow this call because its ProblemIEN comes
                        // from that write-back.
                        result = this.AddProblem(rec.Problem);
                        if (result.StatusOk == true)
                        {
                            if (!string.IsNullOrEmpty(rec.FirstComment))
                            { // Save Comment 
                                // The returned CommentRecord is discarded. AddCommentRecord shows
                                // its own failure through Utility.ShowError, so a failed comment
                                // adds nothing to AcceptErrors.
                                this.AddCommentRecord(new CommentRecord()
                                {
                                    ProblemIEN = rec.Problem.IEN,
                                    FacilityIEN = VCInit.VCSite().Handle.ToString(),
                                    Narrative = rec.FirstComment
                                });

                            }
                        }
                        else if (result.StatusOk == false)
                            cirPaneVM.AcceptErrors.Add(new AcceptErrorModel("Problems", rec.ProblemText, rec.ActionCode.ToString(), "Unable to add the problem: " + result.Message));
                        break;

                    case ActionCodes.Code.AcRPMSChanged:
                        // Only a failed status is recorded; a successful update needs no further
                        // step.
                        result = this.UpdateProblem(rec.Problem);
                        if (result.StatusOk == false)
                            cirPaneVM.AcceptErrors.Add(new AcceptErrorModel("Problems", rec.ProblemText, rec.ActionCode.ToString(), "Unable to update the problem: " + result.Message));
                        break;

                    case ActionCodes.Code.AcRPMSEnteredInError:
                        result = this.DeleteProblem(rec.Problem, rec.DeleteType, rec.OtherReason);
                        // Besides a failed status, any reply message longer than five characters
                        // is listed as an error even when StatusOk is true. For example, the reply
                        // 12^Not allowed gives the 11-character message Not allowed and is listed.
                        if (result.StatusOk == false //check if failed
                            || result.Message.Length > 5) //ASU bug failure
                            cirPaneVM.AcceptErrors.Add(new AcceptErrorModel("Problems", rec.ProblemText, rec.ActionCode.ToString(), "Unable to delete the problem: " + result.Message));
                        break;

                    // These three action codes mark entries that need no server change, so nothing
                    // is sent for them.
                    case ActionCodes.Code.AcRPMSReviewedNoAction:
                        break;

                    case ActionCodes.Code.AcCCDADoNotAddRedundant:
                        break;

                    case ActionCodes.Code.AcCCDADoNotAddNotClinicallySignificant:
                        break;

                }
            }
        }

        #region Episodicities

        /// <summary>
        /// Calls the server on every invocation and returns a new list copied from the reloaded
        /// cache, so callers may reorder or trim it without touching the cache.
        /// </summary>
        public List<QualifierRecord> GetEpisodicities()
        {
            LoadEpisodicities();
            List<QualifierRecord> episodicities = _episodicityRecords.Values.ToList();
            return episodicities;
        }
        /// <summary>
        /// Static twin of GetEpisodicities for callers without an instance; it still needs the
        /// constructor to have set the client.
        /// </summary>
        public static List<QualifierRecord> GetStaticEpisodicities()
        {
            LoadEpisodicities();
            List<QualifierRecord> episodicities = _episodicityRecords.Values.ToList();
            return episodicities;
        }

        /// <summary>
        /// Shows a modal message dialog built from a view model; owner may be null, as the error
        /// path of GetProblemDetail passes it.
        /// </summary>
        public static void ShowMessage(Window owner, String text, String title)
        {
            MessageViewModel viewModel = new MessageViewModel();
            viewModel.Message = text;
            viewModel.Title = title;
            MessageView view = new MessageView();
            view.Context = viewModel;
            view.ShowDialog(owner);
        }

        /// <summary>
        /// Matches code against the cached Term keys. An empty string or an unknown term yields a
        /// new empty QualifierRecord, while a null code passes the empty-string test and makes
        /// ContainsKey throw ArgumentNullException.
        /// </summary>
        public QualifierRecord GetEpisodicity(string code)
        {
            // Note: This returns a reference to the object stored in the cache; modifications done by the caller are reflected in the cache immediately.
            return (code != "" && _episodicityRecords.ContainsKey(code)) ? _episodicityRecords[code] : new QualifierRecord();
        }

        /// <summary>
        /// Builds a new dictionary from the server list and swaps it in only at the end, so if the
        /// call or parsing throws, the previous cache stays in place.
        /// </summary>
        public static void LoadEpisodicities()
        {
            Dictionary<string, QualifierRecord> builder = new Dictionary<string, QualifierRecord>();
            IList<string> lookupData = _rpcClient.CallList("BGOSNLK SUBSET", "EHR IPL POV EPISODICITIES");
            foreach (string searchResult in lookupData)
            {
                // Each row must hold at least three caret pieces: term, description ID and concept
                // ID. A shorter row throws IndexOutOfRangeException outside the try block and
                // aborts the whole load, and extra pieces are ignored.
                var pieces = searchResult.Split('^');
                var newData = new QualifierRecord
                {
                    Term = pieces[0],
                    SNOMEDDescID = pieces[1],
                    SNOMEDConceptID = pieces[2],
                    Type = "E",
                    Delete = "0"
                };
                // The first row with a given Term is kept and later ones are dropped; the catch
                // only records that a duplicate occurred.
                try
                {
                    builder.Add(newData.Term, newData);
                }
                catch (Exception)
                {
                    HasDuplicateEpisodicities = true;
                }
            }
            _episodicityRecords = builder;
        }

        #endregion

        #region Severities

        /// <summary>
        /// Reloads severities from the server on each call, as GetEpisodicities does for its list.
        /// </summary>
        public List<QualifierRecord> GetSeverities()
        {
            LoadSeverities();
            List<QualifierRecord> severities = _severityRecords.Values.ToList();
            return severities;
        }

        /// <summary>
        /// Same lookup rule as GetEpisodicity: keyed by Term, empty or unknown gives a blank
        /// record, null throws.
        /// </summary>
        public QualifierRecord GetSeverity(string code)
        {
            // Note: This returns a reference to the object stored in the cache; modifications done by the caller are reflected in the cache immediately.
            return (code != "" && _severityRecords.ContainsKey(code)) ? _severityRecords[code] : new QualifierRecord();
        }

        /// <summary>
        /// Same parse-and-swap as LoadEpisodicities, but for the severity list with Type S. The
        /// Type value is what tells qualifier kinds apart, as SetAsPOV finds the episodicity by
        /// Type E.
        /// </summary>
        public static void LoadSeverities()
        {
            Dictionary<string, QualifierRecord> builder = new Dictionary<string, QualifierRecord>();
            IList<string> lookupData = _rpcClient.CallList("BGOSNLK SUBSET", "EHR IPL SEVERITY");
            foreach (string searchResult in lookupData)
            {
                var pieces = searchResult.Split('^');
                var newData = new QualifierRecord
                {
                    Term = pieces[0],
                    SNOMEDDescID = pieces[1],
                    SNOMEDConceptID = pieces[2],
                    Type = "S",
                    Delete = "0"
                };
                try
                {
                    builder.Add(newData.Term, newData);
                }
                catch (Exception)
                {
                    HasDuplicateSeverities = true;
                }
            }
            _severityRecords = builder;
        }

        #endregion

        #region ClinicalCourses

        public List<QualifierRecord> GetClinicalCourses()
        {
            LoadClinicalCourses();
            List<QualifierRecord> clinicalCourses = _clinicalCourseRecords.Values.ToList();
            return clinicalCourses;
        }

        public QualifierRecord GetClinicalCourse(string code)
        {
            // Note: This returns a reference to the object stored in the cache; modifications done by the caller are reflected in the cache immediately.
            return (code != "" && _clinicalCourseRecords.ContainsKey(code)) ? _clinicalCourseRecords[code] : new QualifierRecord();
        }

        /// <summary>
        /// Same pattern again, tagging records with Type C and raising HasDuplicateClinicalCourses
        /// on repeats.
        /// </summary>
        public static void LoadClinicalCourses()
        {
            Dictionary<string, QualifierRecord> builder = new Dictionary<string, QualifierRecord>();
            IList<string> lookupData = _rpcClient.CallList("BGOSNLK SUBSET", "EHR IPL CLINICAL COURSE");
            foreach (string searchResult in lookupData)
            {
                var pieces = searchResult.Split('^');
                var newData = new QualifierRecord
                {
                    Term = pieces[0],
                    SNOMEDDescID = pieces[1],
                    SNOMEDConceptID = pieces[2],
                    Type = "C",
                    Delete = "0"
                };
                try
                {
                    builder.Add(newData.Term, newData);
                }
                catch (Exception)
                {
                    HasDuplicateClinicalCourses = true;
                }
            }
            _clinicalCourseRecords = builder;
        }

        #endregion

        #region FindingSites

        public List<QualifierRecord> GetFindingSites()
        {
            LoadFindingSites();
            List<QualifierRecord> findingSites = _findingSiteRecords.Values.ToList();
            return findingSites;
        }

        public QualifierRecord GetFindingSite(string code)
        {
            // Note: This returns a reference to the object stored in the cache; modifications done by the caller are reflected in the cache immediately.
            return (code != "" && _findingSiteRecords.ContainsKey(code)) ? _findingSiteRecords[code] : new QualifierRecord();
        }

        /// <summary>
        /// Same pattern again, tagging records with Type F and raising HasDuplicateFindingSites on
        /// repeats.
        /// </summary>
        public static void LoadFindingSites()
        {
            Dictionary<string, QualifierRecord> builder = new Dictionary<string, QualifierRecord>();
            IList<string> lookupData = _rpcClient.CallList("BGOSNLK SUBSET", "EHR IPL FINDING SITE");
            foreach (string searchResult in lookupData)
            {
                var pieces = searchResult.Split('^');
                var newData = new QualifierRecord
                {
                    Term = pieces[0],
                    SNOMEDDescID = pieces[1],
                    SNOMEDConceptID = pieces[2],
                    Type = "F",
                    Delete = "0"
                };
                try
                {
                    builder.Add(newData.Term, newData);
                }
                catch (Exception)
                {
                    HasDuplicateFindingSites = true;
                }
            }
            _findingSiteRecords = builder;
        }

        #endregion

        #region Treatments

        /// <summary>
        /// Reloads the treatment list on every call. The list is keyed by SNOMEDDesc, so
        /// GetTreatment expects that description as its code.
        /// </summary>
        public List<TreatmentRecord> GetTreatments()
        {
            LoadTreatments();
            List<TreatmentRecord> treatments = _treatmentRecords.Values.ToList();
            return treatments;
        }

        public TreatmentRecord GetTreatment(string code)
        {
            // Note: This returns a reference to the object stored in the cache; modifications done by the caller are reflected in the cache immediately.
            return (code != "" && _treatmentRecords.ContainsKey(code)) ? _treatmentRecords[code] : new TreatmentRecord();
        }

        /// <summary>
        /// Rows need six caret pieces, mapped in order to description, description ID, concept ID,
        /// ICD, status and group. Fewer pieces throw before the try and leave the old cache in
        /// place. New records start unselected, and a repeated description raises
        /// HasDuplicateTreatments.
        /// </summary>
        public static void LoadTreatments()
        {
            Dictionary<string, TreatmentRecord> builder = new Dictionary<string, TreatmentRecord>();
            IList<String> lookupData = _rpcClient.CallList("BGOSNLK GETLST", "TREATMENT/REGIMEN");
            foreach (string searchResult in lookupData)
            {
                var pieces = searchResult.Split('^');
                var newData = new TreatmentRecord
                {
                    SNOMEDDesc = pieces[0],
                    SNOMEDDescID = pieces[1],
                    SNOMEDConceptID = pieces[2],
                    ICD = pieces[3],
                    Status = pieces[4],
                    Group = pieces[5],
                    IsSelected = false
                };

                try
                {
                    builder.Add(newData.SNOMEDDesc, newData);
                }
                catch (Exception)
                {
                    HasDuplicateTreatments = true;
                }
            }
            _treatmentRecords = builder;
        }

        /// <summary>
        /// Sends only treatments with no IEN yet. Each becomes one row of IEN, concept ID, visit
        /// IEN, problem IEN, formatted entered date and provider IEN, with the IEN piece empty. If
        /// every record already has an IEN, the call still goes out with an empty array.
        /// </summary>
        public OperationResult AddSelectedTreatments(List<TreatmentRecord> trs)
        {
            List<string> recRows = new List<string>();
            foreach (TreatmentRecord tr in trs)
            {
                if (string.IsNullOrEmpty(tr.IEN))
                {
                    string[] tr_data = { tr.IEN, tr.SNOMEDConceptID, tr.VisitIEN, tr.ProblemIEN, DateFunctions.DateToFMDateStr(tr.EnteredDate), tr.ProviderIEN };
                    AddRecRow(recRows, tr_data);
                }
            }
            string[] data = new string[recRows.Count];
            recRows.CopyTo(data, 0);

            string rpcResponse = _rpcClient.CallString("BGOVTR SET", VCInit.VCPatient().Handle, data);
            return GetOperationResult(rpcResponse);
        }

        /// <summary>
        /// Sends the single treatment whatever its IEN, so a record that already has one goes out
        /// with it in the first piece, unlike AddSelectedTreatments.
        /// </summary>
        public OperationResult AddTreatment(TreatmentRecord tr)
        {
            List<string> recRows = new List<string>();

            string[] tr_data = { tr.IEN, tr.SNOMEDConceptID, tr.VisitIEN, tr.ProblemIEN, DateFunctions.DateToFMDateStr(tr.EnteredDate), tr.ProviderIEN };
            AddRecRow(recRows, tr_data);

            string[] data = new string[recRows.Count];
            recRows.CopyTo(data, 0);

            string rpcResponse = _rpcClient.CallString("BGOVTR SET", VCInit.VCPatient().Handle, data);
            return GetOperationResult(rpcResponse);
        }

        public OperationResult DeleteTreatment(TreatmentRecord tr)
        {
            string rpcResponse = _rpcClient.CallString("BGOVTR DEL", tr.IEN);
            return GetOperationResult(rpcResponse);
        }

        #endregion

        /// <summary>
        /// Returns the raw reply without GetOperationResult, so an error reply reaches the caller
        /// as an ordinary string.
        /// </summary>
        public string GetProblemID(string ien)
        {
            string rpcResponse = _rpcClient.CallString("BGOPROB NEXTID", ien);
            return rpcResponse;
        }

        /// <summary>
        /// Joins the pieces with carets. String.Join writes null elements as empty, so a missing
        /// value keeps its position; for example, ("Q", null, "T") gives Q^^T.
        /// </summary>
        private static void AddRecRow(IList<string> recRows, params string[] rowData)
        {
            string data = String.Join("^", rowData);
            recRows.Add(data);
        }

        #region Problem Of Visit

        /// <summary>
        /// Fetches the visit rows at once but selects the 24th caret piece lazily. GetNthCaretValue
        /// runs only when the result is enumerated, and it throws then if a row has fewer than 24
        /// pieces.
        /// </summary>
        public IEnumerable<string> GetVisitPOVProblemIENs(string visitIEN)
        {
            IList<string> lookupData = _rpcClient.CallList("BGOVPOV GET", visitIEN);
            IEnumerable<string> result = from i in lookupData select GetNthCaretValue(i, 24);
            return result;
        }

        /// <summary>
        /// Packs visit IEN, POV IEN and format into one caret string sent as a single parameter,
        /// and returns the reply unparsed.
        /// </summary>
        public string GetPOV(string visitIEN, string vPovIEN, string format)
        {
            string lookupData = _rpcClient.CallString("BGOVPOV GET", visitIEN + "^" + vPovIEN + "^" + format);
            return lookupData;
        }

        /// <summary>
        /// Builds the array sent to BGOVPOV SET: the visit row first, then an optional qualifier
        /// row for the episodicity, then an optional injury row last.
        /// </summary>
        public OperationResult SetAsPOV(ProblemRecord problem)
        {
            List<string> recRows = new List<string>();
            int num = 0;

            // Only the first qualifier with Type E is sent, and Qualifiers must not be null or
            // Find throws.
            QualifierRecord episodicity = problem.Qualifiers.Find(qr => qr.Type == "E");
            if (episodicity != null)
            {
                num += 1;
                AddRecRow(recRows, "Q", episodicity.Type, episodicity.Term, episodicity.SNOMEDConceptID, episodicity.EnteredBy, episodicity.EnteredDate, episodicity.Delete);
            }
            double icdValue;
            // An ICD that parses as a number strictly between 799.4 and 1000 counts as an injury.
            // For example, 850.0 qualifies, 799.4 does not, and a code containing a letter fails
            // to parse and never qualifies.
            bool isInjury = double.TryParse(problem.ICD, out icdValue) && icdValue > 799.4 && icdValue < 1000 ? true : false;
            // The length is one visit row, plus num qualifier rows, plus one injury row. With an
            // episodicity and an injury ICD the length is 3: index 0 is the visit row, 1 the
            // qualifier and 2 the injury.
            string[] data = new string[1 + num + (isInjury ? 1 : 0)];

            // The usage piece is fixed to Primary here; SetAsPOVShort lets the caller choose
            // Secondary.
            data[0] = problem.POVIEN + "^"
                        + problem.Visit.IEN + '^'
                        + problem.IEN + '^'
                        + Patient.Handle + '^'
                        + problem.ProviderText + '^'
                        + problem.SNOMEDDescID + '^'
                        + problem.SNOMEDConceptID + '^'
                        + problem.ICD + "^Primary^"
                        + VCInit.VCUser().Handle + '^'
                        + problem.AsthmaControl;

            foreach (string x in recRows)
                data[++num - 1] = x;       //First index after VCPOV Values is num = 1

            // The injury row always takes the last slot, so it never overlaps the qualifier rows.
            // problem.Injury must be set whenever the ICD falls in the injury range.
            if (isInjury)
                data[data.Length - 1] = problem.Injury.Cause + "^"
                            + problem.Injury.Code + '^'
                            + problem.Injury.Place + '^'
                            + problem.Injury.Episodicity + '^'
                            + problem.Injury.Date + '^'
                            + problem.Injury.Onset;

            string rpcResponse = _rpcClient.CallString("BGOVPOV SET", data);
            OperationResult result = GetOperationResult(rpcResponse);

            return result;
        }

        /// <summary>
        /// Sends only the visit row, with no qualifier or injury rows, and marks it Primary or
        /// Secondary from isPrimary.
        /// </summary>
        public OperationResult SetAsPOVShort(ProblemRecord problem, bool isPrimary)
        {

            string[] data = new string[1];

            data[0] = problem.POVIEN + "^"
                       + problem.Visit.IEN + '^'
                       + problem.IEN + '^'
                       + Patient.Handle + '^'
                       + problem.ProviderText + '^'
                       + problem.SNOMEDDescID + '^'
                       + problem.SNOMEDConceptID + '^'
                       + problem.ICD + '^'
                       + (isPrimary ? "Primary" : "Secondary") + '^'
                       + VCInit.VCUser().Handle + '^'
                       + problem.AsthmaControl;


            string rpcResponse = _rpcClient.CallString("BGOVPOV SET", data);
            OperationResult result = GetOperationResult(rpcResponse);

            return result;

        }

        #endregion


        #region Asthma Classification

        /// <summary>
        /// Skips the server when both codes are empty. A failed reply is shown in an error dialog
        /// and counts as false. Success needs the whole reply to be exactly 1, so 1^text or 0 both
        /// give false.
        /// </summary>
        internal bool IsAsthmaCode(string iCdCode, string sNomedDescId)
        {
            if (string.IsNullOrEmpty(iCdCode) && string.IsNullOrEmpty(sNomedDescId))
                return false;

            string rpcResponse = _rpcClient.CallString("BGOASLK CHKASM", iCdCode, sNomedDescId);
            OperationResult result = GetOperationResult(rpcResponse);
            if (result.StatusOk == false)
                Utility.ShowError(result.Message, "Error IsAsthmaCode");
            return result.StatusOk == true && rpcResponse == "1";
        }

        /// <summary>
        /// Reloads the classifications for the given ICD and description ID on each call, replacing
        /// whatever set an earlier call cached for other codes.
        /// </summary>
        public IList<AsthmaClassRecord> GetAsthmaClassifications(string iCdCode, string sNomedDescId)
        {
            LoadAsthmaClassifications(iCdCode, sNomedDescId);
            IList<AsthmaClassRecord> classifications = _classifications.Values.ToList();
            return classifications;
        }

        /// <summary>
        /// Reads the set cached by the last GetAsthmaClassifications call, keyed by classification
        /// text; empty or unknown gives a blank record, and null throws.
        /// </summary>
        public AsthmaClassRecord GetAsthmaClassification(string code)
        {
            // Note: This returns a reference to the object stored in the cache; modifications done by the caller are reflected in the cache immediately.
            return (code != "" && _classifications.ContainsKey(code)) ? _classifications[code] : new AsthmaClassRecord();
        }

        /// <summary>
        /// Only the second caret piece is kept, as the classification text, and VAsthmaIEN starts
        /// empty.
        /// </summary>
        private static void LoadAsthmaClassifications(string iCdCode, string sNomedDescId)
        {
            Dictionary<string, AsthmaClassRecord> builder = new Dictionary<string, AsthmaClassRecord>();
            // Sends one parameter of ICD, description ID and a fixed ASTHMA SEVERITY piece; for
            // example, an empty ICD and ID 123 give ^123^ASTHMA SEVERITY.
            IList<string> lookupData = _rpcClient.CallList("BGOPROB GET CLASS", string.Format("{0}^{1}^ASTHMA SEVERITY", iCdCode, sNomedDescId));
            foreach (string searchResult in lookupData)
            {
                string[] pieces = searchResult.Split('^');
                AsthmaClassRecord newData = new AsthmaClassRecord
                {
                    Classification = pieces[1],
                    VAsthmaIEN = ""
                };
                // There is no try here, so a repeated classification throws ArgumentException out
                // of the loop and the earlier cache is kept.
                builder.Add(newData.Classification, newData);
            }
            _classifications = builder;
        }
        #endregion

        #region Readiness and Comprehension

        public IList<ReadinessRecord> GetReadinessRecords()
        {
            LoadReadinessRecords();
            IList<ReadinessRecord> readinessRecords = _readinessRecords.Values.ToList();
            return readinessRecords;
        }

        /// <summary>
        /// Unlike the other accessors, this returns null rather than a blank record when code is
        /// null, empty or unknown. It reads the cache filled by LoadReadinessRecords.
        /// </summary>
        public  ReadinessRecord GetReadinessRecord(string code)
        {
            ReadinessRecord rr = null;
            if (!string.IsNullOrEmpty(code) && _readinessRecords.ContainsKey(code))
            {
                rr= _readinessRecords[code];
            }
            return rr;
        }

        /// <summary>
        /// Rows give the IEN in the first piece and the term in the second. The dictionary is keyed
        /// by term, and a repeated term throws out of the loop, leaving the previous cache.
        /// </summary>
        public static void LoadReadinessRecords()
        {
            Dictionary<string, ReadinessRecord> builder = new Dictionary<string, ReadinessRecord>();
            IList<String> lookupData = _rpcClient.CallList("BGOUTL DICLKUP", "99999.15^^^1^^^^1^");
            
            foreach (string searchResult in lookupData)
            {
                var pieces = searchResult.Split('^');
                ReadinessRecord newData = new ReadinessRecord
                {
                    IEN = pieces[0],
                    Term = pieces[1],
                };
                builder.Add(newData.Term, newData);
            }

            _readinessRecords = builder;
        }

        /// <summary>
        /// Same call and parsing as LoadReadinessRecords, but it returns a list in server order,
        /// keeps repeated terms and does not touch the cache.
        /// </summary>
        public static IList<ReadinessRecord> LoadReadinessRecords2()
        {
            List<ReadinessRecord> builder = new List<ReadinessRecord>();
            IList<String> lookupData = _rpcClient.CallList("BGOUTL DICLKUP", "99999.15^^^1^^^^1^");

            foreach (string searchResult in lookupData)
            {
                var pieces = searchResult.Split('^');
                ReadinessRecord newData = new ReadinessRecord
                {
                    IEN = pieces[0],
                    Term = pieces[1],
                };
                builder.Add(newData);
            }
            return builder;
        }


        /// <summary>
        /// Returns a newly built term-keyed dictionary without storing it in the cache; a repeated
        /// term throws as in LoadReadinessRecords.
        /// </summary>
        public static Dictionary<string, ReadinessRecord> LoadReadinessRecords3()
        {
            Dictionary<string, ReadinessRecord> builder = new Dictionary<string, ReadinessRecord>();
            IList<String> lookupData = _rpcClient.CallList("BGOUTL DICLKUP", "99999.15^^^1^^^^1^");

            foreach (string searchResult in lookupData)
            {
                var pieces = searchResult.Split('^');
                ReadinessRecord newData = new ReadinessRecord
                {
                    IEN = pieces[0],
                    Term = pieces[1],
                };
                builder.Add(newData.Term, newData);
            }
            return builder;
        }


        /// <summary>
        /// Builds a new collection on each call, so a caller that binds or edits it does not affect
        /// other callers; the static version below returns the same values.
        /// </summary>
        public ObservableCollection<string> GetComprehensionLevels()
        {
            ObservableCollection<string> comrehensionLevels = new ObservableCollection<string>()
            {
                "POOR","FAIR","GOOD","GROUP-NO ASSESSMENT","REFUSED"
            };
            return comrehensionLevels;
        }

        public static ObservableCollection<string> GetComprehensionLevels2()
        {
            ObservableCollection<string> comrehensionLevels = new ObservableCollection<string>()
            {
                "POOR","FAIR","GOOD","GROUP-NO ASSESSMENT","REFUSED"
            };
            return comrehensionLevels;
        }


        public ObservableCollection<string> GetAsthmaControls()
        {
            ObservableCollection<string> asthmaControl = new ObservableCollection<string>()
            {
                "WELL CONTROLLED","NOT WELL CONTROLLED","VERY POORLY CONTROLLED"
            };
            return asthmaControl;
        }

        #endregion

        #region Education

        /// <summary>
        /// Returns an empty collection when the server sends no rows. Each row gives IEN, topic and
        /// mnemonic. The topic is lowercased before title-casing because TextInfo.ToTitleCase
        /// leaves all-capital words unchanged, so WOUND CARE becomes Wound Care.
        /// </summary>
        public ObservableCollection<EducationRecord> GetEdSubtopics()
        {
            ObservableCollection<EducationRecord> edSubtopics = new ObservableCollection<EducationRecord>();
            IList<string> lookupData = _rpcClient.CallList("BGOVPED2 TOPIC", null);
            if (lookupData.Count > 0)
            {
                foreach (string searchResult in lookupData)
                {
                    var pieces = searchResult.Split('^');
                    var newData = new EducationRecord
                    {
                        IEN = pieces[0],
                        Topic = Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(pieces[1].ToLower()),
                        EdMneumonic = pieces[2],
                        IsSelected = false
                    };
                    edSubtopics.Add(newData);
                }
            }
            return edSubtopics;
        }


        public OperationResult AddEducation(EducationRecord record)
        {
            string rpcResponse = _rpcClient.CallString("BGOVPED SETSNTOP", record.Code, record.EDCVIEN);
            return GetOperationResult(rpcResponse);
        }


        /// <summary>
        /// Sends three parameters: the patient handle and visit IEN; then comprehension, duration,
        /// readiness term and topic count; then one row per record.
        /// </summary>
        public OperationResult AddVisitEducation(ProblemRecord pr, EducationRecord[] records, string visitIEN, string comprehenLevel, ReadinessRecord rr, string educationDuration)
        {  
            string numEds = records.Length.ToString();
            int num = records.Length;
            string rpcName = "BGOVPED2 PROBEDU";  //passes education info in two arrays
            string param1 = Patient.Handle + "^" + visitIEN;
            // Null comprehension, duration or readiness become empty pieces, so the count stays
            // the fourth piece. For example, GOOD, a null duration, no readiness and two records
            // give GOOD^^^2.
            string param2 = (comprehenLevel ?? "") + '^' + (educationDuration ?? "") + '^' + (rr == null ? "" : rr.Term) + '^' + numEds;
            string[] param3 = new string[num];
            for (int i = 0; i < num; i++)
            {
                // Every row carries the same problem IEN and SNOMED description ID, and only the
                // topic differs; records must not hold null entries.
                param3[i] = pr.IEN + '^' + pr.SNOMEDDescID + '^' + records[i].Topic;
            }
 
            string rpcResponse = _rpcClient.CallString(rpcName, param1, param2, param3);
            return GetOperationResult(rpcResponse);
        }


        public OperationResult SetEducationTopic(string code)
        {
            string rpcResponse = _rpcClient.CallString("BGOVPED SET", code);
            return GetOperationResult(rpcResponse);
        }

        #endregion

        #region Problem Records get methods

        /// <summary>
        /// Lazy iterator over caret-split records starting at index. It first yields items[index],
        /// then asks the caller's increment for the next index. It keeps yielding until that index
        /// passes the end or lands on an item whose MFunctions.Piece value is P, and that stopping
        /// item is not yielded.
        /// </summary>
        private IEnumerable<string[]> GetNextRecords(IList<string> items, int index, Func<int> increment)
        {
            string[] fields = items[index].Split('^');
            bool found = false;
            while (!found)
            {
                yield return fields;
                index = increment();
                if (index < items.Count)
                {
                    if (MFunctions.Piece(items[index], "^") == "P")
                        found = true;
                    else
                        fields = items[index].Split('^');
                }
                else
                    found = true;
            }
        }

        /// <summary>
        /// n is one-based, so n = 24 reads array element 23; a row with fewer than n pieces throws
        /// IndexOutOfRangeException.
        /// </summary>
        private string GetNthCaretValue(string s, int n)
        {
            string[] strArray = s.Split(new char[] { '^' });
            return strArray[n - 1];
        }

        /// <summary>
        /// Reads the patient's problems with fixed filter and count arguments, then drops rows that
        /// are empty or whitespace before ProblemRecord.FromRecords parses them.
        /// </summary>
        public List<ProblemRecord> GetProblemRecords(ICSS_Patient patient, string type, string cptyp, int num)
        {
            IList<string> records = _rpcClient.CallList("BGOPROB GET", patient.Handle, "C, A, E, O, S, I", "A", 999, 1);

            var nonEmptyRecords = from s in records where !string.IsNullOrEmpty(s.Trim()) select s;
            List<string> l = nonEmptyRecords.ToList<string>();


            return ProblemRecord.FromRecords(l);
        }

        public List<ProblemRecord> GetShortProblemRecords(StringId patient)
        {
            IList<string> records = _rpcClient.CallList("BGOPROB GET", patient.IEN);

            var nonEmptyRecords = from s in records where !string.IsNullOrEmpty(s.Trim()) select s;
            List<string> l = nonEmptyRecords.ToList<string>();


            return ProblemRecord.FromRecords(l);
        }

        /// <summary>
        /// Parses the single-problem reply the same way and returns the first record, or null when
        /// the reply yields none.
        /// </summary>
        public ProblemRecord GetProblemRecord(string problemIEN)
        {
            IList<string> records = _rpcClient.CallList("BGOPROB1 GETONE", problemIEN);
            var nonEmptyRecords = from s in records where !string.IsNullOrEmpty(s.Trim()) select s;
            List<string> l = nonEmptyRecords.ToList<string>();
            return ProblemRecord.FromRecords(l).FirstOrDefault<ProblemRecord>();
        }


        public IList<string> GetCarePlanData(string problemIen, int maxNum)
        {
           IList<string> cpList = _rpcClient.CallList("BGOVVI PROBDATA", problemIen, maxNum);
            return cpList;
        }

        public List<string> GetProblemDetails(string problemIen, StringId patient)
        {
            IList<String> records = _rpcClient.CallList("BGOPRDD DETAIL", problemIen, patient.IEN);
            List<String> l = records.ToList<String>();


            return l;
        }

        /// <summary>
        /// Fills gaps in problem from a listing of Label: value lines. The label is trimmed,
        /// upper-cased and stripped of a leading "* ", and the value is trimmed. A field is written
        /// only while the problem's own value is empty, so data already on the record wins. Lines
        /// without a colon are skipped, and any exception is shown in a dialog rather than thrown.
        /// </summary>
        public void GetProblemDetail(ProblemRecord problem)
        {
            try
            {
                // A null IEN stops before any server call; an empty string still goes through.
                if (problem.IEN == null)
                {
                    Utility.ShowError("Problem IEN is not defined for Problem: " + problem.ProviderText + " " + problem.SNOMEDDesc);
                    return;
                }

                IList<String> records = _rpcClient.CallList("BEHOPLCV DETAIL", Patient.Handle, problem.IEN);
                foreach (string item in records)
                {
                    // Only the text between the first and second colon becomes the value, so a
                    // value that itself contains a colon keeps just its first part.
                    string[] pcs = item.Split(':');
                    if (pcs.Length > 1)
                    {
                        pcs[0] = pcs[0].Trim().ToUpper();
                        if (pcs[0].Length > 2)
                        {
                            // The length test needs more than two characters, so a label that is
                            // exactly "* " is left as it is.
                            if (pcs[0].Substring(0, 2) == "* ")
                                pcs[0] = pcs[0].Substring(2);
                        }
                        pcs[1] = pcs[1].Trim();
                        switch (pcs[0])
                        {
                            case "PROBLEM": if (string.IsNullOrEmpty(problem.SNOMEDDesc)) problem.SNOMEDDesc = pcs[1]; break;
                            case "ID": if (string.IsNullOrEmpty(problem.ID)) problem.ID = pcs[1]; break;
                            case "MAPPED ICD": if (string.IsNullOrEmpty(problem.ICD)) problem.ICD = pcs[1]; break;
                            // problem.Status must already be non-null, or this case throws and
                            // ends in the catch below.
                            case "STATUS": if (string.IsNullOrEmpty(problem.Status.Name)) problem.Status.Name = pcs[1]; break;
                            case "DATE OF ONSET":
                                string datePcsO = pcs[1];
                                // Anything from @ onward is cut off, and UNKNOWN in any case is
                                // never parsed. The onset date is set only while OnsetDate is
                                // still null.
                                if (datePcsO.Contains('@'))
                                    datePcsO = datePcsO.Substring(0, datePcsO.IndexOf('@'));
                                if (problem.OnsetDate == null && datePcsO.ToUpper() != "UNKNOWN")
                                    problem.OnsetDate = IPDate.ToIPDate(datePcsO);
                                break;
                            case "DATE ENTERED":
                                string datePcsE = pcs[1];
                                if (datePcsE.Contains('@'))
                                    datePcsE = datePcsE.Substring(0, datePcsE.IndexOf('@'));
                                // DateTime.MinValue serves as the not-set marker for EnteredDate,
                                // and text that DateTime.TryParse rejects leaves it unchanged.
                                if (problem.EnteredDate == DateTime.MinValue && datePcsE.ToUpper() != "UNKNOWN")
                                {
                                    DateTime testDate;
                                    if (DateTime.TryParse(datePcsE, out testDate))
                                        problem.EnteredDate = testDate;
                                }
                                break;
                            case "RECORDED BY":
                                if (string.IsNullOrEmpty(problem.EnteredBy)) problem.EnteredBy = pcs[1];
                                break;
                            case "CONCEPT CT":
                                if (string.IsNullOrEmpty(problem.SNOMEDConceptID)) problem.SNOMEDConceptID = pcs[1];
                                break;
                            case "DESC CT":
                            // Both labels fill SNOMEDDescID, and whichever comes first in the
                            // reply wins, because later lines find the field already filled.
                            case "DESC COR":
                                if (string.IsNullOrEmpty(problem.SNOMEDDescID)) problem.SNOMEDDescID = pcs[1];
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowMessage(null, ex.Message + "\n\n" + ex.StackTrace, "Error in GetProblemDetail of SYDELOR ProblemRepository");

            }
        }


        #endregion 


        #region Problem

        /// <summary>
        /// Serialises the problem with ProblemRecord.ToRecords and posts it, sending Visit.IEN
        /// values 0 and -1 as an empty visit. An exception from the call, including one from a null
        /// Visit, becomes a failed result carrying the exception message. ToRecords runs before the
        /// try, so its exceptions still propagate.
        /// </summary>
        public OperationResult AddProblem(ProblemRecord record)
        {
            IList<string> recRows = ProblemRecord.ToRecords(record);
            string[] data = new string[recRows.Count];
            recRows.CopyTo(data, 0);
            string rpcResponse="";
            OperationResult result;
            try
            {
                rpcResponse = _rpcClient.CallString("BGOPROB SET", Patient.Handle, record.IEN, record.Visit.IEN == "0" || record.Visit.IEN == "-1"  ? "" : record.Visit.IEN, data);
                result = GetOperationResult(rpcResponse);
            }
            catch (Exception ex)
            {
                result = new OperationResult("", ex.Message, false);
            }
            if (result.StatusOk == true)
            {
                ProblemRecord record2;
                // The record's IEN takes result.Code, which is only the part before the first
                // caret, the same value the lookup below uses.
                record.IEN = result.Code;
                // When the caller gave no ICD, the saved problem is read back by its new IEN to
                // take the ICD stored on the server; if that read finds nothing, ICD stays empty.
                if (string.IsNullOrEmpty(record.ICD))
                {
                    record2 = GetProblemRecord(result.Code);
                    if (record2 != null)
                        record.ICD = record2.ICD;
                }
            }
             return result;
        }

        /// <summary>
        /// Same serialisation, visit rule and exception handling as AddProblem, but it does not
        /// change record.IEN or read anything back.
        /// </summary>
        public OperationResult UpdateProblem(ProblemRecord record)
        {
            IList<string> recRows = ProblemRecord.ToRecords(record);
            string[] data = new string[recRows.Count];
            recRows.CopyTo(data, 0);
            OperationResult result;
            try
            {
                string rpcResponse = _rpcClient.CallString("BGOPROB1 EDIT", Patient.Handle, record.IEN, record.Visit.IEN == "0" || record.Visit.IEN == "-1" ? "" : record.Visit.IEN, data);
                result = GetOperationResult(rpcResponse);
            }
            catch (Exception ex)
            {
                result = new OperationResult("", ex.Message, false);
            }
            return result;
        }

        public OperationResult DeleteProblem(ProblemRecord record, string deleteType, string otherReason)
        {
            // Builds IEN^P^type^reason^ProblemID for personal-history problems and
            // IEN^^type^reason^ProblemID otherwise. For example, IEN 45, type X, an empty reason
            // and ProblemID 7 give 45^^X^^7.
            string rpcResponse = _rpcClient.CallString("BGOPROB DEL", record.IEN + '^' + (record.IsPersonalHistory ? "P^" : "^") + deleteType + '^' + otherReason + '^' + record.ProblemID);
            return GetOperationResult(rpcResponse);
        }

        #endregion
        #region Comment

        /// <summary>
        /// On success, returns a record parsed from the reply prefixed with N^. On failure, returns
        /// a new empty CommentRecord, which callers can tell apart only by its fields.
        /// </summary>
        public CommentRecord AddCommentRecord(CommentRecord record)
        {
            IList<string> recRows = CommentRecord.ToRecords(record);
            string[] data = new string[recRows.Count];
            recRows.CopyTo(data, 0);
            string rpcResponse = _rpcClient.CallString("BGOPRBN SET", data);
            CommentRecord result = new CommentRecord();
            // Any reply not starting with a minus sign counts as success; an empty reply throws
            // here because it has no first character.
            if (rpcResponse[0] != '-')
            {
                rpcResponse = "N^" + rpcResponse;
                result = CommentRecord.FromRecord(rpcResponse);
            }
            else
            {
                Utility.ShowError(rpcResponse, "Error adding Comment");
            }
            return result;
        }

        /// <summary>
        /// Identifies the comment by problem IEN, facility IEN and comment IEN, in that order, as
        /// one caret string.
        /// </summary>
        public OperationResult DeleteCommentRecord(CommentRecord record)
        {
            string rpcResponse = _rpcClient.CallString("BGOPRBN DEL", record.ProblemIEN + '^' + record.FacilityIEN + '^' + record.CommentIEN);
            return GetOperationResult(rpcResponse);
        }

        #endregion
        #region Visit Instruction
        public OperationResult AddVisitInstruction(VisitInstruction record)
        {
            // The header holds IEN, visit IEN, problem IEN and patient IEN, plus two empty
            // trailing pieces, and the text rows follow as a second parameter.
            string rpcResponse = _rpcClient.CallString("BGOVVI SET", record.IEN + '^' + record.VisitIEN + '^' + record.ProblemIEN + '^' + record.PatientIEN + "^^", record.Texts.GetRows());
            return GetOperationResult(rpcResponse);
        }

        public OperationResult SignVisitInstruction(string viIEN, string signerIEN)
        {
            string rpcResponse = _rpcClient.CallString("BGOVVI SIGN", viIEN, signerIEN);
            return GetOperationResult(rpcResponse);
        }

        public OperationResult DeleteVisitInstruction(VisitInstruction record)
        {
            string rpcResponse = _rpcClient.CallString("BGOVVI DEL", record.IEN);
            return GetOperationResult(rpcResponse);
        }
        #endregion

        #region Care Plan

        public OperationResult AddCarePlan(PlanningInstruction record)
        {
            // Sends patient IEN and problem IEN, then a row of type, IEN, event date and provider.
            // Next comes a row of a fixed A piece, provider and the same event date followed by
            // five empty pieces, and the text rows come last.
            string rpcResponse = _rpcClient.CallString("BGOCPLAN SET", record.PatientIEN, record.ProblemIEN, record.Type + '^' + record.IEN + '^' + DateFunctions.DateToFMDateStr(record.Event) + '^' + record.ProviderIEN, "^A^" + record.ProviderIEN + '^' + DateFunctions.DateToFMDateStr(record.Event) + "^^^^^", record.Texts.GetRows());
            return GetOperationResult(rpcResponse);
        }

        public OperationResult SignCarePlan(string cpIEN, string signerIEN)
        {
            string rpcResponse = _rpcClient.CallString("BGOCPLAN SIGN", cpIEN, signerIEN);
            return GetOperationResult(rpcResponse);
        }

        public OperationResult DeleteCarePlan(PlanningInstruction record)
        {
            string rpcResponse = _rpcClient.CallString("BGOCPLAN DEL", record.IEN);
            return GetOperationResult(rpcResponse);
        }

        public OperationResult SetCarePlanEnteredInError(PlanningInstruction record, string reason, string otherReason)
        {
            // Packs IEN, reason and other reason into one caret string sent as a single parameter.
            string rpcResponse = _rpcClient.CallString("BGOCPLAN EIE", record.IEN + "^" + reason + "^" + otherReason);
            return GetOperationResult(rpcResponse);
        }

        /// <summary>
        /// True only when the reply is exactly 1. Because the reply skips GetOperationResult, an
        /// error text or any other value gives false.
        /// </summary>
        public bool ProviderCanDelete(string cpIen, string provIen)
        {
            string rpcResponse = _rpcClient.CallString("BGOCPLAN OKDEL", cpIen, provIen);
            return rpcResponse == "1";
        }

        public OperationResult ChangeCarePlanStatus(PlanningInstruction record, string status, string comment)
        {
            string rpcResponse = _rpcClient.CallString("BGOCPLAN UPSTAT", record.IEN, record.ProblemIEN, status, comment);
            return GetOperationResult(rpcResponse);
        }
        #endregion



        public ObservableCollection<string> GetSubSets(string prefix)
        {
            return _rpcClient.GetSubSets(prefix);
        }

        #region Support Functions
        /// <summary>
        /// Turns a raw reply into an OperationResult. A null reply counts as success with empty
        /// fields. A reply containing AN ERROR WAS ENCOUNTERED, in any case, fails with the reply
        /// as its message.
        /// </summary>
        private OperationResult GetOperationResult(string rpcResponse)
        {
            if (rpcResponse == null)
                return new OperationResult("", "", true);
            if (rpcResponse.ToUpper().StartsWith("AN ERROR WAS ENCOUNTERED"))
                return new OperationResult("", "StartsWith: " + rpcResponse, false); //Pinpointing where the message occurred.  False is when an RPC error occurs.
            else if (rpcResponse.ToUpper().Contains("AN ERROR WAS ENCOUNTERED"))
                return new OperationResult("", "Contains: " + rpcResponse, false);
            else
            {
                // Status is false only when the first piece starts with a minus sign. 123^Saved
                // gives code 123 and message Saved with success; -1^Not found fails; 0 succeeds
                // with an empty message; pieces after the second are dropped.
                string[] fields = rpcResponse.Split('^');
                if (fields.Length == 1)
                    return new OperationResult(fields[0], "", !fields[0].StartsWith("-"));
                else if (fields.Length > 1)
                    return new OperationResult(fields[0], fields[1], !fields[0].StartsWith("-"));
                else
                    return new OperationResult("", "", true);
            }
        }

        #endregion

    }
}
