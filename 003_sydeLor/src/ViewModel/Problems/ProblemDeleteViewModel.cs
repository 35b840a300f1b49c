/*
 * Backs the delete dialog of the problem section (NORVOTRO's ProblemDeleteView): NORVOTRO's delete
 * reasons (duplicate, entered in error, other with text) for one of the patient's problem rows.
 * Save hands the row to CloseCallback, close hands null.
 */
using System;
using System.Windows;

namespace sydeLor.ViewModel.Problems
{
    public class ProblemDeleteViewModel : NORVOTRO.ViewModel.CarePlanDeleteViewModel
    {
        public ProblemDeleteViewModel()
        {
            base.CloseCallback = answer => CloseCallback?.Invoke(answer == null ? null : Problem);
        }

        public Window Owner { get; set; }

        public RpmsProblemRecord Problem { get; set; }

        public new Action<RpmsProblemRecord> CloseCallback { get; set; }
    }
}
