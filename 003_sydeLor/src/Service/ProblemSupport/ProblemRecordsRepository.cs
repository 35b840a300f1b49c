/*
 * Wraps remote procedure calls to the patient management server for problems, comments, care
 * plans, visit instructions, education, treatments and POV entries, and turns each caret-delimited
 * reply into an OperationResult through GetOperationResult or into model records. Every public
 * call runs inside a PerformanceTrack scope named DEFAULT, and many add identifying comments to
 * it. Lookup lists are fetched once and kept in static dictionaries for the life of the process,
 * so all callers share them; each Get list method runs its Load method before reading.
 * SaveProbReconciledData joins the write paths, adding, updating or deleting signed reconciled
 * problems and collecting failures for the signing step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using sydeLor.Model;
using sydeLor.Model.Problems;
using NORVOTRO.View;
using MessageViewModel = NORVOTRO.ViewModel.MessageViewModel;
using MSC.VC.Common;
using MSC.VC.Common.Extensions;
using CDACommon.Debug;
using MSC.VC.Common.Service;
using CDACommon.Service.Message;
using CDACommon.VueCentric;

#region Usings
using sydeLor.ViewModel.Problems;
using NORVOTRO.Model;
using TreatmentRecord = sydeLor.Model.Problems.TreatmentRecord;
using VisitInstruction = sydeLor.Model.Problems.VisitInstruction;
using CDACommon.Extensions;
#endregion


namespace sydeLor.Service.ProblemSupport
{
    /// <summary>
    /// Encapsulates calls to the RPC broker.
    /// </summary>
    public static class ProblemRecordsRepository
    {
        #region Variables

        /// <summary>
        /// Each flag is set to true by its Load method when the server list holds two entries with
        /// the same key. The first entry is kept and later ones are dropped. Nothing in this class
        /// clears these flags, so once set they stay set for the process.
        /// </summary>
        public static bool HasDuplicateClinicalCourses;
        public static bool HasDuplicateEpisodicities;
        public static bool HasDuplicateFindingSites;
        public static bool HasDuplicateSeverities;
        public static bool HasDuplicateTreatments;
        /// <summary>
        /// Filled by LoadAsthmaClassifications and replaced on every load, keyed by Classification.
        /// GetAsthmaClassification only reads it, so GetAsthmaClassifications has to run before it.
        /// </summary>
        private static Dictionary<string, AsthmaClassRecord> _classifications;
        /// <summary>
        /// The qualifier caches are keyed by Term. Each stays null until its first Load call and is
        /// not rebuilt afterwards.
        /// </summary>
        private static Dictionary<string, QualifierRecord> _clinicalCourseRecords;
        /// <summary>
        /// Education topic cache. Null means not yet loaded. An empty list means the server
        /// returned no rows, and it still counts as loaded, so the call is not repeated.
        /// </summary>
        private static IList<EducationRecord> _edSubtopics;
        private static Dictionary<string, QualifierRecord> _episodicityRecords;
        private static Dictionary<string, QualifierRecord> _findingSiteRecords;
        /// <summary>
        /// Readiness cache keyed by Term, filled once by LoadReadinessRecords.
        /// </summary>
        private static Dictionary<string, ReadinessRecord> _readinessRecords;
        private static Dictionary<string, QualifierRecord> _severityRecords;
        /// <summary>
        /// Treatment cache keyed by SNOMEDDesc rather than by an IEN.
        /// </summary>
        private static Dictionary<string, TreatmentRecord> _treatmentRecords;
        #endregion

        /// <summary>
        /// Adds the care plan.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns></returns>
        public static OperationResult AddCarePlan(PlanningInstruction record)
        {
            // Sends the patient and problem, then a header of Type^IEN^date^provider. A second row
            // starts with an empty field, then 'A', the provider, the same date and five empty
            // trailing fields. The plan text follows as rows from Texts.GetRows. Both dates come
            // from DateToFMDateStr on the same Event value.
            using (PerformanceTrack.Track("DEFAULT"))
            {
                string response =
                    RpcClient.CallString("BGOCPLAN SET",
                        record.PatientIEN,
                        record.ProblemIEN,
                        (record.TypeCh + "^" +
                         record.IEN + "^" +
                         record.Event.DateToFMDateStr() + "^" +
                         record.ProviderIEN),
                        ("^A^" + record.ProviderIEN + "^" +
                         record.Event.DateToFMDateStr() + "^^^^^"),
                        record.Texts.GetRows());

                return GetOperationResult(response);
            }
        }

        /// <summary>
        /// Adds the comment record.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns></returns>
        public static CommentRecord AddCommentRecord(CommentRecord record)
        {
            // ToRecords turns the comment into rows. They are copied into a string array because
            // that is the form the call takes.
            using (PerformanceTrack.Track("DEFAULT"))
            {
                IList<string> recRows = CommentRecord.ToRecords(record);
                string[] recs = new string[recRows.Count];
                recRows.CopyTo(recs, 0);
                string rpcResult = RpcClient.CallString("BGOPRBN SET", recs);
                CommentRecord result = new CommentRecord();
                // A reply whose first character is '-' counts as an error. It is shown to the
                // user, and the method returns a new, empty CommentRecord instead of throwing.
                if (rpcResult[0] != '-')
                {
                    // A leading 'N' field is put in front of the reply before FromRecord parses
                    // it. For example, a reply of '55^x' becomes 'N^55^x'.
                    rpcResult = "N^" + rpcResult;
                    result = CommentRecord.FromRecord(rpcResult);
                }
                else
                {
                    MessageService.ErrorMessage(rpcResult, "Error adding Comment");
                }
                return result;
            }
        }

        /// <summary>
        /// Adds the education.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns></returns>
        public static OperationResult AddEducation(EducationRecord record)
        {
            // Sends the education code and EDCVIEN as separate parameters. The code is also
            // written to the tracking comment.
            using (PerformanceTrack.Track("DEFAULT")
                .Comment("Education Code: " + record.Code))
            {
                string response = RpcClient.CallString("BGOVPED SETSNTOP", record.Code, record.EDCVIEN);
                return GetOperationResult(response);
            }
        }

        /// <summary>
        /// Adds the problem.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns></returns>
        public static OperationResult AddProblem(RpmsProblemRecord record)
        {
            // Saves a new problem. On success, the whole reply becomes the problem's IEN, and an
            // empty ICD is filled by reading the saved problem back.
            using (PerformanceTrack.Track("DEFAULT")
                .Comment("Problem IEN: " + record.IEN))
            {
                IList<string> recRows = RpmsProblemRecord.ToRecords(record);
                string[] recs = new string[recRows.Count];
                recRows.CopyTo(recs, 0);
                string response = "";
                OperationResult result;

                try
                {
                    // A visit IEN of '0' or '-1' is sent as an empty string, so no visit is
                    // attached in those cases. Any other value, including an empty one, is sent as
                    // is.
                    response = RpcClient.CallString("BGOPROB SET", Context.Patient.Handle,
                        record.IEN, ((record.Visit.IEN == 0) || (record.Visit.IEN == -1) ? "" : record.Visit.IEN.ToString()),
                        recs);
                    result = GetOperationResult(response);
                }
                catch (Exception e)
                {
                    // Any exception thrown inside the try becomes a failed result that carries the
                    // exception message. AddProblem therefore reports call errors through its
                    // result rather than by throwing.
                    result = new OperationResult("", e.Message, false);
                }

                // StatusOk is nullable, and only an explicit true counts as success. The reply's
                // first caret piece is stored as the IEN; for example, a reply of '812' or
                // '812^Saved' sets IEN to '812'. SaveProbReconciledData relies on this IEN being
                // set before it attaches comments.
                if (result.StatusOk.HasValue && result.StatusOk.Value)
                {
                    record.IEN = response?.Split('^')[0];
                    // When no ICD was supplied, the saved problem is fetched synchronously by its
                    // new IEN and its ICD is copied back. A null result leaves ICD empty.
                    if (string.IsNullOrEmpty(record.ICD))
                    {
                        //to get the ICD
                        var retrievedProblem = RpmsProblemFactory.RetrieveOne(record.IEN, DetailsMode.Sync);
                        if (retrievedProblem != null) record.ICD = retrievedProblem.ICD;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Adds the selected treatments.
        /// </summary>
        /// <param name="trs">The trs.</param>
        /// <returns></returns>
        public static OperationResult AddSelectedTreatments(List<TreatmentRecord> trs)
        {
            using (PerformanceTrack.Track("DEFAULT"))
            {
                // Only treatments whose IEN is null or empty get a row; treatments that already
                // have an IEN are skipped. Each row is IEN^concept^visit^problem^date^provider,
                // joined by AddRecRow, so it starts with an empty field. The call is made even
                // when no rows remain.
                List<string> recRows = new List<string>();
                foreach (TreatmentRecord tr in trs)
                {
                    if (string.IsNullOrEmpty(tr.IEN)) AddRecRow(recRows, tr.IEN, tr.SNOMEDConceptID, tr.VisitIEN, tr.ProblemIEN, tr.EnteredDate.DateToFMDateStr(), tr.ProviderIEN);
                }
                var recs = new string[recRows.Count];
                recRows.CopyTo(recs, 0);
                // Same call as AddTreatment, but every new treatment goes in one request together
                // with the patient handle.
                string response = RpcClient.CallString("BGOVTR SET", Context.Patient.Handle, recs);
                return GetOperationResult(response);
            }
        }

        /// <summary>
        /// Adds the treatment.
        /// </summary>
        /// <param name="tr">The trs.</param>
        /// <returns></returns>
        public static OperationResult AddTreatment(TreatmentRecord tr)
        {
            using (PerformanceTrack.Track("DEFAULT")
                .Comment("Treatment IEN: " + tr.IEN))
            {
                // Builds a single row in the same field order as AddSelectedTreatments, but uses
                // this treatment's own IEN whether it is empty or set.
                List<string> recRows = new List<string>();
                AddRecRow(recRows, tr.IEN, tr.SNOMEDConceptID, tr.VisitIEN, tr.ProblemIEN, tr.EnteredDate.DateToFMDateStr(), tr.ProviderIEN);
                var recs = new string[recRows.Count];
                recRows.CopyTo(recs, 0);
                string response = RpcClient.CallString("BGOVTR SET", Context.Patient.Handle, recs);
                return GetOperationResult(response);
            }
        }

        /// <summary>
        /// Adds the visit education.
        /// </summary>
        /// <param name="pr">The pr.</param>
        /// <param name="records">The el.</param>
        /// <param name="visitIEN">The visit ien.</param>
        /// <param name="comprehenLevel">The comprehen level.</param>
        /// <param name="rr">The rr.</param>
        /// <param name="educationDuration">The education duration.</param>
        /// <returns></returns>
        public static OperationResult AddVisitEducation(RpmsProblemRecord pr, EducationRecord[] records, string visitIEN,
            string comprehenLevel, ReadinessRecord rr, string educationDuration)
        {
            using (PerformanceTrack.Track("DEFAULT"))
            {
                // The record count goes in the last field of the second parameter, and one row per
                // record follows, so the count and the number of rows always match.
                string acount = records.Length.ToString();
                int count = records.Length;
                string rpcName = "BGOVPED2 PROBEDU";
                // The first parameter is the patient handle and the visit IEN, joined by a caret.
                string param1 = Context.Patient.Handle + "^" + visitIEN;
                // When rr is null, its field is sent empty so the count keeps its place. For
                // example, level 'GOOD', duration '15', no readiness record and two topics give
                // 'GOOD^15^^2'.
                string param2 = comprehenLevel + "^" + educationDuration + "^" +
                                (rr == null ? "" : rr.Term) + "^" + acount;
                string[] param3 = new string[count];
                for (int i = 0; i < count; i++)
                {
                    // Every row repeats the same problem IEN and SNOMEDDescID and differs only in
                    // the topic text.
                    param3[i] = pr.IEN + "^" + pr.SNOMEDDescID + "^" + records[i].Topic;
                }
                string response = RpcClient.CallString(rpcName, param1, param2, param3);
                return GetOperationResult(response);
            }
        }

        /// <summary>
        /// Adds the visit instruction.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns></returns>
        public static OperationResult AddVisitInstruction(VisitInstruction record)
        {
            using (PerformanceTrack.Track("DEFAULT"))
            {
                // The header row is IEN^visit^problem^patient followed by two empty fields. The
                // instruction text rows come next as a separate parameter.
                string response = RpcClient.CallString("BGOVVI SET",
                        record.IEN + "^" + record.VisitIEN + "^" + record.ProblemIEN + "^" + record.PatientIEN + "^^",
                        record.Texts.GetRows());

                return GetOperationResult(response);
            }
        }

        /// <summary>
        /// Changes the status of the care plan.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="status">The status.</param>
        /// <param name="comment">The comment.</param>
        /// <returns></returns>
        public static OperationResult ChangeCarePlanStatus(PlanningInstruction record, string status, string comment)
        {
            using (PerformanceTrack.Track("DEFAULT"))
            {
                // The care plan IEN, problem IEN, status and comment are sent as four separate
                // parameters, not as one caret row.
                string response = RpcClient.CallString("BGOCPLAN UPSTAT", record.IEN, record.ProblemIEN, status,
                    comment);
                return GetOperationResult(response);
            }
        }

        /// <summary>
        /// Deletes the care plan.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns></returns>
        public static OperationResult DeleteCarePlan(PlanningInstruction record)
        {
            using (PerformanceTrack.Track("DEFAULT"))
            {
                // The care plan is identified by its IEN alone.
                string response = RpcClient.CallString("BGOCPLAN DEL", record.IEN);
                return GetOperationResult(response);
            }
        }

        /// <summary>
        /// Deletes the comment record.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns></returns>
        public static OperationResult DeleteCommentRecord(CommentRecord record)
        {
            using (PerformanceTrack.Track("DEFAULT"))
            {
                // The comment is identified by problem IEN, facility IEN and comment IEN together
                // in one caret row.
                string response = RpcClient.CallString("BGOPRBN DEL",
                    record.ProblemIEN + "^" + record.FacilityIEN + "^" + record.CommentIEN);
                return GetOperationResult(response);
            }
        }

        /// <summary>
        /// Deletes the problem.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="deleteType">Type of the delete.</param>
        /// <param name="otherReason">The other reason.</param>
        /// <returns></returns>
        public static OperationResult DeleteProblem(RpmsProblemRecord record, string deleteType, string otherReason)
        {
            using (PerformanceTrack.Track("DEFAULT")
                .Comment("Problem IEN: " + record.IEN))
            {
                // The personal history marker either fills its own field or leaves it empty, so
                // the field count stays the same. For example, IEN '12', delete type '2', no other
                // reason and ProblemID '5' give '12^P^2^^5' for personal history and '12^^2^^5'
                // otherwise.
                string response = RpcClient.CallString("BGOPROB DEL",
                    record.IEN + "^" + (record.IsPersonalHistory ? "P^" : "^") + deleteType + "^" + otherReason + "^" +
                    record.ProblemID);
                return GetOperationResult(response);
            }
        }

        /// <summary>
        /// Deletes the treatment.
        /// </summary>
        /// <param name="tr">The tr.</param>
        /// <returns></returns>
        public static OperationResult DeleteTreatment(TreatmentRecord tr)
        {
            using (PerformanceTrack.Track("DEFAULT")
                .Comment("Treatment IEN: " + tr.IEN))
            {
                // The treatment is identified by its IEN alone.
                string response = RpcClient.CallString("BGOVTR DEL", tr.IEN);
                return GetOperationResult(response);
            }
        }

        /// <summary>
        /// Deletes the visit instruction.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns></returns>
        public static OperationResult DeleteVisitInstruction(VisitInstruction record)
        {
            using (PerformanceTrack.Track("DEFAULT"))
            {
                // The visit instruction is identified by its IEN alone.
                string response = RpcClient.CallString("BGOVVI DEL", record.IEN);
                return GetOperationResult(response);
            }
        }

        /// <summary>
        /// Gets the asthma classification.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <returns></returns>
        public static AsthmaClassRecord GetAsthmaClassification(string code)
        {
            // Reads only the cache. An empty code, or a code that is not in the cache, gives a new
            // blank AsthmaClassRecord, so an empty code never returns null.
            AsthmaClassRecord result = code != "" && _classifications.ContainsKey(code)
                ? _classifications[code]
                : new AsthmaClassRecord();
            return result;
        }

        /// <summary>
        /// Gets the asthma classifications.
        /// </summary>
        /// <param name="iCdCode">The i cd code.</param>
        /// <param name="sNomedDescId">The s nomed desc id.</param>
        /// <returns></returns>
        public static IList<AsthmaClassRecord> GetAsthmaClassifications(string iCdCode, string sNomedDescId)
        {
            // Calls the server again on every use and replaces the cache read by
            // GetAsthmaClassification. It then returns a new list built from the cached values.
            LoadAsthmaClassifications(iCdCode, sNomedDescId);
            return _classifications.Values.ToList();
        }

        /// <summary>
        /// Gets the asthma controls.
        /// </summary>
        /// <returns></returns>
        public static ObservableCollection<string> GetAsthmaControls()
        {
            // A fixed list built fresh on each call, so a caller that changes its collection does
            // not affect anyone else.
            ObservableCollection<string> result = new ObservableCollection<string>
            {
                "WELL CONTROLLED",
                "NOT WELL CONTROLLED",
                "VERY POORLY CONTROLLED"
            };
            return result;
        }

        /// <summary>
        /// Gets the care plan data.
        /// </summary>
        /// <param name="problemIen">The problem ien.</param>
        /// <param name="maxNum">The maximum number.</param>
        /// <returns></returns>
        public static IList<string> GetCarePlanData(string problemIen, int maxNum)
        {
            using (PerformanceTrack.Track("DEFAULT")
                .Comment("Problem IEN: " + problemIen, "Max Num: " + maxNum))
            {
                // Returns the rows of BGOVVI PROBDATA as they arrive, with the problem IEN and
                // maxNum passed through to the server.
                return RpcClient.CallList("BGOVVI PROBDATA", problemIen, maxNum);
            }
        }

        /// <summary>
        /// Gets the clinical courses.
        /// </summary>
        /// <returns></returns>
        public static List<QualifierRecord> GetClinicalCourses()
        {
            // Loads the cache on the first call only. Each call returns a new list of the cached
            // values, so callers can change it without touching the cache.
            LoadClinicalCourses();
            return _clinicalCourseRecords.Values.ToList();
        }

        /// <summary>
        /// Gets the comprehension levels.
        /// </summary>
        /// <returns></returns>
        public static ObservableCollection<string> GetComprehensionLevels()
        {
            //Initialize Comprehension Level list
            ObservableCollection<string> result = new ObservableCollection<string>
            {
                "POOR",
                "FAIR",
                "GOOD",
                "GROUP-NO ASSESSMENT",
                "REFUSED"
            };
            // A new collection is built on each call, as in GetAsthmaControls.
            return result;
        }

        /// <summary>
        /// Gets the comprehension levels2.
        /// </summary>
        /// <returns></returns>
        public static ObservableCollection<string> GetComprehensionLevels2()
        {
            //Initialize Comprehension Level list
            ObservableCollection<string> result =
                new ObservableCollection<string>
                {
                    "POOR",
                    "FAIR",
                    "GOOD",
                    "GROUP-NO ASSESSMENT",
                    "REFUSED"
                };
            return result;
        }

        /// <summary>
        /// Gets the ed prob row data.
        /// </summary>
        /// <param name="ien">The ien.</param>
        /// <returns></returns>
        public static string[] GetEdProbRowData(string ien)
        {
            using (PerformanceTrack.TrackingToken performance = PerformanceTrack.Track("DEFAULT")
                .Comment("Getting the details of the record " + ien))
            {
                // The rows are joined with '|||' into the tracking comment before they are
                // returned, so one line of the log shows the whole reply.
                var result = RpcClient.CallList("BGOPROB1 GETONE", ien).ToArray();
                performance.Comment("Result: " + string.Join("|||", result));
                return result;
            }
        }

        /// <summary>
        /// Gets the ed subtopics.
        /// </summary>
        /// <returns></returns>
        public static ObservableCollection<EducationRecord> GetEdSubtopics()
        {
            using (PerformanceTrack.Track("DEFAULT"))
            {
                // Returns the cached list on later calls without calling the server. A cache that
                // was filled once, even with no rows, is never refreshed here.
                if (_edSubtopics != null) return _edSubtopics.AsObservable();
                _edSubtopics = new List<EducationRecord>();
                List<string> list = RpcClient.CallList("BGOVPED2 TOPIC");
                if (list.Count > 0)
                {
                    foreach (string item in list)
                    {
                        // Each row holds IEN^topic^mnemonic. The topic is lowercased before
                        // ToTitleCase, because ToTitleCase leaves all-capital words unchanged; for
                        // example, 'DIABETES CARE' becomes 'Diabetes Care'. The result depends on
                        // the current thread culture.
                        string[] a = item.Split(new[] { '^' });
                        var record = new EducationRecord
                        {
                            IEN = Utility.StrToIntDef(a[0], 0),
                            Topic = System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(a[1].ToLower()),
                            EdMneumonic = a[2],
                            IsSelected = false
                        };
                        _edSubtopics.Add(record);
                    }
                }
                return _edSubtopics.AsObservable();
            }
        }

        /// <summary>
        /// Gets the episodicities.
        /// </summary>
        /// <returns></returns>
        public static List<QualifierRecord> GetEpisodicities()
        {
            // Loads the episodicity cache once and returns a new list of its values.
            LoadEpisodicities();
            return _episodicityRecords.Values.ToList();
        }

        /// <summary>
        /// Gets the episodicity.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <returns></returns>
        public static QualifierRecord GetEpisodicity(string code)
        {
            // Reads only the cache, so LoadEpisodicities or GetEpisodicities must run first. An
            // empty or unknown code gives a blank QualifierRecord.
            var result = (code != "" && _episodicityRecords.ContainsKey(code))
                ? _episodicityRecords[code]
                : new QualifierRecord();

            return result;
        }

        /// <summary>
        /// Gets the finding sites.
        /// </summary>
        /// <returns></returns>
        public static List<QualifierRecord> GetFindingSites()
        {
            // Loads the finding site cache once and returns a new list of its values.
            LoadFindingSites();
            return _findingSiteRecords.Values.ToList();
        }

        /// <summary>
        /// Sends visit IEN, POV IEN and format in one caret row. It returns the raw reply without
        /// GetOperationResult, so callers see the server text unchanged.
        /// </summary>
        public static string GetPOV(string visitIEN, string vPovIEN, string format)
        {
            using (PerformanceTrack.Track("DEFAULT")
                .Comment("Visit IEN: " + visitIEN, "vPovIEN: " + vPovIEN))
            {
                return RpcClient.CallString("BGOVPOV GET", visitIEN + "^" + vPovIEN + "^" + format);
            }
        }

        /// <summary>
        /// Fills empty fields of the given problem from the server's detail lines. The problem
        /// object is changed in place and nothing is returned.
        /// </summary>
        public static void GetProblemDetail(RpmsProblemRecord problem)
        {
            using (PerformanceTrack.Track("DEFAULT")
                .Comment("Problem IEN: " + problem.IEN))
            {
                try
                {
                    // Only a null IEN is caught here. It shows an error naming the provider text
                    // and SNOMED description, and no call is made.
                    if (problem.IEN == null)
                    {
                        MessageService.ErrorMessage("Problem IEN is not defined for Problem: " + problem.ProviderText + " " + problem.SNOMEDDesc, "GetProblemDetail");
                        return;
                    }
                    // Each reply line is read as a label, a colon and a value.
                    var info = RpcClient.CallList("BEHOPLCV DETAIL", Context.Patient.Handle, problem.IEN);
                    foreach (var line in info)
                    {
                        // The split breaks at every colon, and only the first two parts are used.
                        // A value that holds a time such as 'x@10:30' keeps only 'x@10', and the
                        // date cases below then cut that at '@'. Lines with no colon are ignored.
                        var splitAt = line.Split(new[] { ':' });
                        if (splitAt.Length > 1)
                        {
                            splitAt[0] = splitAt[0].Trim().ToUpper();
                            // Labels are trimmed and uppercased, and a leading '* ' is removed;
                            // for example, '* status ' becomes 'STATUS'. The length check keeps
                            // Substring safe for very short labels.
                            if (splitAt[0].Length > 2 && splitAt[0].Substring(0, 2) == "* ") splitAt[0] = splitAt[0].Substring(2);
                            splitAt[1] = splitAt[1].Trim();
                            // Every case writes a field only while it is still empty, so values
                            // already on the problem win over the server's. Unknown labels are
                            // skipped.
                            switch (splitAt[0])
                            {
                                case "PROBLEM":
                                    if (string.IsNullOrEmpty(problem.SNOMEDDesc)) problem.SNOMEDDesc = splitAt[1];
                                    break;
                                case "MAPPED ICD":
                                    if (string.IsNullOrEmpty(problem.ICD)) problem.ICD = splitAt[1];
                                    break;
                                case "CONCEPT CT":
                                    if (string.IsNullOrEmpty(problem.SNOMEDConceptID)) problem.SNOMEDConceptID = splitAt[1];
                                    break;
                                case "DESC CT":
                                    if (string.IsNullOrEmpty(problem.SNOMEDDescID)) problem.SNOMEDDescID = splitAt[1];
                                    break;
                                case "ID":
                                    if (string.IsNullOrEmpty(problem.ID)) problem.ID = splitAt[1];
                                    break;
                                case "STATUS":
                                    if (string.IsNullOrEmpty(problem.Status.Name)) problem.Status.Name = splitAt[1];
                                    break;
                                case "DATE OF ONSET":
                                    string onsetDateStr = splitAt[1];
                                    // Anything from '@' on is cut off. 'UNKNOWN' in any letter
                                    // case leaves OnsetDate null, and an onset that is already set
                                    // is kept.
                                    if (onsetDateStr.Contains('@')) onsetDateStr = onsetDateStr.Substring(0, onsetDateStr.IndexOf('@'));
                                    if (problem.OnsetDate == null && onsetDateStr.ToUpper() != "UNKNOWN")
                                    {
                                        problem.OnsetDate = IPDate.ToIPDate(onsetDateStr);
                                    }
                                    break;
                                case "DATE ENTERED":
                                    string lastEditStr = splitAt[1];
                                    if (lastEditStr.Contains('@')) lastEditStr = lastEditStr.Substring(0, lastEditStr.IndexOf('@'));
                                    // DateTime.MinValue marks an unset LastEdit. The text is
                                    // parsed with the current culture, and a failed parse leaves
                                    // MinValue in place.
                                    if (problem.LastEdit == DateTime.MinValue && lastEditStr.ToUpper() != "UNKNOWN")
                                    {
                                        DateTime result;
                                        if (DateTime.TryParse(lastEditStr, out result)) problem.LastEdit = result;
                                    }
                                    break;
                                case "RECORDED BY":
                                    if (string.IsNullOrEmpty(problem.EnteredBy)) problem.EnteredBy = splitAt[1];
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are shown to the user and not rethrown. Fields filled before the
                    // error keep their new values.
                    MessageService.ErrorMessage(ex, "Error in GetProblemDetail of SYDELOR ProblemRepository");
                }
            }
        }

        /// <summary>
        /// Gets the problem details.
        /// </summary>
        /// <param name="problemIen">The problem ien.</param>
        /// <param name="patient">The patient.</param>
        /// <returns></returns>
        public static List<string> GetProblemDetails(string problemIen, StringId patient)
        {
            using (PerformanceTrack.Track("DEFAULT")
                .Comment("Problem IEN: " + problemIen))
            {
                // Sends the problem IEN and the patient's IEN. ToList gives the caller a new list.
                var details = RpcClient.CallList("BGOPRDD DETAIL", problemIen, patient.IEN);
                return details.ToList();
            }
        }

        public static string GetProblemID(string ien)
        {
            using (PerformanceTrack.Track("DEFAULT")
                .Comment(ien))
            {
                // Returns the BGOPROB NEXTID reply for the IEN exactly as received, without
                // checking it for errors.
                string result = RpcClient.CallString("BGOPROB NEXTID", ien);
                return result;
            }
        }

        /// <summary>
        /// Gets the readiness records.
        /// </summary>
        /// <returns></returns>
        public static IList<ReadinessRecord> GetReadinessRecords()
        {
            // Loads the readiness cache once and returns a new list of its values.
            LoadReadinessRecords();
            return _readinessRecords.Values.ToList();
        }

        /// <summary>
        /// Gets the severities.
        /// </summary>
        /// <returns></returns>
        public static List<QualifierRecord> GetSeverities()
        {
            // Loads the severity cache once and returns a new list of its values.
            LoadSeverities();
            return _severityRecords.Values.ToList();
        }

        /// <summary>
        /// Gets the severity.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <returns></returns>
        public static QualifierRecord GetSeverity(string code)
        {
            // Reads only the cache, so LoadSeverities or GetSeverities must run first. An empty or
            // unknown code gives a blank QualifierRecord.
            var result = (code != "" && _severityRecords.ContainsKey(code))
                ? _severityRecords[code]
                : new QualifierRecord();

            return result;
        }

        /// <summary>
        /// Gets the static episodicities.
        /// </summary>
        /// <returns></returns>
        public static List<QualifierRecord> GetStaticEpisodicities()
        {
            // Reads the same episodicity cache as GetEpisodicities and returns a new list of its
            // values.
            LoadEpisodicities();
            return _episodicityRecords.Values.ToList();
        }

        /// <summary>
        /// Gets the treatments.
        /// </summary>
        /// <returns></returns>
        public static List<TreatmentRecord> GetTreatments()
        {
            // Loads the treatment cache once and returns a new list of its values. The records in
            // it are shared, so an IsSelected change on one of them is seen by later callers.
            LoadTreatments();
            return _treatmentRecords.Values.ToList();
        }

        /// <summary>
        /// Gets the visit POV problem IE ns.
        /// </summary>
        /// <param name="visitIEN">The visit ien.</param>
        /// <returns></returns>
        public static IEnumerable<string> GetVisitPOVProblemIENs(string visitIEN)
        {
            using (PerformanceTrack.Track("DEFAULT")
                .Comment("Visit IEN: " + visitIEN))
            {
                // The list is fetched now, but Select is deferred. Field 24 of each row is read
                // only when the result is enumerated, which is after the tracking scope has ended.
                // A row with fewer than 24 fields throws at that point.
                var povs = RpcClient.CallList("BGOVPOV GET", visitIEN);
                return povs.Select(i => GetNthCaretValue(i, 24));
            }
        }

        /// <summary>
        /// Determines whether the specified i cd code is asthma code.
        /// </summary>
        /// <param name="iCdCode">The i cd code.</param>
        /// <param name="sNomedDescId">The s nomed desc id.</param>
        /// <returns></returns>
        public static bool IsAsthmaCode(string iCdCode, string sNomedDescId)
        {
            using (PerformanceTrack.Track("DEFAULT")
                .Comment(iCdCode, sNomedDescId))
            {
                // With both codes empty, the method returns false without calling the server.
                if (string.IsNullOrEmpty(iCdCode) && string.IsNullOrEmpty(sNomedDescId)) return false;
                var response = RpcClient.CallString("BGOASLK CHKASM", iCdCode, sNomedDescId);
                // A failed status is shown to the user as an error. The method still returns false
                // rather than throwing.
                var warning = GetOperationResult(response);
                if (warning.StatusOk == false)
                    MessageService.ErrorMessage(warning.Message, "Error IsAsthmaCode");
                // True only when the status is explicitly ok and the whole reply is exactly '1'. A
                // reply of '1^x' parses as ok but returns false.
                bool bYesNo = warning.StatusOk == true && response == "1";
                return bYesNo;
            }
        }

        /// <summary>
        /// Loads the clinical courses.
        /// </summary>
        public static void LoadClinicalCourses()
        {
            using (PerformanceTrack.Track("DEFAULT"))
            {
                // The cache is built once. Later calls return at once, even if the first call
                // found no rows.
                if (_clinicalCourseRecords != null) return;
                Dictionary<string, QualifierRecord> dict = new Dictionary<string, QualifierRecord>();
                // Each row holds Term^SNOMEDDescID^SNOMEDConceptID. A row with fewer than three
                // fields throws outside the try, so the cache stays null and the next call tries
                // again.
                List<string> list = RpcClient.CallList("BGOSNLK SUBSET", "EHR IPL CLINICAL COURSE");
                foreach (string item in list)
                {
                    string[] a = item.Split(new[] { '^' });
                    QualifierRecord record = new QualifierRecord
                    {
                        Term = a[0],
                        SNOMEDDescID = a[1],
                        SNOMEDConceptID = a[2],
                        Type = "C",
                        Delete = "0"
                    };
                    // A duplicate Term makes Dictionary.Add throw. The first record is kept and
                    // HasDuplicateClinicalCourses is set.
                    try {
                        dict.Add(record.Term, record);
                    }
                    catch {
                        HasDuplicateClinicalCourses = true;
                    }
                }
                // The dictionary is published only after every row has been read, so a load that
                // fails partway leaves no half-filled cache.
                _clinicalCourseRecords = dict;
            }
        }

        /// <summary>
        /// Loads the episodicities.
        /// </summary>
        public static void LoadEpisodicities()
        {
            using (PerformanceTrack.Track("DEFAULT"))
            {
                // Same pattern as LoadClinicalCourses, using the episodicity subset. Records are
                // marked Type 'E', which is the type SetAsPOV looks for.
                if (_episodicityRecords != null) return;
                Dictionary<string, QualifierRecord> dict = new Dictionary<string, QualifierRecord>();
                List<string> list = RpcClient.CallList("BGOSNLK SUBSET", "EHR IPL POV EPISODICITIES");
                foreach (string item in list)
                {
                    string[] a = item.Split(new[] { '^' });
                    QualifierRecord record = new QualifierRecord
                    {
                        Term = a[0],
                        SNOMEDDescID = a[1],
                        SNOMEDConceptID = a[2],
                        Type = "E",
                        Delete = "0"
                    };
                    try {
                        dict.Add(record.Term, record);
                    }
                    catch {
                        HasDuplicateEpisodicities = true;
                    }
                }
                _episodicityRecords = dict;
            }
        }

        /// <summary>
        /// Loads the finding sites.
        /// </summary>
        public static void LoadFindingSites()
        {
            using (PerformanceTrack.Track("DEFAULT"))
            {
                // Same pattern as LoadClinicalCourses, using the finding site subset. Records are
                // marked Type 'F'.
                if (_findingSiteRecords != null) return;
                Dictionary<string, QualifierRecord> dict = new Dictionary<string, QualifierRecord>();
                List<string> list = RpcClient.CallList("BGOSNLK SUBSET", "EHR IPL FINDING SITE");
                foreach (string item in list)
                {
                    string[] a = item.Split(new[] { '^' });
                    QualifierRecord record = new QualifierRecord
                    {
                        Term = a[0],
                        SNOMEDDescID = a[1],
                        SNOMEDConceptID = a[2],
                        Type = "F",
                        Delete = "0"
                    };
                    try {
                        dict.Add(record.Term, record);
                    }
                    catch {
                        HasDuplicateFindingSites = true;
                    }
                }
                _findingSiteRecords = dict;
            }
        }

        /// <summary>
        /// Loads the readiness records.
        /// </summary>
        public static void LoadReadinessRecords()
        {
            using (PerformanceTrack.Track("DEFAULT"))
            {
                // Built once. Each row holds IEN^Term, and the dictionary is keyed by Term.
                if (_readinessRecords != null) return;
                Dictionary<string, ReadinessRecord> dict = new Dictionary<string, ReadinessRecord>();
                List<string> list = RpcClient.CallList("BGOUTL DICLKUP", "99999.15^^^1^^^^1^");
                foreach (string item in list)
                {
                    string[] a = item.Split(new[] { '^' });
                    ReadinessRecord record = new ReadinessRecord
                    {
                        IEN = Utility.StrToIntDef(a[0], 0),
                        Term = a[1]
                    };

                    // There is no try here, so a duplicate Term throws ArgumentException out of
                    // the method. The cache then stays null and the next call reloads.
                    dict.Add(record.Term, record);
                }
                _readinessRecords = dict;
            }
        }

        /// <summary>
        /// Loads the readiness records2.
        /// </summary>
        /// <returns></returns>
        public static IList<ReadinessRecord> LoadReadinessRecords2()
        {
            using (PerformanceTrack.Track("DEFAULT"))
            {
                // Makes sure the cache is loaded, then returns a new list of its values, which is
                // the same data GetReadinessRecords returns.
                LoadReadinessRecords();
                return _readinessRecords.Values.ToList();
            }
        }

        /// <summary>
        /// Loads the severities.
        /// </summary>
        public static void LoadSeverities()
        {
            using (PerformanceTrack.Track("DEFAULT"))
            {
                // Same pattern as LoadClinicalCourses, using the severity subset. Records are
                // marked Type 'S'.
                if (_severityRecords != null) return;
                Dictionary<string, QualifierRecord> dict = new Dictionary<string, QualifierRecord>();
                List<string> list = RpcClient.CallList("BGOSNLK SUBSET", "EHR IPL SEVERITY");
                foreach (string item in list)
                {
                    string[] a = item.Split(new[] { '^' });
                    QualifierRecord record = new QualifierRecord
                    {
                        Term = a[0],
                        SNOMEDDescID = a[1],
                        SNOMEDConceptID = a[2],
                        Type = "S",
                        Delete = "0"
                    };
                    try {
                        dict.Add(record.Term, record);
                    }
                    catch {
                        HasDuplicateSeverities = true;
                    }
                }
                _severityRecords = dict;
            }
        }

        /// <summary>
        /// Loads the treatments.
        /// </summary>
        public static void LoadTreatments()
        {
            using (PerformanceTrack.Track("DEFAULT"))
            {
                // Built once, from the TREATMENT/REGIMEN list and not from a subset.
                if (_treatmentRecords != null) return;
                Dictionary<string, TreatmentRecord> dict = new Dictionary<string, TreatmentRecord>();
                List<string> list = RpcClient.CallList("BGOSNLK GETLST", "TREATMENT/REGIMEN");
                foreach (string item in list)
                {
                    // Each row holds description^descID^conceptID^ICD^status^group, so a row with
                    // fewer than six fields throws before it is added.
                    string[] a = item.Split(new[] { '^' });
                    TreatmentRecord record = new TreatmentRecord
                    {
                        SNOMEDDesc = a[0],
                        SNOMEDDescID = a[1],
                        SNOMEDConceptID = a[2],
                        ICD = a[3],
                        Status = a[4],
                        Group = a[5],
                        IsSelected = false
                    };

                    // The key is SNOMEDDesc. A repeated description keeps the first record and
                    // sets HasDuplicateTreatments.
                    try {
                        dict.Add(record.SNOMEDDesc, record);
                    }
                    catch {
                        HasDuplicateTreatments = true;
                    }
                }
                _treatmentRecords = dict;
            }
        }

        /// <summary>
        /// Providers the can delete.
        /// </summary>
        /// <param name="cpIen">The cp ien.</param>
        /// <param name="provIen">The prov ien.</param>
        /// <returns></returns>
        public static bool ProviderCanDelete(string cpIen, string provIen)
        {
            using (PerformanceTrack.Track("DEFAULT")
                .Comment(cpIen, provIen))
            {
                // True only when the reply is exactly '1'. Any other reply, including an error
                // text, means the provider may not delete.
                var response = RpcClient.CallString("BGOCPLAN OKDEL", cpIen, provIen);
                return (response == "1");
            }
        }

        /// <summary>
        /// Saves the prob reconciled data.
        /// </summary>
        /// <param name="reconciledProblems">The reconciled problems.</param>
        public static void SaveProbReconciledData(IEnumerable<ReconciledProblemRecord> reconciledProblems)
        {
            using (PerformanceTrack.Track("DEFAULT"))
            {
                // Unsigned problems are skipped entirely. Each signed problem is handled
                // independently, and a failure is recorded in ESig.SigningTracker.AcceptErrors
                // instead of stopping the loop.
                foreach (var recProb in reconciledProblems.Where(x => x.IsSigned))
                {
                    // The add branch is checked first. A problem marked Added by either action
                    // code is added, even if its other code says Changed or EnteredInError.
                    if (recProb.RpmsActionCode == RpmsActions.Added || recProb.CcdaActionCode == CcdaActions.Added)
                    {
                        OperationResult result = AddProblem(recProb.Problem);
                        // A null status counts as a failure here, unlike the update and delete
                        // branches, which test for an explicit false.
                        if (result.StatusOk != true)
                        {
                            ESig.SigningTracker.AcceptErrors.Add(new AcceptErrorModel( 
                                "Problems", recProb.ProblemText, recProb.Actions, "Unable to add the problem: " + result.Message));
                        }
                        else
                        {
                            // Comments can only be saved after AddProblem has written the new IEN.
                            // Only comments with no problem IEN and with narrative text that is
                            // not blank are stamped with that IEN and the site handle, then saved,
                            // and so is the first comment typed when the problem was added.
                            // AddCommentRecord reports its own errors.
                            foreach (var comment in recProb.Problem.Comments.Where(x => x.ProblemIEN == 0 && !string.IsNullOrWhiteSpace(x.Narrative)))
                            {
                                comment.ProblemIEN = Utility.StrToIntDef(recProb.Problem.IEN, 0);
                                comment.FacilityIEN = Context.Site.Handle;
                                AddCommentRecord(comment);
                            }
                            if (!string.IsNullOrEmpty(recProb.FirstComment))
                                AddCommentRecord(new CommentRecord { ProblemIEN = Utility.StrToIntDef(recProb.Problem.IEN, 0), FacilityIEN = Context.Site.Handle, Narrative = recProb.FirstComment });
                        }
                    }
                    else if (recProb.RpmsActionCode == RpmsActions.Changed)
                    {
                        OperationResult result = UpdateProblem(recProb.Problem);
                        // Only an explicit false status is recorded as an error. A null status is
                        // treated as success.
                        if (result.StatusOk == false)
                            ESig.SigningTracker.AcceptErrors.Add(new AcceptErrorModel(
                                "Problems", recProb.ProblemText, recProb.Actions, "Unable to update the problem: " + result.Message));
                    }
                    else if (recProb.RpmsActionCode == RpmsActions.EnteredInError)
                    {
                        var result = DeleteProblem(recProb.Problem, recProb.DeleteType, recProb.OtherReason);
                        // A message longer than five characters counts as a failure even when the
                        // status is ok, so a reply such as '0^Not allowed' is reported.
                        if (result.StatusOk == false || result.Message.Length > 5)
                            ESig.SigningTracker.AcceptErrors.Add(new AcceptErrorModel(
                                "Problems", recProb.ProblemText, recProb.Actions, "Unable to delete the problem: " + result.Message));
                    }
                }
            }
        }

        /// <summary>
        /// Sets as POV.
        /// </summary>
        /// <param name="problem">The problem.</param>
        /// <returns></returns>
        public static OperationResult SetAsPOV(RpmsProblemRecord problem)
        {
            using (PerformanceTrack.Track("DEFAULT")
                .Comment("Problem IEN: " + problem.IEN))
            {
                //'Q' type data is a Qualifier for an exisiting POV (Episodicity), 
                //we only support one Episodicity right now (MEV) so we use it to determine if we have one or not
                var recRows = new List<string> { };
                int i = 0;
                // Takes the first qualifier of Type 'E' only; any others are not sent.
                var epQual = problem.Qualifiers.Find(qr => qr.Type == "E");
                if (epQual != null)
                {
                    // With an episodicity qualifier, i is set to 1 so the array has room for its
                    // row. The row is Q^type^term^concept^enteredBy^date^delete.
                    i = 1;
                    AddRecRow(recRows, "Q", epQual.Type, epQual.Term, epQual.SNOMEDConceptID, epQual.EnteredBy,
                        epQual.EnteredDate, epQual.Delete);
                }

                double icdValue;
                // The ICD is parsed with the invariant culture. Only values strictly between
                // 799.40 and 1000 add an injury row; for example, '812.00' gives true and '250.00'
                // gives false. A code that does not parse as a number gives false.
                bool isInjury = double.TryParse(problem.ICD, NumberStyles.Float, CultureInfo.InvariantCulture, out icdValue) &&
                                icdValue > 799.40 && icdValue < 1000;

                // One slot for the POV row, one for the qualifier when present, and one for the
                // injury row when isInjury is true. A qualifier plus an injury gives three slots.
                string[] recs = new string[1 + i + (isInjury ? 1 : 0)];
                // The POV row is POV IEN^visit^problem^patient^provider
                // text^descID^conceptID^ICD^Primary^user^asthma control. This method always marks
                // the POV as Primary.
                recs[0] = problem.POVIEN + "^" + problem.Visit.IEN + "^" + problem.IEN + "^" + Context.Patient.Handle +
                          "^" +
                          problem.ProviderText + "^" + problem.SNOMEDDescID + "^" + problem.SNOMEDConceptID + "^" +
                          problem.ICD + "^Primary^" + Context.User.Handle + "^" + problem.AsthmaControl;
                // With a qualifier, the loop writes it to recs[1] and leaves i at 2, ready for the
                // injury row.
                foreach (string r in recRows)
                {
                    recs[i++] = r;
                }
                if (isInjury)
                {
                    // The injury row is cause^code^place^episodicity^date^onset. A null Onset
                    // gives an empty last field, because string concatenation treats null as
                    // empty.
                    recs[recs.Length - 1] = problem.Injury.Cause + "^" + problem.Injury.Code + "^" + problem.Injury.Place + "^" +
                              problem.Injury.Episodicity + "^" + problem.Injury.Date.ToString() + "^" +
                              problem.Injury.Onset?.ToString();
                }
                // All rows go in one BGOVPOV SET call, and the reply is parsed by
                // GetOperationResult.
                string response = RpcClient.CallString("BGOVPOV SET", recs);

                return GetOperationResult(response);
            }
        }

        /// <summary>
        /// Sets as POV short.
        /// </summary>
        /// <param name="problem">The problem.</param>
        /// <param name="isPrimary">if set to <c>true</c> [is primary].</param>
        /// <returns></returns>
        public static OperationResult SetAsPOVShort(RpmsProblemRecord problem, bool isPrimary)
        {
            using (PerformanceTrack.Track("DEFAULT")
                .Comment("Problem IEN: " + problem.IEN, "Is Primary: " + isPrimary))
            {
                // Sends only the POV row, with no qualifier or injury rows. isPrimary picks
                // 'Primary' or 'Secondary' in the ninth field.
                string[] recs = new string[1];
                recs[0] = problem.POVIEN + "^" + problem.Visit.IEN + "^" + problem.IEN + "^" + Context.Patient.Handle +
                          "^" +
                          problem.ProviderText + "^" + problem.SNOMEDDescID + "^" + problem.SNOMEDConceptID + "^" +
                          problem.ICD + "^" + (isPrimary ? "Primary" : "Secondary") + "^" + Context.User.Handle + "^" +
                          problem.AsthmaControl;
                string response = RpcClient.CallString("BGOVPOV SET", recs);
                return GetOperationResult(response);
            }
        }

        /// <summary>
        /// Sets the care plan entered in error message.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="reason">The reason.</param>
        /// <param name="otherReason">The other reason.</param>
        /// <returns></returns>
        public static OperationResult SetCarePlanEnteredInErrorMessage(PlanningInstruction record, string reason,
            string otherReason)
        {
            using (PerformanceTrack.Track("DEFAULT"))
            {
                // IEN, reason and other reason are sent as one caret row; an empty other reason
                // leaves its field blank.
                string response = RpcClient.CallString("BGOCPLAN EIE",
                    (record.IEN + "^" + reason + "^" + otherReason));
                return GetOperationResult(response);
            }
        }

        /// <summary>
        /// Sets the education topic.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <returns></returns>
        public static OperationResult SetEducationTopic(string code)
        {
            using (PerformanceTrack.Track("DEFAULT")
                .Comment(code))
            {
                // Sends the code alone to BGOVPED SET, unlike AddEducation, which also sends
                // EDCVIEN to BGOVPED SETSNTOP.
                string response = RpcClient.CallString("BGOVPED SET", code);
                return GetOperationResult(response);
            }
        }

        /// <summary>
        /// Shows the message.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="text">The text.</param>
        /// <param name="title">The title.</param>
        public static void ShowMessage(System.Windows.Window owner, string text, string title)
        {
            // Builds a MessageViewModel, binds it to a new MessageView and shows it with
            // ShowDialog, passing owner as the dialog's owner.
            var viewModel = new MessageViewModel { Message = text, Title = title };
            var view = new MessageView { DataContext = viewModel };
            view.ShowDialog(owner);
        }

        /// <summary>
        /// Signs the care plan.
        /// </summary>
        /// <param name="cpIEN">The cp ien.</param>
        /// <param name="signerIEN">The signer ien.</param>
        /// <returns></returns>
        public static OperationResult SignCarePlan(string cpIEN, string signerIEN)
        {
            using (PerformanceTrack.Track("DEFAULT"))
            {
                // Sends the care plan IEN and the signer IEN as separate parameters.
                string response = RpcClient.CallString("BGOCPLAN SIGN", cpIEN, signerIEN);
                return GetOperationResult(response);
            }
        }

        /// <summary>
        /// Signs the visit instruction.
        /// </summary>
        /// <param name="viIEN">The vi ien.</param>
        /// <param name="signerIEN">The signer ien.</param>
        /// <returns></returns>
        public static OperationResult SignVisitInstruction(string viIEN, string signerIEN)
        {
            using (PerformanceTrack.Track("DEFAULT"))
            {
                // Sends the visit instruction IEN and the signer IEN as separate parameters.
                string response = RpcClient.CallString("BGOVVI SIGN", viIEN, signerIEN);
                return GetOperationResult(response);
            }
        }

        /// <summary>
        /// Updates the problem.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns></returns>
        public static OperationResult UpdateProblem(RpmsProblemRecord record)
        {
            using (PerformanceTrack.Track("DEFAULT")
                .Comment("Problem IEN: " + record.IEN))
            {
                // Uses the same row building, visit rule and exception handling as AddProblem but
                // calls BGOPROB1 EDIT. The problem's IEN and ICD are left unchanged.
                IList<string> recRows = RpmsProblemRecord.ToRecords(record);
                string[] recs = new string[recRows.Count];
                recRows.CopyTo(recs, 0);
                OperationResult result;
                try
                {
                    string response = RpcClient.CallString("BGOPROB1 EDIT", Context.Patient.Handle, record.IEN,
                        ((record.Visit.IEN == 0) || (record.Visit.IEN == -1) ? "" : record.Visit.IEN.ToString()), recs);
                    result = GetOperationResult(response);
                }
                catch (Exception e)
                {
                    // Any exception becomes a failed result with the exception message, so
                    // UpdateProblem does not throw for call errors.
                    result = new OperationResult("", e.Message, false);
                }

                return result;
            }
        }

        /// <summary>
        /// Adds the rec row.
        /// </summary>
        /// <param name="recRows">The rec rows.</param>
        /// <param name="rowData">The row data.</param>
        private static void AddRecRow(IList<string> recRows, params string[] rowData)
        {
            // Joins the fields with carets; string.Join turns null fields into empty ones. For
            // example, ('Q', null, 'x') gives 'Q^^x'.
            string row = string.Join("^", rowData);
            recRows.Add(row);
        }

        /// <summary>
        /// Loads the asthma classifications.
        /// </summary>
        /// <param name="iCdCode">The i cd code.</param>
        /// <param name="sNomedDescId">The s nomed desc id.</param>
        private static void LoadAsthmaClassifications(string iCdCode, string sNomedDescId)
        {
            using (PerformanceTrack.Track("DEFAULT")
                .Comment(iCdCode, sNomedDescId))
            {
                // Builds a new dictionary on every call, with no cache check, and replaces the old
                // one only after all rows are read.
                Dictionary<string, AsthmaClassRecord> dict = new Dictionary<string, AsthmaClassRecord>();
                // Sends ICD code^SNOMED description ID^ASTHMA SEVERITY as one parameter.
                List<string> list = RpcClient.CallList("BGOPROB GET CLASS", iCdCode + "^" + sNomedDescId + "^ASTHMA SEVERITY");
                foreach (string item in list)
                {
                    // Only the second field of each row is used, as the Classification. VAsthmaIEN
                    // always starts empty.
                    string[] a = item.Split(new[] { '^' });
                    AsthmaClassRecord record = new AsthmaClassRecord
                    {
                        Classification = a[1],
                        VAsthmaIEN = 0
                    };
                    // There is no try here, so a repeated classification throws ArgumentException.
                    // _classifications then keeps its previous value.
                    dict.Add(record.Classification, record);
                }
                _classifications = dict;
            }
        }

        /// <summary>
        /// Gets the nth caret value.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="n">The n.</param>
        /// <returns></returns>
        private static string GetNthCaretValue(string s, int n)
        {
            // n counts fields from 1, so n = 24 reads index 23. A row with fewer than n fields
            // throws IndexOutOfRangeException.
            string[] fields = s.Split(new[] { '^' });
            return fields[n - 1];
        }

        /// <summary>
        /// Gets the operation result.
        /// </summary>
        /// <param name="rpcResponse">The response.</param>
        /// <returns></returns>
        private static OperationResult GetOperationResult(string rpcResponse)
        {
            // A null reply counts as success with an empty code and message.
            if (rpcResponse == null) return new OperationResult("", "", true);
            // Replies containing the server's error phrase fail in any letter case. The message is
            // prefixed 'StartsWith: ' when the phrase opens the reply and 'Contains: ' when it
            // appears later.
            if (rpcResponse.ToUpper().StartsWith("AN ERROR WAS ENCOUNTERED"))
                return new OperationResult("", "StartsWith: " + rpcResponse, false);
            if (rpcResponse.ToUpper().Contains("AN ERROR WAS ENCOUNTERED"))
                return new OperationResult("", "Contains: " + rpcResponse, false);
            // The first field becomes the code and the second the message; further fields are
            // dropped. Success means the code does not start with '-'. For example, '123^Saved'
            // gives ok with message 'Saved', '-1^Not found' gives a failure, and '456' gives ok
            // with an empty message.
            string[] results = rpcResponse.Split(new[] { '^' });
            if (results.Length == 1) return new OperationResult(results[0], "", !results[0].StartsWith("-"));
            if (results.Length > 1) return new OperationResult(results[0], results[1], !results[0].StartsWith("-"));
            return new OperationResult("", "", true);
        }
    }
}
