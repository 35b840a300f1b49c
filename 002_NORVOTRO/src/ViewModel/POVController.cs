/*
 * Builds purpose-of-visit view models for a list of problem identifier strings, either returning a
 * bound view or running the main view model's POV command after guard checks. Both paths create a
 * MainViewModel that also hands back a visit context, load each problem into its selected list,
 * and copy that list into an observable collection for a POVViewModel. Both also attach a change
 * manager over the same selected list. Exceptions are caught and shown in a message box titled
 * with the calling method's name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Forms;
using NORVOTRO.Util;
using CSS_Patient;
using static CDACommon.VueCentric.Context;

namespace NORVOTRO.ViewModel
{
    public class POVController : IDisposable
    {
        public POVController() { }

        /// <summary>
        /// Returns null after showing the message when any step throws; unlike LaunchPov it does
        /// not call LoadProblems_Full first and does no guard checks.
        /// </summary>
        public View.POVView CreatePOVView(ICSS_Patient patient, List<string> probIENs)
        {
            try
            {
                MainViewModel mainVM = new MainViewModel(out NORVOTRO.Model.VisitContext vContext);
                foreach(string problem in probIENs)
                {
                    ProblemViewModel probVM = mainVM.LoadProblemVM(problem.ToIntDef(0), true);
                    mainVM.SelectedProblemViewModels.Add(probVM);
                }
                POVViewModel povVM = new POVViewModel(mainVM, vContext);

                // Additional setup for POV view
                ObservableCollection<ProblemViewModel> problemVMs = new ObservableCollection<ProblemViewModel>();
                foreach (ProblemViewModel problemVM in mainVM.SelectedProblemViewModels)
                {
                    problemVMs.Add(problemVM);
                }
                povVM.ProblemViewModels = problemVMs;
                // The change manager gets mainVM.SelectedProblemViewModels, not the copied
                // collection, so it works over the list filled by the loop above.
                povVM.ChangeManager = new RPCChangeManager(mainVM.SelectedProblemViewModels);

                return new View.POVView { DataContext = povVM };
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "POVController " + GetCurrentMethod());
            }
            return null;
        }


        public void LaunchPov(List<string> selectedProblemIENs)
        {
            // Checks run in order: session, then visit, then problem count; the first that fails
            // shows its message and returns before any view model is created.
            if (string.IsNullOrEmpty(Session.SessionID.ToString()))
            {
                MessageBox.Show("No session information provided.", "POVController " + GetCurrentMethod());
                return;
            }
            else if (string.IsNullOrEmpty(Encounter.VisitID))
            {
                MessageBox.Show("Please select a visit before accessing the Purpose of Visit Functionality.", "POVController " + GetCurrentMethod());
                return;
            }
            else if (selectedProblemIENs.Count == 0)
            {
                MessageBox.Show("No Problem ID supplied.", "POVController " + GetCurrentMethod());
                return;
            }

            try
            {
                MainViewModel mainVM = new MainViewModel(out NORVOTRO.Model.VisitContext vContext);
                // The full problem list is loaded before the selected problems are looked up.
                mainVM.LoadProblems_Full();
                foreach (string problem in selectedProblemIENs)
                {
                    ProblemViewModel probVM = mainVM.LoadProblemVM(problem.ToIntDef(0), true);
                    mainVM.SelectedProblemViewModels.Add(probVM);
                }
                ObservableCollection<ProblemViewModel> problemVMs = new ObservableCollection<ProblemViewModel>();
                foreach (ProblemViewModel problemVM in mainVM.SelectedProblemViewModels)
                {
                    problemVMs.Add(problemVM);
                    // Each pass overwrites SelectedProblemViewModel, so after the loop it holds
                    // the last one; for problems A, B, C it ends on C.
                    mainVM.SelectedProblemViewModel = problemVM;
                }


                POVViewModel povVM = new POVViewModel(mainVM, vContext);
                povVM.ProblemViewModels = problemVMs;

                RPCChangeManager changeManager = new RPCChangeManager(mainVM.SelectedProblemViewModels);
                povVM.ChangeManager = changeManager;
                // The command runs with a null parameter once the view model and change manager
                // are set up.
                mainVM.POVCommand.Execute(null);
            }
            catch (Exception ex)
            {
                // This path adds the stack trace to the message, which CreatePOVView does not.
                MessageBox.Show(ex.Message + "\r\n\r\nStack Trace: " + ex.StackTrace, "POVController " + GetCurrentMethod());
            }
        }

        /// <summary>
        /// NoInlining keeps this method in its own stack frame, so frame 1 is the caller; called
        /// from LaunchPov it returns "LaunchPov".
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        string GetCurrentMethod()  // Gets the method name called for exceptions use.
        {

            StackTrace st = new StackTrace();
            StackFrame sf = st.GetFrame(1);

            return sf.GetMethod().Name;
        }
        public void Dispose() { }
    }
}
