/*
 * Backs the problem delete dialog: the reason check boxes of CarePlanDeleteViewModel (duplicate,
 * entered in error, other with text) give DeleteType and OtherReason. SaveCommand reports Problem
 * to CloseCallback, and CloseCommand reports null, so the caller deletes only on a non-null answer.
 */
using System;
using NORVOTRO.Model;

// ReSharper disable once CheckNamespace
namespace NORVOTRO.ViewModel
{
    public class ProblemDeleteViewModel : CarePlanDeleteViewModel
    {
        public ProblemDeleteViewModel()
        {
            base.CloseCallback = answer => CloseCallback?.Invoke(answer == null ? null : Problem);
        }

        public ProblemRecord Problem { get; set; }

        public new Action<ProblemRecord> CloseCallback { get; set; }
    }
}
