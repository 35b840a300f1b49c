/*
 * Provides the commands for the RPMS problem list. The change, delete and reviewed-no-action
 * commands walk RpmsProblems, act on each record whose IsSelected flag is set, look up its
 * reconciled entry through CirPaneVM, set an action code on it, and then ask CirPaneVM to refresh
 * the reconciled list once. Change and delete open a dialog for each selected record in turn,
 * while reviewed-no-action sets the code directly. Exceptions are caught per command and shown in
 * a message box, so a failure partway through stops the loop but keeps codes already set.
 * CirPaneVM must be assigned before the commands are queried, since their enable checks read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows;

using sydeLor.Model.Problems;
using sydeLor.Model.ActionCodes;
using sydeLor.Views.Problems;


namespace sydeLor.ViewModel.Problems
{
    #region Rpms Problem

    public class RpmsProblemViewModel : ProblemViewModel
    {
        /// <summary>
        /// This property only gates whether commands are enabled. The commands themselves act on
        /// the IsSelected flags in RpmsProblems, which may cover more than this one record.
        /// </summary>
        private RpmsProblemRecord _SelectedRpmsProblem;
        private List<RpmsProblemRecord> _rpmsProblems;
        private CIRPaneViewModel _cirPaneVM;

        public RpmsProblemRecord SelectedRpmsProblem { get => _SelectedRpmsProblem; set => _SelectedRpmsProblem = value; }
        public List<RpmsProblemRecord> RpmsProblems { get => _rpmsProblems; set => _rpmsProblems = value; }
        public CIRPaneViewModel CirPaneVM { get => _cirPaneVM; set => _cirPaneVM = value; }


        public ICommand ProblemChangeCommand
        {
            get
            {
                return GetCommand("ProblemChangeCommand",
                  (cp) =>
                  {
                      try
                      {
                          foreach (RpmsProblemRecord rp in RpmsProblems)
                          {
                              if (rp.IsSelected)
                              {
                                  // The dialog edits rpr.Problem, so changes land on the
                                  // reconciled entry rather than on the RPMS record rp.
                                  ReconciledProblemRecord rpr = CirPaneVM.FindReconciled(rp);
                                  // An empty Visit is created only when none exists, leaving an
                                  // existing visit untouched.
                                  if (rpr.Problem.Visit == null)
                                  {
                                      rpr.Problem.Visit = new Visit();
                                  }
                                  ProblemView dlg = new ProblemView();
                                  ProblemViewModel vm = new ProblemViewModel
                                  {
                                      Owner = dlg,
                                      MVM = CirPaneVM.CirPaneProblemViewModel,
                                      Problem = rpr.Problem,
                                      Title = "Reconcile RPMS Problem",
                                      IsInEditMode = true
                                  };
                                  dlg.DataContext = vm;
                                  // A null result means the dialog was cancelled, so the action
                                  // code is left as it was. Edit mode is switched off either way.
                                  vm.CloseCallback = (pr) =>
                                  {
                                      dlg.Close();
                                      if (pr != null)
                                      {
                                          rpr.ActionCode = Code.AcRPMSChanged;
                                      }
                                      vm.IsInEditMode = false;
                                  };
                                  dlg.ShowDialog(Owner);
                              }
                          }
                          // The refresh runs once, after all selected records have been handled.
                          CirPaneVM.ReconciledProblemsRefresh();
                      }
                      catch (Exception ex)
                      {
                          MessageBox.Show(ex.Message, "Reconcile RPMS Problem Error");
                      }
                  },
                  (cp) => CirPaneVM.UnlockedVisitSelected && SelectedRpmsProblem != null
                  );
            }
        }



        public ICommand ProblemDeleteCommand
        {
            get
            {
                return GetCommand("ProblemDeleteCommand",
                  (cp) =>
                  {
                      try
                      {
                          foreach (RpmsProblemRecord rp in RpmsProblems)
                          {
                              if (rp.IsSelected)
                              {
                                  // Records with commitments, POV problems and inpatient diagnoses
                                  // are refused, which is the same test CanDelete applies to a
                                  // single selection.
                                  if (!rp.HasCommitments && !rp.Problem.IsPOV && !rp.Problem.IsInpatientDx)
                                  {
                                      ProblemDeleteView dlg = new ProblemDeleteView();
                                      ProblemDeleteViewModel vm = new ProblemDeleteViewModel
                                      {
                                          Owner = dlg,
                                          Problem = rp.Problem,
                                          Title = "Delete RPMS Problem"
                                      };
                                      // The cast throws if CirPane is not a Window, and the catch
                                      // below then shows that error.
                                      dlg.Owner = (Window)CirPaneVM.CirPane;
                                      dlg.DataContext = vm;
                                      vm.CloseCallback = (pr) =>
                                      {
                                          dlg.Close();
                                          if (pr != null)
                                          {
                                              // The lookup uses the problem returned by the
                                              // dialog. The delete type and reason are copied from
                                              // the dialog's view model onto the reconciled entry.
                                              ReconciledProblemRecord rpr = CirPaneVM.FindReconciled(pr);
                                              if (rpr != null)
                                              {
                                                  rpr.ActionCode = Code.AcRPMSEnteredInError;
                                                  rpr.DeleteType = vm.DeleteType;
                                                  rpr.OtherReason = vm.OtherReason;
                                              }
                                          }
                                      };
                                      dlg.ShowDialog(Owner);
                                  }
                                  else
                                      ShowMessage(Owner, "Unable to delete RPMS Problem " + rp.ProblemText +
                                          "\nThe problem is associated with a visit",
                                          "Delete RPMS Problem Warning");
                              }
                          }
                          CirPaneVM.ReconciledProblemsRefresh();
                      }
                      catch (Exception ex)
                      {
                          MessageBox.Show(ex.Message, "Delete RPMS Problem Error");
                      }
                  },
                  (cp) => CanDelete
                  );
            }
        }

        /// <summary>
        /// Worked example: with two records selected this returns true even if one has commitments,
        /// and the loop then shows a warning for that record instead of a dialog. With one or none
        /// selected, the full test runs on SelectedRpmsProblem.
        /// </summary>
        public bool CanDelete
        {
            get
            {
                if (!CirPaneVM.UnlockedVisitSelected)
                    return false;
                if (RpmsProblems.Count(rp => rp.IsSelected) > 1)
                    return true;
                if (SelectedRpmsProblem == null)
                    return false;
                return !SelectedRpmsProblem.HasCommitments && !SelectedRpmsProblem.Problem.IsPOV && !SelectedRpmsProblem.Problem.IsInpatientDx;
            }
        }

        public ICommand ProblemDetailsViewCommand
        {
            get
            {
                return GetCommand("ProblemDetailsViewCommand",
                  (cp) =>
                  {
                      try
                      {
                          ProblemDetailsView dlg = new ProblemDetailsView();
                          // The details dialog gets the whole CirPaneVM rather than the selected
                          // record, and its callback only closes the dialog.
                          ProblemDetailsViewModel vm = new ProblemDetailsViewModel(CirPaneVM)
                          {
                              Owner = dlg,
                              Title = "View Problem Details"
                          };
                          dlg.Context = vm;
                          vm.CloseCallback = (pr) =>
                          {
                              dlg.Close();
                          };
                          dlg.ShowDialog(Owner);
                      }
                      catch (Exception ex)
                      {
                          MessageBox.Show(ex.Message, "View Problem Details Error");
                      }
                  },
                  (cp) => SelectedRpmsProblem != null
                  );
            }
        }


        public ICommand ProblemReviewedNoActionCommand
        {
            get
            {
                return GetCommand("ProblemReviewedNoActionCommand",
                  (cp) =>
                  {
                      try
                      {
                          foreach (RpmsProblemRecord rp in RpmsProblems)
                          {
                              if (rp.IsSelected)
                              {
                                  // No dialog is shown here; every selected record's reconciled
                                  // entry is marked as reviewed with no action straight away.
                                  ReconciledProblemRecord rpr = CirPaneVM.FindReconciled(rp);
                                  rpr.ActionCode = Code.AcRPMSReviewedNoAction;
                              }
                          }

                          CirPaneVM.ReconciledProblemsRefresh();
                      }
                      catch (Exception ex)
                      {
                          MessageBox.Show(ex.Message, "Reviewed, No Action Error");
                      }
                  },
                  (cp) => CirPaneVM.UnlockedVisitSelected && SelectedRpmsProblem != null
                  );
            }
        }
    }

    #endregion
}
