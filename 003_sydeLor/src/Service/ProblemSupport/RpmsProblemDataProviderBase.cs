/*
 * Turns text rows from the records server into RpmsProblemRecord objects, either as full records
 * or as stubs that carry only the IEN, provider text, SNOMED concept and ICD. RetrieveAll and
 * RetrieveOne each make one remote call. RetrieveAll first cuts the flat result into one block per
 * problem at each row starting "P^", and every block goes through ApplyRowData, which switches on
 * each row's first piece. Rows starting "~t" hold text lines that attach to the most recent goal,
 * care plan or visit instruction, so row order matters throughout. PopulateCVGs reloads only the
 * goal, care plan, service and visit instruction data of one problem. Derived classes supply
 * asynchronous loading, cancellation and disposal.
 */
namespace sydeLor.Service.ProblemSupport
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using MSC.VC.Common.Extensions;

	using System.Threading;

	using MSC.VC.Common;
	using CDACommon.Service.Message;
	using MSC.VC.Common.Service.Logging;
	using CDACommon.Debug;
	using CDACommon.VueCentric;

	using sydeLor.Model;
	using sydeLor.Model.Problems;
	using sydeLor.ViewModel.Problems;
	using sydeLor.Util;
	using NORVOTRO.Model;
	using VisitInstruction = sydeLor.Model.Problems.VisitInstruction;
	using TreatmentRecord = sydeLor.Model.Problems.TreatmentRecord;

	public abstract class RpmsProblemDataProviderBase : IRecordDataProvider<RpmsProblemRecord>, IDisposable
	{

		/// <summary>
		/// Left unset, this is Background, because that member is given the value 0 and an enum
		/// property starts at zero.
		/// </summary>
		public RpcStrategy RpcMode { get; set; }

		public abstract void CancelActiveAsyncRequests();

		#region IRecordDataProvider<RpmsProblemRecord>

		/// <summary>
		/// Rebuilds the planning data of an already loaded problem from its own call, dispatching
		/// each row on its leading letter and attaching "~t" text rows to the parent row read just
		/// before them.
		/// </summary>
		public static void PopulateCVGs(RpmsProblemRecord problem)
		{
			var carePlanData = ProblemRecordsRepository.GetCarePlanData(problem.IEN, 999); //<---- this returns many records, need to separate them both for plan instructions and careplans

			// Clearing first makes a repeat call replace goal notes, care plans, services and visit
			// instructions rather than duplicate them.
			problem.GoalNotes.Clear();
			problem.Services.Clear();
			problem.CarePlans.Clear();
			problem.VisitInstructions.Clear();

			// These remember the last parent row, so a following "~t" row knows which list and
			// which record its text belongs to; the checks below compare list references, not
			// contents.
			object destinationCollection = null;
			object parentRecord = null;
			foreach (var rowString in carePlanData)
			{
				if (rowString.StartsWith("G"))
				{
					destinationCollection = problem.GoalNotes;
					if (problem.GoalNotes != null)
					{
						parentRecord = LoadPlanningInstructionRecord(rowString);
						problem.GoalNotes.Add((PlanningInstruction)parentRecord);
					}
				}
				else if (rowString.StartsWith("C"))
				{
					destinationCollection = problem.CarePlans;
					if (problem.CarePlans != null)
					{
						parentRecord = LoadPlanningInstructionRecord(rowString);
						problem.CarePlans.Add((PlanningInstruction)parentRecord);
					}
				}
				else if (rowString.StartsWith("S"))
				{
					// Service rows take no text, so clearing the destination here makes any "~t"
					// rows that follow fall through every branch and be dropped.
					destinationCollection = null;
					parentRecord = LoadServiceRecord(rowString);
					problem.Services.Add((ServiceRecord)parentRecord);
				}
				else if (rowString.StartsWith("I"))
				{
					destinationCollection = problem.VisitInstructions;
					if (problem.VisitInstructions != null)
					{
						parentRecord = LoadVisitInstructionRecord(rowString);
						problem.VisitInstructions.Add((VisitInstruction)parentRecord);
					}
				}
				else if (rowString.StartsWith("~t"))
				{
					// word processing field and must be child of last G or I record
					if (destinationCollection == problem.GoalNotes)
					{
						// multiple are returned for same GoalNote; there will be a new row starting with ~t until that changes, keep writing not replace
						var tmpGoalNote = (PlanningInstruction)parentRecord;

						if (tmpGoalNote != null)
						{
							// LoadWordProcessingField appends, so consecutive "~t" rows build up
							// the text line by line, in order.
							LoadWordProcessingField(tmpGoalNote.Texts, rowString);
						}
					}
					else if (destinationCollection == problem.CarePlans)
					{
						var tmpInstruction = (PlanningInstruction)parentRecord;
						LoadWordProcessingField(tmpInstruction.Texts, rowString);
					}
					else if (destinationCollection == problem.VisitInstructions)
					{
						var tmpInstruction = (VisitInstruction)parentRecord;
						LoadWordProcessingField(tmpInstruction.Texts, rowString);
					}
				}
			}
		}

		/// <summary>
		/// Loads every problem of the current patient in one call and returns each as a full
		/// record, never as a stub.
		/// </summary>
		public virtual IEnumerable<RpmsProblemRecord> RetrieveAll(DetailsMode asyncDetails)
		{

			List<string> results = RpcClient.CallList("BGOPROB GET", new object[]
															{
															Context.Patient.Handle,
															"CAEOSPR",
															"A",
															999,
															1 //<-- Treatments Only
															});

			// For example, rows P^1, N^.., P^2, Q^.. become two blocks, [P^1, N^..] and [P^2,
			// Q^..], and each block fills one record.
			var rows = _splitIntoProblemDefinitions(results);

			List<RpmsProblemRecord> problems = new List<RpmsProblemRecord>();
			foreach (var dataRows in rows)
			{
				RpmsProblemRecord record = new RpmsProblemRecord();
				ApplyRowData(record, dataRows);
				record.IsRecordStub = false;
				problems.Add(record);
			}
			return problems;
		}

		/// <summary>
		/// Loads a single problem by IEN inside a performance-tracking scope, so the time spent is
		/// recorded with the IEN attached.
		/// </summary>
		public virtual RpmsProblemRecord RetrieveOne(string ien, DetailsMode asyncDetails)
		{
			using (PerformanceTrack.Track().Comment("Problem IEN: " + ien))
			{
				// Whitespace-only rows are dropped here, so they never reach ApplyRowData.
				var results = RpcClient.CallList("BGOPROB1 GETONE", new object[] { ien })
									   .Where(s => !string.IsNullOrEmpty(s.Trim())).ToList();

				// IEN is preset so the record keeps it even without a "P" row; a "P" row
				// overwrites it with piece 2.
				RpmsProblemRecord problem = new RpmsProblemRecord { IEN = ien };
				ApplyRowData(problem, results);
				problem.IsRecordStub = false;

				return problem;
			}
		}

		public abstract void RetrieveAllAsync(SynchronizationContext context, Action<IList<RpmsProblemRecord>> stubsRetrieved, Action completed = null);

		/// <summary>
		/// Fills an existing stub in place, so every holder of that same instance sees the loaded
		/// fields, and then clears IsRecordStub.
		/// </summary>
		protected static void _handleAsyncStubFill(RpmsProblemRecord record, IEnumerable<string> results)
		{
			ApplyRowData(record, results);
			record.IsRecordStub = false;
		}
		#endregion

		#region ApplyRowData

		/// <summary>
		/// Groups a flat row list into per-problem arrays, starting a new group at each row that
		/// begins with "P^". Rows before the first such row form a group of their own: X, P^1, A
		/// gives [X] and [P^1, A]. Empty input gives an empty list.
		/// </summary>
		protected static List<string[]> _splitIntoProblemDefinitions(IEnumerable<string> records)
		{
			var returnValue = new List<string[]>();

			List<string> currentSet = new List<string>();

			foreach (var curr in records)
			{
				if (curr.StartsWith("P^"))
				{
					// The first "P^" row of a fresh set just opens it; there is nothing to flush
					// yet.
					if (currentSet.Count == 0)
					{
						currentSet.Add(curr);
						continue;
					}
					else
					{
						// Flushes the finished group, then falls through so the current "P^" row
						// starts the next one.
						returnValue.Add(currentSet.ToArray());
						currentSet.Clear();

					}
				}

				currentSet.Add(curr);
			}

			// Flushes the last group, which no later "P^" row would close.
			if (currentSet.Count > 0)
				returnValue.Add(currentSet.ToArray());

			return returnValue;
		}

		/// <summary>
		/// Parses results of BGOPROB GETONE DATA PARAM1&amp;PARAM2
		/// </summary>
		/// <param name="record">record to fill</param>
		/// <param name="rowData">collection of results</param>
		protected static void ApplyRowData(RpmsProblemRecord record, IEnumerable<string> rowData)
		{
			// container names the list that last took a parent row, so "~t" rows can find their
			// target. ien keeps the IEN of the "P" row for comment records. Both are local, so
			// they reset on each call.
			var container = String.Empty;
			var ien = "";
			foreach (var line in rowData)
			{
				// Row kinds that match no case are ignored.
				switch (line.Piece(1))
				{
					case "P":
						// Only this case is guarded: a failure shows an error message and keeps
						// the fields already set, while bad dates in the other cases throw out of
						// this method.
						try
						{
							var tmpPieces8 = line.Piece(8); //<-- snomed pt
							record.IEN = line.Piece(2);
							record.SNOMEDConceptID = line.Piece(3);
							record.SNOMEDDescID = line.Piece(4);
							record.ProblemID = line.Piece(5);
							record.Status = ProblemStatus.FromCode(line.Piece(6));
							record.OnsetDate = IPDate.ToIPDate(line.Piece(7));
							// Piece 8 splits on "|": "Asthma|Mild asthma" gives SNOMEDDesc
							// "Asthma" and ProviderText "Mild asthma". Plain "Asthma" gives
							// ProviderText "", and so does any piece with more than two parts.
							record.SNOMEDDesc = tmpPieces8.Piece("|", 1).Trim();

							// initially set to empty, if there is a piece, set to correct value
							record.ProviderText = tmpPieces8.PieceCount("|") == 2 ? tmpPieces8.Piece("|", 2).Trim() : "";

							record.ICD = line.Piece(9);
							record.AdditionalICD = line.Piece(13);
							record.Location = Context.Session.SiteName;

							record.Class = line.Piece(11);
							record.PIP = line.Piece(12);


							// The live and DB flags are set from the same piece, so they start
							// equal; the same holds for IsPOV/IsDBPOV and
							// ProviderText/OriginalProviderText below.
							record.IsInpatientDx = line.Piece(14) == "1";
							record.IsDBInpatientDx = line.Piece(14) == "1";
							record.POVIEN = line.Piece(15);
							record.POVEver = line.Piece(16) == "1";
							record.IsAsthmaRelated = line.Piece(17) == "1";
							record.RequireAbNorm = line.Piece(18) == "1";
							record.RequireLaterality = line.Piece(19) == "1";
							record.Laterality = line.Piece(20);
							DateTime lastUpdatedDT;
							// LastEdit is set only when a 22nd piece exists and parses; otherwise
							// the record keeps its earlier value.
							if (line.PieceCount("^") > 21 &&
								line.Piece(22).TryToDateTime(out lastUpdatedDT))
							{
								record.LastEdit = lastUpdatedDT;
							}
							// An empty piece 21 leaves DefaultStatus as it was instead of decoding
							// an empty code.
							var defaultStatus = line.Piece(21);
							if (!string.IsNullOrEmpty(defaultStatus))
								record.DefaultStatus = ProblemStatus.FromCode(defaultStatus);

							// A problem counts as a POV exactly when piece 15 holds a non-empty
							// POV IEN.
							record.IsPOV = string.IsNullOrEmpty(record.POVIEN) ? false : true;
							record.IsDBPOV = string.IsNullOrEmpty(record.POVIEN) ? false : true;
							record.IsPersonalHistory = record.Class == "P";
							record.OriginalProviderText = record.ProviderText;

							// Class "P" overrides the status read from piece 6.
							if (record.IsPersonalHistory) record.Status = ProblemStatus.PersonalHx;

							// Empty or "0" maps to 999, so "3" gives 3 and "" gives 999. A
							// non-numeric piece throws and lands in the catch above, after all the
							// earlier fields were set.
							if (line.Piece(10).Length == 0 || line.Piece(10) == "0")
								record.Priority = 999;
							else
								record.Priority = Convert.ToInt16(line.Piece(10));

							// Saved for the "N" rows that follow; "N" rows that come before any
							// "P" row get an empty ProblemIEN.
							ien = record.IEN;
						}
						catch (Exception ex)
						{
							MessageService.ErrorMessage("Error constructing ProblemRecord objects FromRecords", ex, "Error in ProblemRecord FromRecord");
						}
						break;
					case "P1": //<-- Modifier Data
						// A missing or non-numeric frequency becomes 0.
						record.Frequency = line.Piece(2).ToIntDef(0);
						record.IsEyeRelated = line.Piece(3) == "1";
						var lastIPVisit = line.Piece(4);
						// Tried in order: empty or "0" means the host's current time, then a
						// FileMan date, then IPDate. If all fail, the value stays unchanged and
						// only a debug log line is written.
						if (string.IsNullOrEmpty(lastIPVisit) || lastIPVisit == "0")
							record.LastInpatientVisit = Context.Session.HostDateTime;
						else if (DateFunctions.IsFMDateTime(lastIPVisit))
							record.LastInpatientVisit = DateFunctions.FMDateStrToDate(lastIPVisit);
						
						// back-up: attempt to parse last inpatient visit date as IPDate
						else if (IPDate.TryParse(lastIPVisit, out var date))
							record.LastInpatientVisit = date.DateTime;
						else
							LogService.Debug($"Failed to parse last inpatient visit date: '{lastIPVisit}'");
						break;
					case "A":
						record.AsthmaClassification.Classification = line.Piece(2);
						record.AsthmaControl = line.Piece(3);
						record.AsthmaClassification.VAsthmaIEN = line.Piece(4).ToIntDef(0);

						// A non-empty VAsthmaIEN can only raise IsAsthmaRelated; it never clears a
						// flag that piece 17 already set.
						if (!record.IsAsthmaRelated)
							record.IsAsthmaRelated = record.AsthmaClassification.VAsthmaIEN != 0;
						break;

					case "H":
						// With no onset in piece 4, the host's current date is used.
						var dateString = string.IsNullOrEmpty(line.Piece(4)) ? Context.Session.HostDateTime.ToShortDateString() : line.Piece(4);
						var injuryRec = new InjuryRecord
											{
												Episodicity = line.Piece(2),
												AssociatedWith = line.Piece(3),
												Onset = IPDate.ToIPDate(dateString),
												Cause = line.Piece(5),
												Code = line.Piece(6),
												Place = line.Piece(7),
												VisitIEN = line.Piece(8).ToIntDef(0)
											};
						var tmpPlace = injuryRec.Place;

						// Place is cut at its first "~": "HOME~5" becomes "HOME", while a Place
						// that is exactly "~" stays as it is.
						if (tmpPlace != "~")
						{
							if (tmpPlace.Contains("~"))
							{
								tmpPlace = tmpPlace.Substring(0, tmpPlace.IndexOf('~'));
								injuryRec.Place = tmpPlace;
							}
						}
						// An injury tied to a visit other than the current encounter is marked
						// "REVISIT". A non-numeric VisitIEN compares as 0.
						if (injuryRec.VisitIEN != 0 && Context.Encounter.Handle != injuryRec.VisitIEN)
							injuryRec.Episodicity = "REVISIT";

						record.Injury = injuryRec;
						break;

					case "N":
						// A missing entered date falls back to the host's current time, and
						// ProblemIEN comes from the "P" row read earlier in this same block.
						var tmpComment = new CommentRecord
											 {
												 FacilityIEN = line.Piece(2).ToIntDef(0),
												 CommentIEN = line.Piece(3).ToIntDef(0),
												 Number = line.Piece(4),
												 Narrative = line.Piece(5),
												 Status = line.Piece(6),
												 EnteredDate = string.IsNullOrEmpty(line.Piece(7)) ? Context.Session.HostDateTime : Convert.ToDateTime(line.Piece(7)),
												 Author = line.Piece(8),
												 ProblemIEN = ien.ToIntDef(0)
											 };

						record.Comments.Add(tmpComment);
						break;

					case "Q":
						// Loaded qualifiers start selected and not marked for deletion.
						var tmpQual = new QualifierRecord
										  {
											  Type = line.Piece(2),
											  IEN = line.Piece(3).ToIntDef(0),
											  SNOMEDConceptID = line.Piece(4),
											  Term = line.Piece(5),
											  EnteredByIEN = line.Piece(6).ToIntDef(0),
											  EnteredDate = line.Piece(7),
											  Delete = "0",
											  IsSelected = true
										  };
						record.Qualifiers.Add(tmpQual);
						break;

					case "G":
						var tmpProblemG = new PlanningInstruction
											  {
												  IEN = line.Piece(2).ToIntDef(0),
												  ProblemIEN = line.Piece(3).ToIntDef(0),
												  Author = line.Piece(4),
												  EnteredDate = string.IsNullOrEmpty(line.Piece(5)) ? Context.Session.HostDateTime : Convert.ToDateTime(line.Piece(5)),
												  RecStatus = line.Piece(6),
											  };


						if (!string.IsNullOrEmpty(line.Piece(7))) tmpProblemG.SignedDate = Convert.ToDateTime(line.Piece(7));

						// Inactive or replaced goals are not added. Setting container to null
						// makes their following "~t" rows be skipped, not attached to an earlier
						// goal.
						if (tmpProblemG.RecStatus == "I" || tmpProblemG.RecStatus == "REPLACED" || tmpProblemG.RecStatus == "R")
						{
							container = null;
						}
						else
						{
							// From here on, "~t" rows append to this goal, which is now the last
							// item of GoalNotes.
							record.GoalNotes.Add(tmpProblemG);
							container = "GoalNotes";
						}
						break;

					case "C":
						var tmpProblemC = new PlanningInstruction
											  {
												  IEN = line.Piece(2).ToIntDef(0),
												  ProblemIEN = line.Piece(3).ToIntDef(0),
												  Author = line.Piece(4),
												  EnteredDate = string.IsNullOrEmpty(line.Piece(5)) ? Context.Session.HostDateTime : Convert.ToDateTime(line.Piece(5)),
												  RecStatus = line.Piece(6)
											  };

						if (!string.IsNullOrEmpty(line.Piece(7))) tmpProblemC.SignedDate = Convert.ToDateTime(line.Piece(7));

						if (tmpProblemC.RecStatus == "I" || tmpProblemC.RecStatus == "REPLACED" || tmpProblemC.RecStatus == "R")
						{
							container = null;
						}
						else
						{
							record.CarePlans.Add(tmpProblemC);
							container = "CarePlans";
						}
						break;
					case "I":
						// VisitDate must parse with Convert.ToDateTime or the method throws.
						// EnteredDate goes through MsParseExact, which rebuilds partial date and
						// time text first.
						var tmpProblemI = new VisitInstruction
											  {
												  IEN = line.Piece(2),
												  ProblemIEN = line.Piece(3),
												  VisitDate = Convert.ToDateTime(line.Piece(4)),
												  Facility = line.Piece(5),
												  ProviderIEN = line.Piece(6),
												  Location = line.Piece(7),
												  EnteredDate = MsParseExact(line.Piece(8)),
												  VisitIEN = line.Piece(9),
												  VisitCategory = line.Piece(10),
												  IsLocked = line.Piece(11) == "1",
												  ProviderName = line.Piece(12),
											  };

						if (!string.IsNullOrEmpty(line.Piece(13))) tmpProblemI.SignedDate = Convert.ToDateTime(line.Piece(13));

						if (tmpProblemI.Status == "I" || tmpProblemI.Status == "REPLACED" || tmpProblemI.Status == "R")
						{
							container = null;
						}
						else
						{
							record.VisitInstructions.Add(tmpProblemI);
							container = "VisitInstructions";
						}
						break;

					case "T":
						// Treatments always take the current context patient as PatientIEN and
						// start selected.
						var tmpProblemT = new TreatmentRecord
											  {
												  IEN = line.Piece(2),
												  SNOMEDConceptID = line.Piece(3),
												  ProblemIEN = line.Piece(4),
												  VisitDate = Convert.ToDateTime(line.Piece(5)),
												  Facility = line.Piece(6),
												  ProviderIEN = line.Piece(7),
												  Location = line.Piece(8),
												  EnteredDate = Convert.ToDateTime(line.Piece(9)),
												  VisitIEN = line.Piece(10),
												  VisitCategory = line.Piece(11),
												  IsLocked = line.Piece(12) == "1",
												  ProviderName = line.Piece(13),
												  SNOMEDDesc = line.Piece(14),
												  PatientIEN = Context.Patient.Handle.ToString(),
												  IsSelected = true
											  };

						record.Treatments.Add(tmpProblemT);
						break;

					// The consult date in piece 3 is parsed as is, with no "@" replacement.
					case "S": // Services
						var tmpService = new ServiceRecord
											 {
												 ServiceName = line.Piece(2),
												 ConsultDate = Convert.ToDateTime(line.Piece(3)),
												 Status = line.Piece(4),
												 ProviderIEN = line.Piece(5),
												 ProviderName = line.Piece(6)
											 };
						record.Services.Add(tmpService);
						break;

					case "R": //Referrals
						// "@" between date and time becomes a space before parsing:
						// "3/4/2020@14:30" is read as "3/4/2020 14:30". Education rows below do
						// the same.
						var tmpRef = new Referral
										 {
											 ReferralName = line.Piece(2),
											 ReferralDate = Convert.ToDateTime(line.Piece(3).Replace('@', ' ')),
											 Status = line.Piece(4),
											 ProviderIEN = line.Piece(5).ToIntDef(0),
											 ProviderName = line.Piece(6)
										 };
						record.Referrals.Add(tmpRef);
						break;

					case "E": // Education
						var tmpEd = new EducationRecord
										{
											Topic = line.Piece(2),
											EducationDate = Convert.ToDateTime(line.Piece(3).Replace('@', ' ')),
											ProviderIEN = line.Piece(4).ToIntDef(0),
											ProviderName = line.Piece(5)
										};
						record.Educations.Add(tmpEd);
						break;

					case "~t":
						// The text in piece 2 is trimmed, and it is dropped when no active parent
						// row is open.
						var tmpWPStr = line.Piece(2).Trim();
						if (container != null)
						{
							switch (container)
							{
								case "GoalNotes":
									// The line goes to the last item of the named list, which is
									// the parent row read most recently.
									var countG = record.GoalNotes.Count;
									record.GoalNotes[countG - 1].Texts.AddRow(tmpWPStr);
									break;
								case "CarePlans":
									var countC = record.CarePlans.Count;
									record.CarePlans[countC - 1].Texts.AddRow(tmpWPStr);
									break;
								case "VisitInstructions":
									var countI = record.VisitInstructions.Count;
									record.VisitInstructions[countI - 1].Texts.AddRow(tmpWPStr);
									break;
							}
						}
						break;
				}
			}
		}
		/// <summary>
		/// Appends the text after the first caret without trimming. The row must hold at least one
		/// caret, or pieces[1] is out of range.
		/// </summary>
		protected static void LoadWordProcessingField(WordProcessingField wp, string rowString)
		{
			var pieces = rowString.Split('^');
			wp.AddRow(pieces[1]);
		}

		#endregion

		#region Utility Methods

		/// <summary>
		/// Normalises a date, a time or both to "M/D/YYYY H:MM" before Convert.ToDateTime. When the
		/// trimmed text splits into at most one piece on spaces, it is read as a date if it contains "/"
		/// and otherwise as a time; else piece 1 is the date and piece 2 the time.
		/// </summary>
		protected static DateTime MsParseExact(string dateString)
		{
			var tmpMsTime = dateString.Trim();

			string datePart;
			string timePart;

			if (tmpMsTime.PieceCount(" ") <= 1)
			{
				if (tmpMsTime.Piece(" ", 1).Contains("/"))
				{
					datePart = GetProperDate(tmpMsTime.Piece(" ", 1));
					timePart = GetProperTime("");
				}
				else
				{
					datePart = GetProperDate("");
					timePart = GetProperTime(tmpMsTime.Piece(" ", 1));
				}
			}
			else
			{
				datePart = GetProperDate(tmpMsTime.Piece(" ", 1));
				timePart = GetProperTime(tmpMsTime.Piece(" ", 2));
			}

			// For example, "3/5/21 9:07:30" becomes "3/5/2021 9:07".
			var goodDate = datePart + " " + timePart;
			return Convert.ToDateTime(goodDate);

		}

		/// <summary>
		/// Missing parts keep the values of a default DateTime, month 1, day 1, year 1: "7/85"
		/// gives "7/1/1985" and "21" gives "1/1/2021". Any non-numeric part throws.
		/// </summary>
		private static string GetProperDate(string datestr)
		{
			var tmpdatestr = datestr.Trim();
			var toDate = new DateTime();

			var tmpMonth = toDate.Month;
			var tmpDay = toDate.Day;
			var tmpYear = toDate.Year;

			switch (tmpdatestr.PieceCount("/"))
			{
				case 3:
					tmpMonth = Convert.ToInt16(tmpdatestr.Piece("/", 1));
					tmpDay = Convert.ToInt16(tmpdatestr.Piece("/", 2));
					tmpYear = Convert.ToInt16(tmpdatestr.Piece("/", 3));
					// Two-digit years are windowed: 0 to 39 map to 2000-2039 and 40 to 99 to
					// 1940-1999, while four-digit years pass unchanged.
					if (tmpYear >= 0 && tmpYear < 40) tmpYear = tmpYear + 2000;
					if (tmpYear >= 40 && tmpYear < 100) tmpYear = tmpYear + 1900;
					break;
				case 2:
					tmpMonth = Convert.ToInt16(tmpdatestr.Piece("/", 1));
					tmpYear = Convert.ToInt16(tmpdatestr.Piece("/", 2));
					if (tmpYear >= 0 && tmpYear < 40) tmpYear = tmpYear + 2000;
					if (tmpYear >= 40 && tmpYear < 100) tmpYear = tmpYear + 1900;
					break;
				case 1:
					tmpYear = Convert.ToInt16(tmpdatestr.Piece("/", 1));
					if (tmpYear >= 0 && tmpYear < 40) tmpYear = tmpYear + 2000;
					if (tmpYear >= 40 && tmpYear < 100) tmpYear = tmpYear + 1900;
					break;
				case 0:
					break;
			}

			return string.Format("{0}/{1}/{2}", tmpMonth, tmpDay, tmpYear);
		}

		/// <summary>
		/// Hour and minute default to 0, so "14" gives "14:00". A non-numeric part throws.
		/// </summary>
		private static string GetProperTime(string timestr)
		{
			var toDate = new DateTime();
			var tmpHour = toDate.Hour;
			var tmpMinute = toDate.Minute;
			var tmptimestr = timestr.Trim();
			switch (tmptimestr.PieceCount(":"))
			{
				// Seconds, when present, are dropped.
				case 3:
					tmpHour = Convert.ToInt16(tmptimestr.Piece(":", 1));
					tmpMinute = Convert.ToInt16(tmptimestr.Piece(":", 2));
					break;
				case 2:
					tmpHour = Convert.ToInt16(tmptimestr.Piece(":", 1));
					tmpMinute = Convert.ToInt16(tmptimestr.Piece(":", 2));
					break;
				case 1:
					tmpHour = Convert.ToInt16(tmptimestr.Piece(":", 1));
					break;
				case 0:
					break;
			}
			// Minutes are padded to two digits: hour 9 and minute 7 give "9:07".
			return string.Format("{0}:{1:D2}", tmpHour, tmpMinute);
		}

		/// <summary>
		/// The row is split on "^", so pieces[0] is the type letter and each field sits one index
		/// lower than its Piece number in ApplyRowData. At least six pieces are required.
		/// </summary>
		private static PlanningInstruction LoadPlanningInstructionRecord(string rowString)
		{
			var pieces = rowString.Split('^');
			var record = new PlanningInstruction
			{
				IEN = pieces[1].ToIntDef(0),
				ProblemIEN = pieces[2].ToIntDef(0),
				Author = pieces[3],
				EnteredDate = Convert.ToDateTime(pieces[4]),
				RecStatus = pieces[5],
				SignedDate = DateTime.MinValue,
			};

			int pl = pieces.Length;
			// The signed date is read only when the row has exactly seven pieces; otherwise it
			// stays DateTime.MinValue.
			if (pl == 7)
			{
				if (!pieces[6].IsEmpty())
				{
					var tmpDate = Convert.ToDateTime(pieces[6]);
					// Dates not after 1/1/1920 count as unsigned and keep MinValue.
					var isDate = tmpDate > Convert.ToDateTime("1/1/1920");
					record.SignedDate = isDate ? tmpDate : DateTime.MinValue;
				}
			}
			return record;
		}

		/// <summary>
		/// Needs at least six caret pieces; the consult date must parse, or this throws.
		/// </summary>
		private static ServiceRecord LoadServiceRecord(string rowString)
		{
			var pieces = rowString.Split('^');
			var record = new ServiceRecord
							 {
								 ServiceName = pieces[1],
								 ConsultDate = Convert.ToDateTime(pieces[2]),
								 Status = pieces[3],
								 ProviderIEN = pieces[4],
								 ProviderName = pieces[5]
							 };
			return record;
		}

		/// <summary>
		/// Needs at least twelve pieces, with both dates parseable. A signed date is taken only
		/// when there are exactly thirteen pieces and the date is after 1/1/1920. Status is not set
		/// from the row.
		/// </summary>
		private static VisitInstruction LoadVisitInstructionRecord(string rowString)
		{
			var pieces = rowString.Split('^');
			var record = new VisitInstruction
			{
				IEN = pieces[1],
				ProblemIEN = pieces[2],
				VisitDate = Convert.ToDateTime(pieces[3]),
				Facility = pieces[4],
				ProviderIEN = pieces[5],
				Location = pieces[6],
				EnteredDate = Convert.ToDateTime(pieces[7]),
				VisitIEN = pieces[8],
				VisitCategory = pieces[9],
				IsLocked = pieces[10] == "1",
				ProviderName = pieces[11],
				SignedDate = DateTime.MinValue,
			};
			int pl = pieces.Length;
			if (pl == 13)
			{
				if (!pieces[12].IsEmpty())
				{
					var tmpDate = Convert.ToDateTime(pieces[12]);
					var isDate = tmpDate > Convert.ToDateTime("1/1/1920");
					if (isDate) record.SignedDate = tmpDate;
				}
			}

			return record;
		}

		#endregion
		/// <summary>
		/// Each input row describes one whole problem, so the output has one stub per row, in the
		/// same order.
		/// </summary>
		protected IList<RpmsProblemRecord> BuildManyStubs(IEnumerable<string> stubData)
		{
			List<RpmsProblemRecord> problems = new List<RpmsProblemRecord>();
			foreach (var str in stubData)
			{
				problems.Add(BuildOneStub(str));
			}
			return problems;
		}

		/// <summary>
		/// Stub rows are split with zero-based indexes: IEN, text, concept ID, ICD, so at least
		/// four pieces are needed. Leading and trailing "|" and spaces are trimmed, so "|Headache
		/// |" becomes "Headache".
		/// </summary>
		protected RpmsProblemRecord BuildOneStub(string stubData)
		{
			var pieces = stubData.Split('^');

			var result = new RpmsProblemRecord
			{
				IEN = pieces[0],
				ProviderText = pieces[1].Trim(new[] { '|', ' ' }),
				SNOMEDConceptID = pieces[2],
				ICD = pieces[3],

				IsRecordStub = true
			};

			return result;
		}
		public abstract void Dispose();
	}
}
