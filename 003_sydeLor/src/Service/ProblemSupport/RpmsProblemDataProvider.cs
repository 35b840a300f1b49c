/*
 * Loads the current patient's problem list from caret-delimited RPC rows and turns them into
 * RpmsProblemRecord objects. A list call returns one short row per problem, and each row becomes a
 * stub holding the IEN, provider text, SNOMED concept ID and ICD. FillWithDetails then adds each
 * stub's details by fetching that problem's full row set, either inline through
 * ProblemRecordsRepository or in an RPC background callback. ApplyRowData parses every full row
 * set: each row's first piece names its kind, and "~t" text rows attach to the goal note, care
 * plan or visit instruction opened by the most recent header row, so row order matters.
 * PopulateCVGs reloads only the planning collections of one problem, and the date helpers rebuild
 * partial date and time strings before parsing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using sydeLor.Model;
using sydeLor.Model.Problems;
using sydeLor.Util;
using sydeLor.ViewModel.Problems;
using MSC.VC.Common;
using MSC.VC.Common.Extensions;
using CDACommon.Debug;
using CDACommon.VueCentric;
using MSC.VC.Common.Service.Logging;
using CDACommon.Service.Message;
using NORVOTRO.Model;
using VisitInstruction = sydeLor.Model.Problems.VisitInstruction;
using TreatmentRecord = sydeLor.Model.Problems.TreatmentRecord;

namespace sydeLor.Service.ProblemSupport
{
    /// <summary>
    /// Records move from stub (IsRecordStub true) to filled (false) through FillWithDetails, which
    /// skips records already marked filled. RetrieveOne builds a filled record directly without
    /// going through a stub.
    /// </summary>
    public class RpmsProblemDataProvider : IRecordDataProvider<RpmsProblemRecord>
    {
        /// <summary>
        /// Retrieves all problems for the current patient by executing the BGOPROB1 EDPROB RPC, then fills in the details
        /// of each problem as specified by the detailsMode parameter
        /// </summary>
        public IEnumerable<RpmsProblemRecord> RetrieveAll(DetailsMode detailsMode)
        {
            // Execute the RPC.
            List<string> rowData = RpcClient.CallList("BGOPROB1 EDPROB", Context.Patient.Handle);

            // Build a list of problem stubs. Fetching the details is handled below this call.
            IList<RpmsProblemRecord> problems = BuildManyStubs(rowData);

            // Iterate over all problems, fetching the details if required
            foreach (RpmsProblemRecord problem in problems)
            {
                // In Sync mode each problem costs one blocking repository call before the next one
                // starts. In Async mode this loop only starts requests, so the records returned
                // below may still be stubs that change when their callbacks run. A mode value
                // matching neither switch case leaves them as stubs.
                FillWithDetails(problem, detailsMode);
            }

            // The list keeps the row order of the RPC reply, and an empty reply gives an empty
            // list.
            return problems;
        }

        /// <summary>
        /// Retrieves the problem record that specified by the ien parameter. Does not execute the BGOPROB1 EDPROB RPC. This method
        /// will always execute the BGOPROB1 GETONE RPC, no matters what the DetailsMode enumeration is set to in the detailsMode parameter
        /// </summary>
        public RpmsProblemRecord RetrieveOne(string ien, DetailsMode detailsMode = DetailsMode.Sync)
        {
            // The tracking scope is disposed when the block ends, so it covers both the RPC and
            // the parsing. Blank and whitespace-only rows are dropped before parsing. The preset
            // IEN is overwritten by piece 2 of the "P" row if one is present.
            using (PerformanceTrack.Track("DEFAULT").Comment("Problem IEN: " + ien))
            {
                // Get the list of information via RPC
                List<string> rowData = RpcClient.CallList("BGOPROB1 GETONE", ien).Where(s => !string.IsNullOrEmpty(s.Trim())).ToList();

                // Construct the ViewModel problem...
                RpmsProblemRecord problem = new RpmsProblemRecord { IEN = ien };

                // Execute like normal.
                ApplyRowData(problem, rowData);
                // ApplyRowData never touches IsRecordStub, so the flag is cleared here. Any later
                // FillWithDetails call on this record then returns at once.
                problem.IsRecordStub = false;
                return problem;
            }
        }

        /// <summary>
        /// Passed a context for the invoking thread, an action to run on the invoking thread to receive the problem stubs, and
        /// optionally an action to run after all problems are finished. The context.Send method is used with the stubsRetrieved and
        /// completed actions to ensure all access to the problems happen on the invoking thread
        /// </summary>
        public void RetrieveAllAsync(SynchronizationContext context, Action<IList<RpmsProblemRecord>> stubsRetrieved, Action completed = null)
        {
            // Start the RPC callback method.
            RpcClient.BackgroundCallList("BGOPROB1 EDPROB", x =>
            {
                // Build the stubs
                IList<RpmsProblemRecord> stubs = BuildManyStubs(x);

                // Pass the stubs to the invoking thread
                context.Send(o => stubsRetrieved?.Invoke(stubs), null);

                // If there were no stubs, then we can execute the optional completed action and just return
                if (stubs.Count == 0)
                {
                    // Send blocks this background callback until the delegate has run on the
                    // invoking thread. With an empty reply, completed therefore runs right after
                    // stubsRetrieved has received the empty list.
                    context.Send(o => completed?.Invoke(), null);
                    return;
                }

                // If an action wasn't passed, then just continue along to the fill step
                Action finished = null;

                // Iterate over the stubs
                for (int i = 0; i < stubs.Count; i++)
                {
                    // Capture the problem
                    RpmsProblemRecord problem = stubs[i];

                    // If this is the last one, then we will pass in our completed callback to the finished action
                    if (i == stubs.Count - 1 && completed != null)
                        finished = () =>
                        {
                            // Completed is tied only to the last stub's fill request, so it runs
                            // when that request's callback runs; the requests for the other stubs
                            // are not waited on here. When completed is null, finished stays null
                            // for every stub and nothing signals the end.
                            context.Send(o => completed?.Invoke(), null);
                        };

                    // Fill next problem
                    FillWithDetails(problem, DetailsMode.Async, finished);
                }
            }, new object[] { Context.Patient.Handle });
        }

        /// <summary>
        /// Fills one record in place. It throws ArgumentException when the IEN is null or empty,
        /// for example for a stub row that began with '^'. For a record already filled it returns
        /// at once. In that case, and in Sync mode, finished is never invoked; only the Async
        /// callback calls it, after the reply is merged.
        /// </summary>
        private void FillWithDetails(RpmsProblemRecord problem, DetailsMode detailsMode, Action finished = null)
        {
            // If we don't have an IEN then throw an exception
            if (string.IsNullOrEmpty(problem.IEN))
                throw new ArgumentException("problem does not have an IEN");

            // If the record is already filled in, then just return
            if (!problem.IsRecordStub)
                return;

            switch (detailsMode)
            {
                // Async starts GETONE in the background and returns at once. The callback merges
                // the rows, clears the stub flag and then calls finished. The flag is cleared only
                // inside the callback, so a second call made before the reply arrives starts a
                // second request.
                case DetailsMode.Async:
                    // Start the call...we just go back to the calling method
                    RpcClient.BackgroundCallList("BGOPROB1 GETONE", x =>
                    {
                        // Merge the records
                        ApplyRowData(problem, x);

                        // Set to false so that we aren't fetching the records again
                        problem.IsRecordStub = false;

                        // Indicate filling is complete
                        finished?.Invoke();
                    }, problem.IEN);
                    break;

                // Sync takes its rows from ProblemRecordsRepository.GetEdProbRowData instead of
                // GETONE and blocks until they are parsed.
                case DetailsMode.Sync:
                    // Fetch the row data using the ProblemRecordsRepository
                    string[] rowData = ProblemRecordsRepository.GetEdProbRowData(problem.IEN);

                    // Build the problem record
                    ApplyRowData(problem, rowData);

                    // Set to false so that we aren't fetching these again
                    problem.IsRecordStub = false;
                    break;
            }
        }

        /// <summary>
        /// Builds the problem stubs from the list of row data strings
        /// </summary>
        private IList<RpmsProblemRecord> BuildManyStubs(IEnumerable<string> stubData)
        {
            // One stub is built per input row, in input order, and empty input gives an empty
            // list. A malformed row throws from BuildOneStub and stops the whole build.
            List<RpmsProblemRecord> problems = new List<RpmsProblemRecord>();
            foreach (string s in stubData)
            {
                problems.Add(BuildOneStub(s));
            }

            return problems;
        }

        /// <summary>
        /// Builds a single problem stub from the specified row data string
        /// </summary>
        private RpmsProblemRecord BuildOneStub(string stubData)
        {
            // A stub row needs at least four caret pieces: IEN, provider text, SNOMED concept ID
            // and ICD. Fewer pieces throw IndexOutOfRangeException, and extra pieces are ignored.
            string[] pDta = stubData.Split('^');
            // Provider text loses its leading and trailing '|' characters and spaces, so "7^|
            // Asthma |^C1^D1" gives IEN "7", ProviderText "Asthma", SNOMEDConceptID "C1" and ICD
            // "D1". IsRecordStub true makes FillWithDetails fetch the details later.
            RpmsProblemRecord r = new RpmsProblemRecord {IEN = pDta[0], ProviderText = pDta[1].Trim('|', ' '), SNOMEDConceptID = pDta[2], ICD = pDta[3], IsRecordStub = true};
            return r;
        }

        /// <summary>
        /// Parses the entered date of an "I" row, which may hold a date, a time, or both separated
        /// by a space. The date part goes through GetProperDate and the time part through
        /// GetProperTime. The joined "m/d/yyyy h:mm" text is parsed by Convert.ToDateTime under the
        /// current culture.
        /// </summary>
        private static DateTime MsParseExact(string dateString)
        {
            string properDate;
            string properTime;

            string s = dateString.Trim();
            int pc = s.PieceCount(" ");
            // In this branch a slash decides whether the single part is a date or a time. The
            // other helper is called with an empty string and so keeps its DateTime.MinValue
            // defaults.
            if (pc <= 1)
            {
                //If only date or only time.
                if (s.Piece(" ", 1).Contains("/"))
                {
                    properDate = GetProperDate(s.Piece(" ", 1));
                    properTime = GetProperTime("");
                }
                else
                {
                    properDate = GetProperDate("");
                    properTime = GetProperTime(s.Piece(" ", 1));
                }
            }
            else
            {
                //normal.
                properDate = GetProperDate(s.Piece(" ", 1));
                // Only the second space-separated piece is used as the time; anything after it is
                // ignored.
                properTime = GetProperTime(s.Piece(" ", 2));
            }

            // For "3/5/21 14:30:15" the parts become "3/5/2021" and "14:30", joined as "3/5/2021
            // 14:30" before parsing.
            string dateTime = properDate + " " + properTime;
            // Convert.ToDateTime throws FormatException when the joined text is not a date in the
            // current culture. ApplyRowData does not catch this for "I" rows, so one bad row stops
            // the rest of the parse.
            return Convert.ToDateTime(dateTime);
        }

        /// <summary>
        /// Rebuilds a date as month/day/year with a four-digit year. Parts that are not given keep
        /// DateTime.MinValue's month 1, day 1 and year 1. Convert.ToInt16 throws on non-numeric
        /// pieces or on values outside the short range.
        /// </summary>
        private static string GetProperDate(string datestr)
        {
            // DateTime.MinValue parts, for default.
            DateTime now = DateTime.MinValue;
            int month = now.Month, day = now.Day, year = now.Year;
            string s = datestr.Trim();
            switch (s.PieceCount("/"))
            {
                case 3:
                    // All spelled out.
                    month = Convert.ToInt16(s.Piece("/", 1));
                    day = Convert.ToInt16(s.Piece("/", 2));
                    // Two-digit years are mapped: 0 to 39 become 2000 to 2039, 40 to 99 become
                    // 1940 to 1999, and larger years pass through unchanged. So "3/5/21" gives
                    // month 3, day 5, year 2021, and "7/4/85" gives year 1985.
                    year = Convert.ToInt16(s.Piece("/", 3));
                    //Apply a little Y2K understanding:
                    if (year >= 0 && year < 40) year += 2000;
                    if (year >= 40 && year < 100) year += 1900;
                    break;
                // With two pieces, "11/98" gives month 11, the default day 1 and year 1998, which
                // returns "11/1/1998".
                case 2:
                    // Presumes the month and year were entered, and the day was defaulted to 1.
                    month = Convert.ToInt16(s.Piece("/", 1));
                    year = Convert.ToInt16(s.Piece("/", 2));
                    //Apply a little Y2K understanding:
                    if (year >= 0 && year < 40) year += 2000;
                    if (year >= 40 && year < 100) year += 1900;
                    break;
                // With one piece, "2005" returns "1/1/2005" and "15" returns "1/1/2015".
                case 1:
                    // We only got a year in the date, set the date to 1/1 of the year.
                    year = Convert.ToInt16(s.Piece("/", 1));
                    //Apply a little Y2K understanding:
                    if (year >= 0 && year < 40) year += 2000;
                    if (year >= 40 && year < 100) year += 1900;
                    break;
                case 0:
                    // We really didn't have a date, so the defaults are kept.
                    break;
            }

            // Month and day are not zero-padded, so the result looks like "3/5/2021".
            return $"{month}/{day}/{year}";
        }

        /// <summary>
        /// Reduces a time to hour and minutes. Seconds are always dropped, and parts that are not
        /// given default to 0 from DateTime.MinValue.
        /// </summary>
        private static string GetProperTime(string timestr)
        {
            DateTime now = DateTime.MinValue;
            int hour = now.Hour, minutes = now.Minute;
            string s = timestr.Trim();
            switch (s.PieceCount(":"))
            {
                case 3:
                    // All spelled out.
                    hour = Convert.ToInt16(s.Piece(":", 1));
                    // With three pieces the seconds piece is ignored, so "14:05:30" gives hour 14
                    // and minutes 5.
                    minutes = Convert.ToInt16(s.Piece(":", 2));
                    break;
                case 2:
                    // We got the time, but missing the ":00" for seconds.
                    hour = Convert.ToInt16(s.Piece(":", 1));
                    minutes = Convert.ToInt16(s.Piece(":", 2));
                    break;
                case 1:
                    // With only an hour, "9" gives hour 9 and minutes 0, which returns "9:00".
                    hour = Convert.ToInt16(s.Piece(":", 1));
                    break;
                case 0:
                    break;
            }

            // Minutes are padded to two digits with D2 and the hour is not, so hour 9 and minute 5
            // give "9:05".
            return $"{hour}:{minutes:D2}";
        }

        #region LoadFromRecords

        /// <summary>
        /// Parses a goal note or care plan header for PopulateCVGs. s[0] is the type letter and is
        /// skipped. The row needs at least six pieces and a parsable date at s[4]; otherwise
        /// indexing or Convert.ToDateTime throws.
        /// </summary>
        private static PlanningInstruction LoadPlanningInstructionRecord(string rowString)
        {
            string[] s = rowString.Split(new[] { '^' });
            PlanningInstruction pi = new PlanningInstruction
                                     {
                                             IEN = s[1].ToIntDef(0),
                                             ProblemIEN = s[2].ToIntDef(0),
                                             Author = s[3],
                                             EnteredDate = Convert.ToDateTime(s[4]),
                                             RecStatus = s[5],
                                             SignedDate = DateTime.MinValue
                                     };
            int len = s.Length;
            // A signed date counts only when the row has exactly seven pieces, piece s[6] is
            // non-empty and its date is after 1/1/1920. In every other case SignedDate stays at
            // DateTime.MinValue.
            if (len == 7)
            {
                if (!s[6].IsEmpty())
                {
                    DateTime signedDate = Convert.ToDateTime(s[6]);
                    bool signed = signedDate > Convert.ToDateTime("1/1/1920");
                    pi.SignedDate = signed ? signedDate : DateTime.MinValue;
                }
            }
            return pi;
        }

        /// <summary>
        /// Parses a visit instruction header. The row needs at least twelve pieces, with s[0] the
        /// skipped type letter and parsable dates at s[3] and s[7]. IsLocked is true only when
        /// s[10] is exactly "1".
        /// </summary>
        private static VisitInstruction LoadVisitInstructionRecord(string rowString)
        {
            string[] s = rowString.Split(new[] { '^' });
            VisitInstruction vi = new VisitInstruction
                                  {
                                          IEN = s[1],
                                          ProblemIEN = s[2],
                                          VisitDate = Convert.ToDateTime(s[3]),
                                          Facility = s[4],
                                          ProviderIEN = s[5],
                                          Location = s[6],
                                          EnteredDate = Convert.ToDateTime(s[7]),
                                          VisitIEN = s[8],
                                          VisitCategory = s[9],
                                          IsLocked = s[10] == "1",
                                          ProviderName = s[11],
                                          SignedDate = DateTime.MinValue
                                  };

            int len = s.Length;
            // The signed date at s[12] is read only when the row has exactly thirteen pieces.
            // Dates on or before 1/1/1920 leave SignedDate at DateTime.MinValue.
            if (len == 13)
            {
                if (!s[12].IsEmpty())
                {
                    DateTime signedDate = Convert.ToDateTime(s[12]);
                    bool signed = signedDate > Convert.ToDateTime("1/1/1920");
                    if (signed)
                        vi.SignedDate = signedDate;
                }
            }
            return vi;
        }

        /// <summary>
        /// A service row needs six pieces. The consult date is parsed with Convert.ToDateTime, so
        /// an empty or unparsable date throws.
        /// </summary>
        private static ServiceRecord LoadServiceRecord(string rowString)
        {
            string[] s = rowString.Split(new[] { '^' });
            ServiceRecord sr = new ServiceRecord
                               {
                                       ServiceName = s[1],
                                       ConsultDate = Convert.ToDateTime(s[2]),
                                       Status = s[3],
                                       ProviderIEN = s[4],
                                       ProviderName = s[5]
                               };
            return sr;
        }

        /// <summary>
        /// Adds s[1] of a "~t^text" row as one text line. Only the second split piece is used, so
        /// text after a further '^' is lost, and a row without any '^' throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static void LoadWordProcessingField(WordProcessingField wp, string rowString)
        {
            string[] s = rowString.Split(new[] { '^' });
            wp.AddRow(s[1]);
        }

        #endregion

        // PopulateCVGs retrieves only the goal notes, care plans, services and visit instructions
        // for the given problem
        public static void PopulateCVGs(RpmsProblemRecord problem)
        {
            // The rows come from ProblemRecordsRepository.GetCarePlanData for this problem's IEN,
            // with 999 passed through as given.
            IList<string> carePlanRpcData = ProblemRecordsRepository.GetCarePlanData(problem.IEN, 999);

            // These four collections are cleared first, so the reload replaces their contents
            // instead of appending to them.
            problem.GoalNotes.Clear();
            problem.Services.Clear();
            problem.CarePlans.Clear();
            problem.VisitInstructions.Clear();
            // whichCollection remembers the collection the last header row went into, and
            // currentPlanningObject holds that header's record. Together they let the following
            // "~t" rows extend that record's text.
            object whichCollection = null;
            object currentPlanningObject = null;
            foreach (string t in carePlanRpcData)
            {
                // A row's kind is decided by its first character, tested in this order, so the
                // "~t" branch is reached only for rows that do not start with G, C, S or I. Rows
                // of any other kind are skipped and leave the tracking state unchanged.
                if (t.StartsWith("G"))
                {
                    //Goal note
                    whichCollection = problem.GoalNotes;
                    if (problem.GoalNotes != null)
                    {
                        currentPlanningObject = LoadPlanningInstructionRecord(t);
                        problem.GoalNotes.Add((PlanningInstruction)currentPlanningObject);
                    }
                }
                else if (t.StartsWith("C"))
                {
                    // Care Plan
                    whichCollection = problem.CarePlans;
                    if (problem.CarePlans != null)
                    {
                        currentPlanningObject = LoadPlanningInstructionRecord(t);
                        problem.CarePlans.Add((PlanningInstruction)currentPlanningObject);
                    }
                }
                else if (t.StartsWith("S"))
                {
                    // Service Record
                    whichCollection = null;
                    // whichCollection is null after a service row, so "~t" rows that follow a
                    // service row match none of the comparisons below and are dropped.
                    currentPlanningObject = LoadServiceRecord(t);
                    problem.Services.Add((ServiceRecord)currentPlanningObject);
                }
                else if (t.StartsWith("I"))
                {
                    // Visit Instruction
                    whichCollection = problem.VisitInstructions;
                    if (problem.VisitInstructions != null)
                    {
                        currentPlanningObject = LoadVisitInstructionRecord(t);
                        problem.VisitInstructions.Add((VisitInstruction)currentPlanningObject);
                    }
                }
                else if (t.StartsWith("~t"))
                {
                    // These are reference comparisons against the problem's own collection
                    // objects, not comparisons of their contents.
                    if(whichCollection == problem.GoalNotes)
                    {
                        PlanningInstruction p = (PlanningInstruction)currentPlanningObject;
                        if(p != null)
                            LoadWordProcessingField(p.Texts, t);
                    }
                    else if (whichCollection == problem.CarePlans)
                    {
                        LoadWordProcessingField(((PlanningInstruction)currentPlanningObject).Texts, t);
                    }
                    else if (whichCollection == problem.VisitInstructions)
                    {
                        LoadWordProcessingField(((VisitInstruction)currentPlanningObject).Texts, t);
                    }
                }
            }
        }

        #region RpmsProblemRecord Building
        /// <summary>
        /// Merges one problem's full row set into record. Each row is dispatched on its first caret
        /// piece, and unknown kinds are ignored. Collections are appended to and never cleared, so
        /// applying the same rows twice duplicates comments, qualifiers, plans and the other child
        /// records. Only the "P" row parsing is wrapped in try/catch; a parse failure in any other
        /// row kind propagates out and leaves record partly filled.
        /// </summary>
        private static void ApplyRowData(RpmsProblemRecord record, IEnumerable<string> rowData)
        {
            // whichCollection starts as an empty string rather than null, so a "~t" row that comes
            // before any header passes the null test, matches no case and is dropped. problemIEN
            // takes the IEN of the last "P" row parsed without error and tags later "N" comments.
            // Comments that come before any "P" row get an empty ProblemIEN.
            string whichCollection = string.Empty;
            string problemIEN = "";
            foreach (string baseLevel in rowData)
            {
                switch (baseLevel.Piece("^", 1))
                {
                    case "P":
                        try
                        {
                            // Piece 8 holds "description|provider text". For example, "Chest pain
                            // | left side" gives SNOMEDDesc "Chest pain" and ProviderText "left
                            // side". When the pipe split does not give exactly two pieces,
                            // ProviderText is empty.
                            string sd = baseLevel.Piece("^", 8);
                            record.IEN = baseLevel.Piece("^", 2);
                            record.SNOMEDConceptID = baseLevel.Piece("^", 3);
                            record.SNOMEDDescID = baseLevel.Piece("^", 4);
                            record.ProblemID = baseLevel.Piece("^", 5); //Original Problem...  .01 field in RPMS
                            record.Status = ProblemStatus.FromCode(baseLevel.Piece("^", 6));
                            record.OnsetDate = IPDate.ToIPDate(baseLevel.Piece("^", 7));
                            record.SNOMEDDesc = sd.Piece("|", 1).Trim();
                            record.ProviderText = sd.PieceCount("|") == 2 ? sd.Piece("|", 2).Trim() : "";
                            record.ICD = baseLevel.Piece("^", 9);
                            record.AdditionalICD = baseLevel.Piece("^", 13);
                            record.Location = Context.Session.SiteName;
                            record.Class = baseLevel.Piece("^", 11);
                            record.PIP = baseLevel.Piece("^", 12);
                            // The IsDB flags are read from the same pieces as their plain
                            // counterparts, so each pair starts out equal.
                            record.IsInpatientDx = baseLevel.Piece("^", 14) == "1";
                            record.IsDBInpatientDx = baseLevel.Piece("^", 14) == "1";
                            record.POVIEN = baseLevel.Piece("^", 15); // NULL if the problem has not been captured in the current visit
                            record.POVEver = baseLevel.Piece("^", 16) == "1";
                            record.IsAsthmaRelated = baseLevel.Piece("^", 17) == "1";
                            record.RequireAbNorm = baseLevel.Piece("^", 18) == "1";
                            record.RequireLaterality = baseLevel.Piece("^", 19) == "1";
                            record.Laterality = baseLevel.Piece("^", 20);
                            DateTime lastEditDate;
                            // LastEdit is set only when the row has more than 21 pieces and piece
                            // 22 parses as a date. Otherwise it keeps its previous value.
                            if (baseLevel.PieceCount("^") > 21 && ConversionExtensions.TryToDateTime(baseLevel.Piece("^", 22), out lastEditDate))
                            {
                                record.LastEdit = lastEditDate;
                            }
                            // DefaultStatus is replaced only when piece 21 is non-empty.
                            string defaultStatus = baseLevel.Piece("^", 21);

                            if (!string.IsNullOrEmpty(defaultStatus))
                                record.DefaultStatus = ProblemStatus.FromCode(defaultStatus);

                            record.IsPOV = !string.IsNullOrEmpty(record.POVIEN);
                            record.IsDBPOV = !string.IsNullOrEmpty(record.POVIEN);
                            record.IsPersonalHistory = record.Class == "P";
                            record.OriginalProviderText = record.ProviderText;

                            // Class "P" marks personal history, and this overrides the status read
                            // from piece 6 with PersonalHx.
                            if (record.IsPersonalHistory)
                                record.Status = ProblemStatus.PersonalHx;

                            // An empty piece 10, or "0", gives priority 999, and "3" gives 3.
                            // Non-numeric or out-of-range text makes Convert.ToInt16 throw. The
                            // catch below handles it, and problemIEN is not updated.
                            if (baseLevel.Piece("^", 10).Length == 0 || baseLevel.Piece("^", 10) == "0")
                            {
                                record.Priority = 999;
                            }
                            else
                            {
                                record.Priority = Convert.ToInt16(baseLevel.Piece("^", 10));
                            }
                            problemIEN = record.IEN;
                        }
                        catch (Exception ex)
                        {
                            // An error shows a message and parsing continues with the next row.
                            // Fields assigned before the failing piece stay set.
                            MessageService.ErrorMessage("Error constructing ProblemRecord objects FromRecords", ex, "Error in ProblemRecord FromRecord");
                        }
                        break;
                    case "P1":
                        record.Frequency = baseLevel.Piece("^", 2).ToIntDef(0);
                        record.IsEyeRelated = baseLevel.Piece("^", 3) == "1";
                        string lastInpatientVisitStr = baseLevel.Piece("^", 4);
                        // An empty value or "0" gives the session host time. A FileMan date string
                        // is converted by DateFunctions, and any other text goes through
                        // IPDate.TryParse. When that also fails, only a debug log is written and
                        // LastInpatientVisit keeps its previous value.
                        if (string.IsNullOrEmpty(lastInpatientVisitStr) || lastInpatientVisitStr == "0")
                            record.LastInpatientVisit = Context.Session.HostDateTime;
                        else if (DateFunctions.IsFMDateTime(lastInpatientVisitStr))
                            record.LastInpatientVisit = DateFunctions.FMDateStrToDate(lastInpatientVisitStr);
                        else
                        {
                            IPDate ipDate;

                            if (IPDate.TryParse(lastInpatientVisitStr, out ipDate))
                                record.LastInpatientVisit = ipDate.DateTime;
                            else
                                LogService.Debug($"Failed to parse last inpatient visit date: '{lastInpatientVisitStr}'");
                        }
                        break;
                    case "A":
                        //Asthma Definition Type Information
                        record.AsthmaClassification.Classification = baseLevel.Piece("^", 2);
                        record.AsthmaControl = baseLevel.Piece("^", 3);
                        record.AsthmaClassification.VAsthmaIEN = baseLevel.Piece("^", 4).ToIntDef(0);
                        // A true flag from "P" piece 17 is kept; otherwise the flag becomes true
                        // when this row carries a VAsthmaIEN. If the "A" row comes before the "P"
                        // row, the "P" row later overwrites the flag.
                        if (record.IsAsthmaRelated == false) // if not true, set from RPC.
                            record.IsAsthmaRelated = record.AsthmaClassification.VAsthmaIEN != 0;
                        break;
                    case "H":
                        //Add injury data for injury_condition probelms.
                        string visitDateStr = string.IsNullOrEmpty(baseLevel.Piece("^", 4))
                                                  ? Context.Session.HostDateTime.ToShortDateString()
                                                  : baseLevel.Piece("^", 4);
                        // When piece 4 is empty, the visit date defaults to the session host date
                        // as a short date string before IPDate.ToIPDate converts it.
                        InjuryRecord inj =
                                new InjuryRecord
                                {
                                        Episodicity = baseLevel.Piece("^", 2),
                                        AssociatedWith = baseLevel.Piece("^", 3),
                                        Onset = IPDate.ToIPDate(visitDateStr),
                                        Cause = baseLevel.Piece("^", 5),
                                        Code = baseLevel.Piece("^", 6), //place code
                                        Place = baseLevel.Piece("^", 7),
                                        VisitIEN = baseLevel.Piece("^", 8).ToIntDef(0)
                                };
                        // The place keeps only the text before the first '~', so "HOME~2" becomes
                        // "HOME". A place that is exactly "~" is left as it is.
                        if (inj.Place != "~")
                        {
                            if (inj.Place.Contains("~"))
                            {
                                string place = inj.Place.Substring(0, inj.Place.IndexOf('~'));
                                inj.Place = place;
                            }
                        }
                        if (inj.VisitIEN == 0 && Context.Encounter.Handle != inj.VisitIEN)
                            inj.Episodicity = "REVISIT";

                        // Each "H" row replaces Injury, so when several are present the last one
                        // is kept.
                        record.Injury = inj;

                        break;
                    case "N":
                        // EnteredDate defaults to the host time when piece 7 is empty. Otherwise
                        // Convert.ToDateTime parses it, and it throws on bad text outside any
                        // catch.
                        CommentRecord n =
                                new CommentRecord
                                {
                                        FacilityIEN = baseLevel.Piece("^", 2).ToIntDef(0),
                                        CommentIEN = baseLevel.Piece("^", 3).ToIntDef(0),
                                        Number = baseLevel.Piece("^", 4),
                                        Narrative = baseLevel.Piece("^", 5),
                                        Status = baseLevel.Piece("^", 6),
                                        EnteredDate = string.IsNullOrEmpty(baseLevel.Piece("^", 7))
                                                          ? Context.Session.HostDateTime
                                                          : Convert.ToDateTime(baseLevel.Piece("^", 7)),
                                        Author = baseLevel.Piece("^", 8),
                                        ProblemIEN = problemIEN.ToIntDef(0)
                                };
                        record.Comments.Add(n);
                        break;
                    case "Q":
                        // Qualifiers start selected with Delete "0", and their EnteredDate is kept
                        // as raw text.
                        QualifierRecord q = new QualifierRecord
                                            {
                                                    Type = baseLevel.Piece("^", 2),
                                                    IEN = baseLevel.Piece("^", 3).ToIntDef(0),
                                                    SNOMEDConceptID = baseLevel.Piece("^", 4),
                                                    Term = baseLevel.Piece("^", 5),
                                                    EnteredByIEN = baseLevel.Piece("^", 6).ToIntDef(0),
                                                    EnteredDate = baseLevel.Piece("^", 7),
                                                    Delete = "0",
                                                    IsSelected = true
                                            };
                        record.Qualifiers.Add(q);
                        break;
                    case "G":
                        PlanningInstruction g =
                                new PlanningInstruction
                                {
                                        IEN = baseLevel.Piece("^", 2).ToIntDef(0),
                                        ProblemIEN = baseLevel.Piece("^", 3).ToIntDef(0),
                                        Author = baseLevel.Piece("^", 4),
                                        EnteredDate = string.IsNullOrEmpty(baseLevel.Piece("^", 5))
                                                          ? Context.Session.HostDateTime
                                                          : Convert.ToDateTime(baseLevel.Piece("^", 5)),
                                        RecStatus = baseLevel.Piece("^", 6)
                                };
                        if (!string.IsNullOrEmpty(baseLevel.Piece("^", 7))) g.SignedDate = Convert.ToDateTime(baseLevel.Piece("^", 7));
                        // Goal notes with status "I", "REPLACED" or "R" are not added.
                        // whichCollection becomes null so that their "~t" lines are dropped
                        // instead of being attached to the previous note.
                        if (g.RecStatus == "I" || g.RecStatus == "REPLACED" || g.RecStatus == "R")
                        {
                            whichCollection = null;
                        }
                        else
                        {
                            record.GoalNotes.Add(g);
                            whichCollection = "GoalNotes";
                        }
                        break;
                    case "C":
                        PlanningInstruction c =
                                new PlanningInstruction
                                {
                                        IEN = baseLevel.Piece("^", 2).ToIntDef(0),
                                        ProblemIEN = baseLevel.Piece("^", 3).ToIntDef(0),
                                        Author = baseLevel.Piece("^", 4),
                                        EnteredDate = string.IsNullOrEmpty(baseLevel.Piece("^", 5))
                                                          ? Context.Session.HostDateTime
                                                          : Convert.ToDateTime(baseLevel.Piece("^", 5)),
                                        RecStatus = baseLevel.Piece("^", 6)
                                };
                        if (!string.IsNullOrEmpty(baseLevel.Piece("^", 7))) c.SignedDate = Convert.ToDateTime(baseLevel.Piece("^", 7));
                        // Inactive care plans are handled like goal notes: they are not added, and
                        // their text lines are dropped.
                        if (c.RecStatus == "I" || c.RecStatus == "REPLACED" || c.RecStatus == "R")
                        {
                            whichCollection = null;
                        }
                        else
                        {
                            record.CarePlans.Add(c);
                            whichCollection = "CarePlans";
                        }

                        break;
                    case "I":
                        // VisitDate goes through Convert.ToDateTime, so an empty piece 4 throws.
                        // EnteredDate goes through MsParseExact, which also accepts a date alone
                        // or a time alone.
                        VisitInstruction i =
                                new VisitInstruction
                                {
                                        IEN = baseLevel.Piece("^", 2),
                                        ProblemIEN = baseLevel.Piece("^", 3),
                                        VisitDate = Convert.ToDateTime(baseLevel.Piece("^", 4)),
                                        Facility = baseLevel.Piece("^", 5),
                                        ProviderIEN = baseLevel.Piece("^", 6),
                                        Location = baseLevel.Piece("^", 7),
                                        EnteredDate = MsParseExact(baseLevel.Piece("^", 8)),
                                        VisitIEN = baseLevel.Piece("^", 9),
                                        VisitCategory = baseLevel.Piece("^", 10),
                                        IsLocked = baseLevel.Piece("^", 11) == "1",
                                        ProviderName = baseLevel.Piece("^", 12)
                                };
                        // SignedDate is set only when piece 13 is non-empty; otherwise it keeps
                        // the value the VisitInstruction starts with.
                        if (!string.IsNullOrEmpty(baseLevel.Piece("^", 13))) i.SignedDate = Convert.ToDateTime(baseLevel.Piece("^", 13));
                        if (i.Status == "I" || i.Status == "REPLACED" || i.Status == "R")
                        {
                            whichCollection = null;
                        }
                        else
                        {
                            record.VisitInstructions.Add(i);
                            whichCollection = "VisitInstructions";
                        }
                        break;
                    case "T":
                        // A treatment row needs parsable dates in pieces 5 and 9. PatientIEN
                        // always comes from the current patient's handle, not from the row, and
                        // the record starts selected.
                        TreatmentRecord t = new TreatmentRecord
                                            {
                                                    IEN = baseLevel.Piece("^", 2),
                                                    SNOMEDConceptID = baseLevel.Piece("^", 3),
                                                    ProblemIEN = baseLevel.Piece("^", 4),
                                                    VisitDate = Convert.ToDateTime(baseLevel.Piece("^", 5)),
                                                    Facility = baseLevel.Piece("^", 6),
                                                    ProviderIEN = baseLevel.Piece("^", 7),
                                                    Location = baseLevel.Piece("^", 8),
                                                    EnteredDate = Convert.ToDateTime(baseLevel.Piece("^", 9)),
                                                    VisitIEN = baseLevel.Piece("^", 10),
                                                    VisitCategory = baseLevel.Piece("^", 11),
                                                    IsLocked = baseLevel.Piece("^", 12) == "1",
                                                    ProviderName = baseLevel.Piece("^", 13),
                                                    SNOMEDDesc = baseLevel.Piece("^", 14),
                                                    PatientIEN = Context.Patient.Handle.ToString(),
                                                    IsSelected = true
                                            };
                        record.Treatments.Add(t);
                        break;
                    case "S":
                        ServiceRecord sr = new ServiceRecord
                                           {
                                                   ServiceName = baseLevel.Piece("^", 2),
                                                   ConsultDate = Convert.ToDateTime(baseLevel.Piece("^", 3)),
                                                   Status = baseLevel.Piece("^", 4),
                                                   ProviderIEN = baseLevel.Piece("^", 5),
                                                   ProviderName = baseLevel.Piece("^", 6)
                                           };
                        record.Services.Add(sr);
                        break;
                    case "R":
                        Referral r = new Referral
                                     {
                                             ReferralName = baseLevel.Piece("^", 2),
                                             ReferralDate = Convert.ToDateTime(baseLevel.Piece("^", 3).Replace('@', ' ')),
                                             Status = baseLevel.Piece("^", 4),
                                             ProviderIEN = baseLevel.Piece("^", 5).ToIntDef(0),
                                             ProviderName = baseLevel.Piece("^", 6)
                                     };
                        record.Referrals.Add(r);
                        break;
                    case "E":
                        EducationRecord e = new EducationRecord
                                            {
                                                    Topic = baseLevel.Piece("^", 2),
                                                    EducationDate = Convert.ToDateTime(baseLevel.Piece("^", 3).Replace('@', ' ')),
                                                    ProviderIEN = baseLevel.Piece("^", 4).ToIntDef(0),
                                                    ProviderName = baseLevel.Piece("^", 5)
                                            };
                        record.Educations.Add(e);
                        break;
                    // A text row's second piece, trimmed, goes to the last record of the
                    // collection named by whichCollection. Row kinds that do not set
                    // whichCollection leave it unchanged, so text rows after them still attach to
                    // the last planning record opened.
                    case "~t":
                        string line = baseLevel.Piece("^", 2).Trim();
                        if (whichCollection != null)
                        {
                            int sl;
                            switch (whichCollection)
                            {
                                case "GoalNotes":
                                    sl = record.GoalNotes.Count;
                                    // Count - 1 addresses the record appended by the header row.
                                    // whichCollection is set only right after an Add, so the
                                    // collection is never empty here.
                                    record.GoalNotes[sl - 1].Texts.AddRow(line);
                                    break;
                                case "CarePlans":
                                    sl = record.CarePlans.Count;
                                    record.CarePlans[sl - 1].Texts.AddRow(line);
                                    break;
                                case "VisitInstructions":
                                    sl = record.VisitInstructions.Count;
                                    record.VisitInstructions[sl - 1].Texts.AddRow(line);
                                    break;
                            }
                        }
                        break;
                }
            }
        }
        #endregion
    }
}
