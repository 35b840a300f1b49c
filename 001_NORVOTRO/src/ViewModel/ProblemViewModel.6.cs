/*
 * Handles the problem editor's education, qualifier and care-plan edits, resolves a SNOMED lookup
 * against existing problems, and builds the "latest" summaries shown for a problem. A lookup flows
 * from GetSNOMED, which parses a caret-delimited service reply into a ProblemRecord, through
 * ChosenProblem, which asks the repository for duplicate candidates and may show a picker dialog,
 * to ProcessChosenProblem, which either switches Problem to an existing record or copies the
 * looked-up attributes into it. Education and care-plan changes update the local lists first and
 * then the stored data, then refresh dependent views. All of these members share the Problem,
 * Qualifiers, CarePlans and GoalNotes state and the MVM parent's problem list.
 */
namespace NORVOTRO.ViewModel
{
    using MSC.VC.Common;
    using NORVOTRO.Base;
    using NORVOTRO.Interface.ViewModel;
    using NORVOTRO.Model;
    using NORVOTRO.Model.Repository;
    using NORVOTRO.Util;
    using NORVOTRO.View;
    using CIA_CSS;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Data;
    using BEHSNMDSvc;

    public partial class ProblemViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider, IComparable<ProblemViewModel>
    {
        /// <summary>
        /// Passing true appends a fresh copy of edu with IEN 0, so it is not yet stored, carrying
        /// only its topic and mnemonic. Passing false removes edu from the list and deletes the
        /// stored visit education by edu's IEN. A null edu changes nothing, but the notification
        /// and RePopulateCVGs still run.
        /// </summary>
        public void UpdateEducations(EducationRecord edu, bool value)
        {
            if (value)
            {
                if (edu != null)
                {
                    // When the encounter has IEN 0, the visit and provider IENs become 0 and the
                    // provider name empty, so the new entry is not tied to a visit.
                    var newEdu = new EducationRecord
                    {
                        Topic = edu.Topic,
                        EdMneumonic = edu.EdMneumonic,
                        IEN = 0,
                        VisitIEN = (Encounter.IEN == 0) ? 0 : Encounter.IEN,
                        ProviderIEN = (Encounter.IEN == 0) ? 0 : Encounter.ProviderIEN,
                        ProviderName = (Encounter.IEN == 0) ? "" : Encounter.ProviderName,
                        ProblemIEN = Problem.IEN,
                    };
                    // No existing entry with the same topic is looked for, so each call with true
                    // appends another record.
                    Problem.Educations.Add(newEdu);
                }
            }
            else
            {
                if (edu != null)
                {
                    Problem.Educations.Remove(edu);
                    ProblemRepos.DeleteVisitEducation(edu.IEN);
                }
            }

            NotifyPropertyChanged("HasAnyEducation");
            RePopulateCVGs();
        }

        /// <summary>
        /// Matches case-insensitively by upper-casing both sides. The problem's recorded educations
        /// are searched first, so a deselect gets the stored record, with its IEN, to remove. Only
        /// when none matches is EdSubtopics searched. No match in either list does nothing. A null
        /// value or a null mnemonic on a compared entry throws once the lambda runs.
        /// </summary>
        public void UpdateEducationsByMnemonic(string value, bool isSelected)
        {
            var edu = Problem.Educations.FirstOrDefault(e => (e.EdMneumonic.ToUpper() == value.ToUpper()));
            if (edu == null)
            {
                edu = EdSubtopics.FirstOrDefault(e => (e.EdMneumonic.ToUpper() == value.ToUpper()));
            }
            if (edu != null)
            {
                UpdateEducations(edu, isSelected);
            }
        }

        /// <summary>
        /// Same lookup as UpdateEducationsByMnemonic, but compares Topic instead of the mnemonic.
        /// </summary>
        public void UpdateEducationsByTopic(string value, bool isSelected)
        {
            var edu = Problem.Educations.FirstOrDefault(e => (e.Topic.ToUpper() == value.ToUpper()));
            if (edu == null)
            {
                edu = EdSubtopics.FirstOrDefault(e => (e.Topic.ToUpper() == value.ToUpper()));
            }
            if (edu != null)
            {
                UpdateEducations(edu, isSelected);
            }
        }

        /// <summary>
        /// Only raises change notifications so bound views re-read these properties. No data is
        /// reloaded here.
        /// </summary>
        public void UpdateProblemData()
        {
            NotifyPropertyChanged("LoginProviderLatestInfo");
            NotifyPropertyChanged("GoalNotes");
            NotifyPropertyChanged("CarePlans");
            NotifyPropertyChanged("VisitInstructions");
            NotifyPropertyChanged("OBNotes");
            NotifyPropertyChanged("CarePlanningActivities");
            NotifyPropertyChanged("SummaryAll");
            NotifyPropertyChanged("SummaryLatest");
            NotifyPropertyChanged("Problem");
        }

        #region Private Members

        /// <summary>
        /// A qualifier of type "S" overwrites the first existing "S" entry in place and returns, so
        /// this path never adds a second one. Other types, or an "S" when none exists yet, are
        /// appended as a new copy. Both paths stamp the current provider handle and the host time
        /// as a FileMan date string. Delete is copied only onto new entries.
        /// </summary>
        private void AddQualifier(QualifierRecord qualifierRecord)
        {
            if (qualifierRecord.Type == "S")
            {
                foreach (QualifierRecord qualifier in Qualifiers)
                {
                    if (qualifier.Type == "S")
                    {
                        qualifier.IEN = qualifierRecord.IEN;
                        qualifier.SNOMEDConceptID = qualifierRecord.SNOMEDConceptID;
                        qualifier.SNOMEDDescID = qualifierRecord.SNOMEDDescID;
                        qualifier.Term = qualifierRecord.Term;
                        qualifier.EnteredByIEN = Provider.Handle;
                        qualifier.EnteredDate = DateFunctions.DateToFMDateStr(Session.HostDateTime);
                        return;
                    }
                }
            }
            var newQualifier = new QualifierRecord
            {
                Type = qualifierRecord.Type,
                IEN = qualifierRecord.IEN,
                SNOMEDConceptID = qualifierRecord.SNOMEDConceptID,
                SNOMEDDescID = qualifierRecord.SNOMEDDescID,
                Term = qualifierRecord.Term,
                EnteredByIEN = Provider.Handle,
                EnteredDate = DateFunctions.DateToFMDateStr(Session.HostDateTime),
                Delete = qualifierRecord.Delete,
            };
            Qualifiers.Add(newQualifier);
        }

        /// <summary>
        /// For each current qualifier, finds the dialog entry with the same concept ID and type and
        /// marks it selected, so the dialog opens with it checked. Dialog values are kept where
        /// set; an empty string or a 0 counts as missing and is filled from the existing qualifier.
        /// </summary>
        private void CheckTheBoxOnExistingQualifiers(List<QualifierRecord> dialogQualifiers)
        {
            foreach (QualifierRecord qualifier in Qualifiers)
            {
                var dialogQualifier = FindQualifier(qualifier, dialogQualifiers);
                if (dialogQualifier != null)
                {
                    if (string.IsNullOrEmpty(dialogQualifier.SNOMEDDescID))
                    {
                        dialogQualifier.SNOMEDDescID = qualifier.SNOMEDDescID;
                    }
                    if (string.IsNullOrEmpty(dialogQualifier.Term))
                    {
                        dialogQualifier.Term = qualifier.Term;
                    }
                    if (dialogQualifier.EnteredByIEN == 0)
                    {
                        dialogQualifier.EnteredByIEN = qualifier.EnteredByIEN;
                    }
                    if (string.IsNullOrEmpty(dialogQualifier.EnteredDate))
                    {
                        dialogQualifier.EnteredDate = qualifier.EnteredDate;
                    }
                    if (dialogQualifier.IEN == 0)
                    {
                        dialogQualifier.IEN = qualifier.IEN;
                    }
                    dialogQualifier.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// A logical delete marks the plan entered in error with the given reason, while otherwise
        /// the instruction is removed by type and IEN. A null StatusOk counts as failure through ??
        /// false, so nothing local changes unless the repository reports success.
        /// </summary>
        private void DeleteCarePlan(PlanningInstruction pi, bool logicalDelete, string deleteType, string otherReason)
        {
            OperationResult result = logicalDelete ?
                ProblemRepos.SetCarePlanEnteredInError(pi, deleteType, otherReason)
                : ProblemRepos.DeleteInstruction(pi.IType, pi.IEN);
            if (result.StatusOk ?? false)
            {
                if (result.StatusOk ?? false)
                {
                    // Only care plans and goal notes have local lists here; other instruction
                    // types skip the removal but still get the reload below.
                    if (pi.IType == InstructionType.CarePlan)
                    {
                        CarePlans.Remove(pi);
                    }
                    else if (pi.IType == InstructionType.GoalNote)
                    {
                        GoalNotes.Remove(pi);
                    }
                    // Reloading Problem from MVM picks up the server's state after the delete
                    // before the dependent views are rebuilt.
                    Problem = MVM.LoadProblem(Problem);
                    RePopulateCVGs();
                }
            }
        }

        /// <summary>
        /// Keeps a ProblemUnitInfo only if some provider entry with the same Owner is selected;
        /// items of any other type are filtered out.
        /// </summary>
        private bool FilterInfoUnit(object item)
        {
            var pi = item as ProblemUnitInfo;
            return pi != null && ProviderInfos.Any(p => p.Owner == pi.Owner && p.IsSelected);
        }

        /// <summary>
        /// The filter is attached only when the default view is a ListCollectionView; otherwise the
        /// series stays unfiltered.
        /// </summary>
        private void FilterProviderTabs()
        {
            var view = CollectionViewSource.GetDefaultView(UnitInfoSeries) as ListCollectionView;
            if (view != null)
            {
                view.Filter = FilterInfoUnit;
            }
        }

        /// <summary>
        /// Keeps only selected ProblemUnitInfo items; anything else is rejected.
        /// </summary>
        private bool FilterUnitInfoSeries(object item)
        {
            var pi = item as ProblemUnitInfo;
            return pi != null && pi.IsSelected;
        }

        /// <summary>
        /// Two qualifiers match when both concept ID and type are equal; List.Find returns the
        /// first match, or null when there is none.
        /// </summary>
        private QualifierRecord FindQualifier(QualifierRecord qualifier, List<QualifierRecord> qualifiers)
        {
            return qualifiers.Find(qr => qr.SNOMEDConceptID == qualifier.SNOMEDConceptID && qr.Type == qualifier.Type);
        }

        private WordProcessingField GetEducationDetail()
        {
            var wp = new WordProcessingField();
            return wp;
        }

        /// <summary>
        /// The reply is caret-delimited with 1-based pieces. Fewer than three pieces shows a
        /// message and fails. An empty description ID or concept ID fails silently. For a reply
        /// shaped a^b^c^d^~^1^x^0, RequireLaterality is false because piece 5 is "~",
        /// DisplayLaterality is true, and RequireEpisodicity is false.
        /// </summary>
        private bool GetSNOMED(string snomedHint)
        {
            var snomed = (SNMDSVC)Session.FindServiceByProgID("BEHSNMDSVC.SNMDSVC");
            var rpcResult = snomed.ExecuteLaterality(snomedHint, true);
            if (rpcResult.PieceCount("^") < 3)
            {
                ShowMessage("APELON: Execute() returned: " + rpcResult + ", should return ( SNOMEDDescID ^ SNOMEDConceptID ^ SNOMEDDesc ).", "Not enough data from APELON : Execute()");
                return false;
            }
            if (rpcResult.Piece("^", 1) == "" || rpcResult.Piece("^", 2) == "")
                return false;
            ProblemRecord prob = new ProblemRecord
            {
                SNOMEDDescID = rpcResult.Piece("^", 1),
                SNOMEDConceptID = rpcResult.Piece("^", 2),
                SNOMEDDesc = rpcResult.Piece("^", 3),
                ICD = rpcResult.Piece("^", 4),
                RequireLaterality = rpcResult.Piece("^", 5) != "~",
                DisplayLaterality = rpcResult.Piece("^", 6) == "1",
                DefaultStatus = ProblemStatus.FromCode(rpcResult.Piece("^", 7)),
                RequireEpisodicity = rpcResult.Piece("^", 8) == "1",
            };
            // Carrying the edited problem's IEN lets ChosenProblem tell a match on this same
            // problem from a match on another one, since its checks compare IENs.
            if (InEditMode)
            {
                prob.IEN = Problem.IEN;
            }

            // Piece 5 is read twice: as the RequireLaterality flag above and as the laterality
            // record whose concept ID becomes Laterality.
            var result = new LateralityRecord(rpcResult.Piece("^", 5));
            prob.Laterality = result.SNOMEDConceptID;
            string action;
            // isSave is false here, so an exact match on another problem is reused with a notice
            // rather than blocked.
            LatDupRecord latDupRecord = ChosenProblem(prob, out action, false);
            return ProcessChosenProblem(prob, latDupRecord, action);
        }

        /// <summary>
        /// More than one candidate opens the picker dialog; one is taken directly; none gives null.
        /// A null result, including a dialog closed without a choice, calls InitPVM and, when
        /// saving, sets action to "DO NOT SAVE". While saving, an exact match with a different IEN
        /// shows a five-second (5000 ms) notice and blocks the save. Otherwise action is the
        /// candidate's Action, and a positive candidate IEN is copied onto problem.
        /// </summary>
        public LatDupRecord ChosenProblem(ProblemRecord problem, out string action, bool isSave)
        {
            var latlist = ProblemRepos.CheckForDuplication(problem, problem.IEN);
            LatDupRecord chosenProblem = (latlist.Count > 1) ? DisplayDupDialog(latlist, "De-Duplicate Problem") : latlist.FirstOrDefault();
            action = "";
            if (chosenProblem == null)
            {
                InitPVM();
                if (isSave)
                {
                    action = "DO NOT SAVE";
                }
                return null;
            }
            else
            {
                action = chosenProblem.Action;
                if (chosenProblem.ExactMatch && chosenProblem.IEN != problem.IEN)
                {
                    if (isSave)
                    {
                        AutoClosingMessageBox.Show(problem.SNOMEDDesc + " already exists, can not Save.", "De-Duplicate Problem", 5000);
                        action = "DO NOT SAVE";
                        return chosenProblem;
                    }
                }
                if (chosenProblem.IEN > 0)
                {
                    problem.IEN = chosenProblem.IEN;
                }
                if (chosenProblem.ExactMatch && chosenProblem.IEN > 0 && !isSave)
                {
                    AutoClosingMessageBox.Show(problem.SNOMEDDesc + " already exists, using existing Problem.", "De-Duplicate Problem", 5000);
                }
            }
            return chosenProblem;
        }

        /// <summary>
        /// Returns true when the chosen candidate has a positive IEN, meaning it is already stored.
        /// With "Select/Edit" and a different IEN, Problem is switched to that record, taken from
        /// the loaded list first and the repository second, fails if neither has it, keeps the
        /// looked-up default status, and skips the attribute copy. With the same IEN, attributes
        /// are copied only when the match is not exact. Every other case copies them.
        /// </summary>
        private bool ProcessChosenProblem(ProblemRecord prob, LatDupRecord chosenProblem, string action)
        {
            if (chosenProblem == null)
            {
                return false;
            }
            bool assignAttr = true;
            bool saveToDB = chosenProblem.IEN > 0;
            if ((chosenProblem.IEN > 0) && (action == "Select/Edit"))
            {
                if (chosenProblem.IEN != Problem.IEN)
                {
                    // switch the FullView to the selected problem
                    ProblemRecord p = null;
                    var pvm = MVM.AllProblems.FirstOrDefault(p2 => p2.Problem.IEN == chosenProblem.IEN);
                    if (pvm != null)
                        p = pvm.Problem;
                    if (p == null)
                        p = ProblemRepos.GetProblemRecord(chosenProblem.IEN, false);
                    if (p == null)
                        return false;
                    Problem = p;
                    Problem.DefaultStatus = prob.DefaultStatus;
                    assignAttr = false;
                }
                else
                {
                    assignAttr = !chosenProblem.ExactMatch;
                }
            }
            if (assignAttr)
            {
                Problem.SNOMEDDescID = prob.SNOMEDDescID;
                // Concept ID and description go through the view model's own properties rather
                // than directly onto Problem, unlike the surrounding fields.
                SNOMEDConceptID = prob.SNOMEDConceptID;
                SNOMEDDesc = prob.SNOMEDDesc;
                Problem.ICD = prob.ICD;
                Problem.RequireLaterality = prob.RequireLaterality;
                Problem.Laterality = prob.Laterality;
                Problem.DisplayLaterality = prob.DisplayLaterality;
                Problem.Status = prob.DefaultStatus;
                Problem.RequireEpisodicity = prob.RequireEpisodicity;
                // The asthma check runs only when an ICD code came back; otherwise IsAsthmaRelated
                // keeps its previous value.
                if (Problem.ICD != null)
                {
                    IsAsthmaRelated = ProblemRepos.IsAsthmaCode(Problem.ICD, Problem.SNOMEDDescID);
                }
            }
            // Raised on every path that gets past the null check, so bindings refresh even when
            // nothing was copied.
            NotifyPropertyChanged("SNOMEDDescPseudo");
            NotifyPropertyChanged("ProviderNarrative");
            NotifyPropertyChanged("ProviderText");
            NotifyPropertyChanged("Problem");
            return saveToDB;
        }

        /// <summary>
        /// ShowDialog blocks until the window closes, so selectedLat is read only after the
        /// callback has run. Closing the window any other way, or a null selection, returns null.
        /// </summary>
        private LatDupRecord DisplayDupDialog(List<LatDupRecord> latlist, string title)
        {
            LatDupRecord selectedLat = null;
            var context = new DuplicateLatViewModel
            {
                Title = title,
                LatList = latlist
            };
            

            var dlg = new DuplicateLatView
            {
                Context = context,
            };
            context.CloseCallback = (selected) =>
            {
                dlg.Close();
                if (selected != null)
                {
                    selectedLat = selected;
                }
            };
            dlg.ShowDialog();
            return selectedLat;
        }

        /// <summary>
        /// Returns null when there is no candidate or the dialog gives none. A candidate with IEN 0
        /// is not stored yet, so a new problem is created through MVM from its codes and returned.
        /// A different positive IEN returns that existing problem, from the loaded list or the
        /// repository. Otherwise the input problem comes back unchanged.
        /// </summary>
        public ProblemRecord POVEquivalentProblems(ProblemRecord problem)
        {
            var latlist = ProblemRepos.GetLateralityEquivalents(problem);
            LatDupRecord dupProblem = (latlist.Count > 1) ? DisplayDupDialog(latlist, "De-Duplicate Problem for POV") : latlist.FirstOrDefault();
            if (dupProblem == null)
                return null;
            if (dupProblem.IEN == 0)
            {
                var item = new ItemRecord { MappedICD = dupProblem.ICD, SNOMEDConceptID = dupProblem.SNOMEDConceptID, SNOMEDDesc = dupProblem.Desc, SNOMEDDescID = dupProblem.SNOMEDDescID, LateralityInfo = new LateralityRecord() };
                item.Laterality = dupProblem.Laterality;
                var pvm = MVM.AddNewProblemNI(item);
                problem = pvm.Problem;
            }
            else if (dupProblem.IEN != problem.IEN)
            {
                // switch the FullView to the selected problem
                var pvm = MVM.AllProblems.FirstOrDefault(p2 => p2.Problem.IEN == dupProblem.IEN);
                problem = (pvm != null) ? pvm.Problem : ProblemRepos.GetProblemRecord(dupProblem.IEN, false);
            }
            return problem;
        }

        /// <summary>
        /// Adds one row per distinct SNOMED description among the selected treatments, in
        /// first-seen order; descriptions A, B, A give rows A and B.
        /// </summary>
        private WordProcessingField GetTreatmentDetail()
        {
            var wp = new WordProcessingField();
            var distinctlist = SelectedTreatments.Select(s => s.SNOMEDDesc).Distinct().ToList();
            foreach (string displayCode in distinctlist)
            {
                wp.AddRow(displayCode);
            }
            return wp;
        }

        /// <summary>
        /// Without the e-signature service, only an error is shown and nothing is registered.
        /// Otherwise the group and four type codes are registered under the same group name,
        /// trailing space included.
        /// </summary>
        private void InitializeEsigService()
        {
            if (ESig == null)
            {
                ShowMessage("Error: BEHESigService.dll may be missing", "InitializeEsigService Error");
                return;
            }
            ESig.RegisterGroup("PROBLEM ");
            ESig.RegisterType(825, "PROBLEM ");
            ESig.RegisterType(828, "PROBLEM ");
            ESig.RegisterType(826, "PROBLEM ");
            ESig.RegisterType(827, "PROBLEM ");
        }

        /// <summary>
        /// Each source is cut down to the entries that share its newest date: treatments and visit
        /// instructions by VisitDate, educations by EducationDate. The texts are then joined in
        /// this order: instructions, educations, treatment descriptions. Union drops repeated
        /// strings. Any exception is shown as a message and leaves the list empty, since the
        /// assignment never completes.
        /// </summary>
        private List<string> LatestCarePlanningActivities()
        {
            var sa = new List<string>();
            try
            {
                var newestCPsQ = (from g in Problem.Treatments.GroupBy(tr => tr.VisitDate)
                                  orderby g.Key descending
                                  select g).Take(1)
                                 .SelectMany(t => t);
                var newestMCsQ = from n in newestCPsQ
                                 select n.SNOMEDDesc;

                var newestEDsQ = (from g in Problem.Educations.GroupBy(ed => ed.EducationDate)
                                  orderby g.Key descending
                                  select g).Take(1)
                                 .SelectMany(t => t);
                var newestEdsQ = from n in newestEDsQ
                                 select "Had " + n.NormalizedTopic + " education";

                var newestVIsQ = (from g in VisitInstructions.GroupBy(vi => vi.VisitDate)
                                  orderby g.Key descending
                                  select g).Take(1)
                                 .SelectMany(t => t);
                // Line breaks inside an instruction become spaces, so each activity stays on one
                // line.
                var newestVisQ = from n in newestVIsQ
                                 select "Given a Visit Instruction: " + n.Texts.Value.Replace("\r\n", " ");

                sa = newestVisQ.Union(newestEdsQ).Union(newestMCsQ).ToList();
            }
            catch (Exception e)
            {
                ShowMessage("Error: " + e.Message + "\r\n\r\nStack Trace\r\n" + e.StackTrace, "LatestCarePlanningActivities Error");
            }
            return sa;
        }

        /// <summary>
        /// Keeps the first entry per IEN, sorts newest EnteredDate first, then returns every plan
        /// entered on the same calendar day as the newest. Plans from day X at 10:00, day X at
        /// 08:00 and the day before give the first two. An empty list gives an empty result.
        /// </summary>
        private List<PlanningInstruction> LatestCarePlans()
        {
            var fullSeries = from g in Problem.CarePlans.GroupBy(g => g.IEN)
                             select g.FirstOrDefault();
            var carePlans = new List<PlanningInstruction>();
            carePlans.AddRange(fullSeries);
            carePlans.Sort((x, y) =>
            {
                return (DateTime.Compare(y.EnteredDate, x.EnteredDate));
            });

            List<PlanningInstruction> carePlanSeries = new List<PlanningInstruction>();
            var cLatest = carePlans.FirstOrDefault();
            if (cLatest != null)
                carePlanSeries.AddRange(carePlans.Where(pi => (pi.EnteredDate.Year == cLatest.EnteredDate.Year) && (pi.EnteredDate.Month == cLatest.EnteredDate.Month) && (pi.EnteredDate.Day == cLatest.EnteredDate.Day)));
            return carePlanSeries;
        }

        #endregion Private Members
    }
}
