/*
 * Runs the OB note, visit instruction, care plan and goal note actions for one problem from
 * outside the grid. Each entry point checks the session, visit and problem ID, then builds a new
 * MainViewModel together with its VisitContext. It loads the problem's view model, attaches an
 * RPCChangeManager, turns on edit mode, sets the column code and executes the matching command on
 * the problem view model. Delete and inactivate first look up the item by IEN in the loaded
 * problem's lists and build a selection object from it, because those commands act on the selected
 * item. Failed checks show a message box titled with the calling method's name.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Util;
using NORVOTRO.ViewModel;
using CDACommon.VueCentric;

namespace NORVOTRO.ViewModel {
    public class CVGController {
        public CVGController() {
        }

        public CVGViewModel CvgViewModelResult { get; set; }

        /// <summary>
        /// Opens the add flow with the "OB" column preselected, then records the problem's
        /// education entries for the current visit. After a failed basic check it shows a message
        /// and returns.
        /// </summary>
        public void LaunchCvg(int problemIEN) {
            if (BasicsNotDefined(GetCurrentMethod(), problemIEN))
                return;

            VisitContext vc;
            var mainVm = new MainViewModel(out vc);
            mainVm.SelectedProblemViewModel = mainVm.LoadProblemVM(problemIEN, true);
            var vm = new CVGViewModel(mainVm.SelectedProblemViewModel) { Problem = mainVm.SelectedProblemViewModel.Problem, Title = "OB Notes / Visit Instructions / Care Plan / Goal Notes / Care Planning Activities", SelectedColumn = "OB", PVM = { ChangeManager = new RPCChangeManager(mainVm.SelectedProblemViewModels), InEditMode = true, SelectedGridColumn = "OB"} };
            // The visit IEN is taken from piece 4 of the ';'-delimited encounter visit string,
            // with 0 passed to ToIntDef as the default.
            vm.Problem.Visit.IEN = Context.Encounter.VisitStr.Piece(";", 4).ToIntDef(0);
            vm.PVM.AddCVGCommand.Execute(null);
            // Runs after the add command returns and uses the VisitContext visit IEN, not the one
            // set on the problem just above.
            ProblemRepos.AddVisitEducation(vm.Problem, vm.Problem.Educations.ToArray(), vc.Visit.IEN, vm.Problem.ComprehensionLevel, vm.Problem.ReadinessToLearn, vm.Problem.EducationDuration, false);
            // Exposed so the caller can inspect the view model after the flow; the other entry
            // points do not set it.
            CvgViewModelResult = vm;
        }

        /// <summary>
        /// Always returns true, even when a check fails and nothing is added; the same holds for
        /// DeleteCvg and InactivatePlanningInstruction.
        /// </summary>
        public bool AddCvg(int problemIEN, string selectedGridColumn) {
            LaunchCvgAdd(problemIEN, selectedGridColumn);
            return true;
        }

        public bool DeleteCvg(int problemIEN, int cvgIEN, string selectedGridColumn) {
            LaunchCvgDelete(problemIEN, cvgIEN, selectedGridColumn);
            return true;
        }

        public bool InactivatePlanningInstruction(int problemIEN, int cvgIEN, string selectedGridColumn) {
            InactivateCvg(problemIEN, cvgIEN, selectedGridColumn);
            return true;
        }

        private void LaunchCvgAdd(int problemIEN, string selectedGridColumn) {
            if (BasicsNotDefined(GetCurrentMethod(), problemIEN))
                return;
            VisitContext vc;
            var mainVm = new MainViewModel(out vc);
            var secondaryVm = mainVm.SelectedProblemViewModel = mainVm.LoadProblemVM(problemIEN, true);
            secondaryVm.Problem.Visit.IEN = vc.Visit.VisitStr.Piece(";", 4).ToIntDef(0);
            
           
            secondaryVm.ChangeManager = new RPCChangeManager(mainVm.SelectedProblemViewModels);
            secondaryVm.InEditMode = true;
            // Upper-casing lets callers pass "cp" or "Cp"; a null column throws here.
            secondaryVm.SelectedGridColumn = selectedGridColumn.ToUpper();
            secondaryVm.AddCVGCommand.Execute(null);
        }

        private void LaunchCvgDelete(int problemIEN, int cvgIEN, string selectedGridColumn ) {
            if (BasicsNotDefined(GetCurrentMethod(), problemIEN))
                return;
            

            // Upper-cased once, so the switch and the later comparisons match mixed-case input
            // such as "gn".
            selectedGridColumn = selectedGridColumn.ToUpper();

            VisitContext vc;
            var mainVm = new MainViewModel(out vc);
            mainVm.SelectedProblemViewModel = mainVm.LoadProblemVM(problemIEN, true);
            var vm = new CVGViewModel(mainVm.SelectedProblemViewModel) { Problem = mainVm.SelectedProblemViewModel.Problem, SelectedColumn = selectedGridColumn, PVM = { ChangeManager = new RPCChangeManager(mainVm.SelectedProblemViewModels), InEditMode = true, SelectedGridColumn = selectedGridColumn } };
            vm.Problem.Visit.IEN = vc.Visit.VisitStr.Piece(";", 4).ToIntDef(0);
           
            string storedText = "";
            DateTime storedSigned = DateTime.MinValue;
            // Find the cvg with this IEN in the appropriate list (in mainVM) and put its text into the selection to delete
            switch (selectedGridColumn) {
                // For care plans and goal notes, only the text with CR-LF pairs removed and the
                // signed date are kept here; the selection object is built after the switch. If
                // the IEN is not in the list, the method returns with no message and no delete.
                case "CP": {
                    var vi = mainVm.SelectedProblemViewModel.Problem.CarePlans.FirstOrDefault(c => c.IEN == cvgIEN);
                    if (vi == null) return;
                    storedText = vi.Texts.Value.Replace("\r\n", "");
                    storedSigned = vi.SignedDate;
                }
                    break;
                case "GN": {
                    var vi = mainVm.SelectedProblemViewModel.Problem.GoalNotes.FirstOrDefault(c => c.IEN == cvgIEN);
                    if (vi == null) return;
                    storedText = vi.Texts.Value.Replace("\r\n", "");
                    storedSigned = vi.SignedDate;
                }
                    break;
                // Visit instructions and OB notes get a full VisitInstruction built from the
                // current visit and session. It carries the stored IEN, signed date and text with
                // CR-LF pairs removed, and becomes the selection on vm.PVM.
                case "VI": {
                    var vi = mainVm.SelectedProblemViewModel.Problem.VisitInstructions.FirstOrDefault(v => v.IEN == cvgIEN);
                    if (vi == null) return;
                    var vis = new VisitInstruction(InstructionType.VisitIns) {
                        IEN = cvgIEN,
                        VisitIEN = vc.Visit.IEN,
                        VisitDate = vc.Visit.ResolvedVisitDate,
                        Facility = vc.Visit.Location.SIEN,
                        Location = vc.Visit.Location.Str,
                        ProblemIEN = problemIEN,
                        PatientIEN = Context.Patient.Handle,
                        ProviderIEN = Context.User.Handle,
                        EnteredDate = Context.Session.HostDateTime,
                        ProviderName = vc.Visit.Provider.Str,
                        SignedDate = vi.SignedDate,
                        // This removes the cr
                        Texts = { Value = vi.Texts.Value.Replace("\r\n","")}
                    };
                    vm.PVM.SelectedVisitInstruction = vis;
                }
                    break;
                case "OB": {
                    var vi = mainVm.SelectedProblemViewModel.Problem.OBNotes.FirstOrDefault(v => v.IEN == cvgIEN);
                    if (vi == null) return;
                    var vis = new VisitInstruction(InstructionType.OBNote) {
                                                                                IEN = cvgIEN,
                                                                                VisitIEN = vc.Visit.IEN,
                                                                                VisitDate = vc.Visit.ResolvedVisitDate,
                                                                                Facility = vc.Visit.Location.SIEN,
                                                                                Location = vc.Visit.Location.Str,
                                                                                ProblemIEN = problemIEN,
                                                                                PatientIEN = Context.Patient.Handle,
                                                                                ProviderIEN = Context.User.Handle,
                                                                                EnteredDate = Context.Session.HostDateTime,
                                                                                ProviderName = vc.Visit.Provider.Str,
                                                                                SignedDate = vi.SignedDate,
                                                                                // This removes the cr
                                                                                Texts = { Value = vi.Texts.Value.Replace("\r\n","") }
                                                                            };
                    vm.PVM.SelectedOBNote = vis;
                }
                    break;
            }
            if (selectedGridColumn == "CP" || selectedGridColumn == "GN") {
                // IType is chosen from the first letter of the column, so "CP" gives Plan and "GN"
                // gives Goal. Both the entered date and the event time come from the host session
                // time.
                var pi = new PlanningInstruction {
                                                     IEN = cvgIEN,
                                                     ProblemIEN = problemIEN,
                                                     PatientIEN = Context.Patient.Handle,
                                                     ProviderIEN = Context.User.Handle,
                                                     EnteredDate = Context.Session.HostDateTime,
                                                     EnteredByIEN = Context.User.Handle,
                                                     Event = Context.Session.HostDateTime,
                                                     IType = selectedGridColumn.Substring(0, 1) == "C" ? InstructionType.CarePlan : InstructionType.GoalNote,
                                                     Texts = { Value = storedText },
                                                     SignedDate = storedSigned
                                                 };
                // In this path the selection goes to mainVm.SelectedProblemViewModel, while
                // inactivation sets it on vm.PVM.
                if (selectedGridColumn == "CP")
                    mainVm.SelectedProblemViewModel.SelectedCarePlan = pi;
                else
                    mainVm.SelectedProblemViewModel.SelectedGoalNote = pi;
            }
            // Runs last, after the selection for the chosen column has been set.
            vm.PVM.DeleteCVGCommand.Execute(null);
        }

        private void InactivateCvg(int problemIEN, int cvgIEN, string selectedGridColumn) {
            selectedGridColumn = selectedGridColumn.ToUpper();
            // Only "CP" and "GN" can be inactivated. The column is checked before the session
            // checks, and an empty value gets its own message.
            if (selectedGridColumn != "CP" && selectedGridColumn != "GN") {
                if (selectedGridColumn.Length == 0)
                    MessageBox.Show("Please Provide a Care Plan Type {'CP' or 'GN'}", "CVGController " + (GetCurrentMethod()));
                else
                    MessageBox.Show("Invalid Care Plan Type: " + selectedGridColumn, "CVGController " + (GetCurrentMethod()));
                return;
            }
            if (BasicsNotDefined(GetCurrentMethod(), problemIEN))
                return;
            VisitContext vc;
            var mainVm = new MainViewModel(out vc);
            mainVm.SelectedProblemViewModel = mainVm.LoadProblemVM(problemIEN, true);
            var vm = new CVGViewModel(mainVm.SelectedProblemViewModel) { Problem = mainVm.SelectedProblemViewModel.Problem, SelectedColumn = selectedGridColumn, PVM = { ChangeManager = new RPCChangeManager(mainVm.SelectedProblemViewModels), InEditMode = true, SelectedGridColumn = selectedGridColumn } };
            vm.Problem.Visit.IEN = vc.Visit.VisitStr.Piece(";", 4).ToIntDef(0);
            
            string storedText = "";
            DateTime storedSigned = DateTime.MinValue;
            // Find the cvg with this IEN in the appropriate list (in mainVM) and put its text into the selection to inactivate
            bool exists = false;
            switch (selectedGridColumn) {
                case "CP": 
                    var vi = mainVm.SelectedProblemViewModel.Problem.CarePlans.FirstOrDefault(c => c.IEN==cvgIEN);
                    exists = (vi != null);
                    if (exists) {
                        storedText = vi.Texts.Value.Replace("\r\n", "");
                        storedSigned = vi.SignedDate;
                    }
                    break;
                case "GN":
                    var goalNote = mainVm.SelectedProblemViewModel.Problem.GoalNotes.FirstOrDefault(c => c.IEN == cvgIEN);
                    exists = (goalNote != null);
                    if (exists) {
                        storedText = goalNote.Texts.Value.Replace("\r\n", "");
                        storedSigned = goalNote.SignedDate;
                    }
                    break;
            }
            // Unlike delete, a missing IEN is reported in a message box and stops the method.
            if (!exists) {
                MessageBox.Show("IEN: " + cvgIEN + " was not found.  Check the CarePlan Type provided: " + mainVm.SelectedProblemViewModel.SelectedGridColumn,
                    "CVGController " + (GetCurrentMethod()));
                return;
            }
            // Built the same way as in the delete path, from the text and signed date found above.
            var pi = new PlanningInstruction {
                                                 IEN = cvgIEN,
                                                 ProblemIEN = problemIEN,
                                                 PatientIEN = Context.Patient.Handle,
                                                 ProviderIEN = Context.User.Handle,
                                                 EnteredDate = Context.Session.HostDateTime,
                                                 EnteredByIEN = Context.User.Handle,
                                                 Event = Context.Session.HostDateTime,
                                                 IType = selectedGridColumn.Substring(0, 1) == "C" ? InstructionType.CarePlan : InstructionType.GoalNote,
                                                 Texts = { Value = storedText },
                                                 SignedDate = storedSigned
                                             };
            if (selectedGridColumn=="CP")
                vm.PVM.SelectedCarePlan = pi;
            else if (selectedGridColumn == "GN")
                        vm.PVM.SelectedGoalNote = pi;
            // The selection is set on vm.PVM first, because the inactivate command acts on the
            // selected care plan or goal note.
            vm.PVM.InactivateCVGCommand.Execute(null);
        }

        /// <summary>
        /// NoInlining keeps this method as its own stack frame, so frame 1 is the caller whose name
        /// titles the message boxes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetCurrentMethod() {
            var st = new StackTrace();
            var sf = st.GetFrame(1);
            return sf.GetMethod().Name;
        }

        /// <summary>
        /// The checks run in order and stop at the first failure: session ID, then selected visit,
        /// then a non-zero problem IEN. Returns true when a check fails, after showing its message.
        /// </summary>
        private bool BasicsNotDefined(string method, int problemIEN) {
            if (string.IsNullOrEmpty(Context.Session.SessionID.ToString())) {
                MessageBox.Show("No session information provided.", "CVGController " + method);
                return true;
            }
            if (string.IsNullOrEmpty(Context.Encounter.VisitID)) {
                MessageBox.Show("Select a visit before accessing the OB Notes, Care Plan, Visit Instructions, and Goal Notes functionality.", "CVGController " + method);
                return true;
            }
            if (problemIEN == 0) {
                MessageBox.Show("No Problem ID supplied.", "CVGController " + method);
                return true;
            }
            return false;
        }
    }    
}
