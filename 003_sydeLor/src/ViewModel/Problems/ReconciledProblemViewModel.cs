/*
 * Adds a list of reconciled problem records to the problem view model and passes the duplicate
 * checker to the base constructor unchanged.
 */
using System.Collections.Generic;
using sydeLor.Model.Problems;
using sydeLor.Model;

namespace sydeLor.ViewModel.Problems
{
    #region Reconciled Problem

    public class ReconciledProblemViewModel : ProblemViewModel
    {
        private List<ReconciledProblemRecord> _reconciledProblems;

        public List<ReconciledProblemRecord> ReconciledProblems { get => _reconciledProblems; set => _reconciledProblems = value; }

        public ReconciledProblemViewModel(ISnomedDupeChecker dupeChecker) : base(dupeChecker)
        {
        }

    }
    #endregion
}
