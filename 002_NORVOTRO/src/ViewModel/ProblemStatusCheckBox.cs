/*
 * Holds one check box's selection for a problem status by pairing a ProblemStatus with an
 * IsChecked flag. Both properties stay settable, so a view can update the selection after
 * construction.
 */
using NORVOTRO.Model;

namespace NORVOTRO.ViewModel
{
    /// <summary>
    /// This class is used to maintain state of check box selection for problem status.
    /// </summary>
    public class ProblemStatusCheckBox
    {
        /// <summary>
        /// Problem status represented by the check box.
        /// </summary>
        public ProblemStatus ProblemStatus { get; set; }

        /// <summary>
        /// Check box selection state.
        /// </summary>
        public bool IsChecked { get; set; }

        /// <summary>
        /// Constructor for a given problem status.
        /// </summary>
        /// <param name="problemStatus">Problem status of the check box.</param>
        /// <param name="checkState">Check Box State</param>
        public ProblemStatusCheckBox(ProblemStatus problemStatus, bool checkState)
        {
            ProblemStatus = problemStatus;
            IsChecked = checkState;
        }

        /// <summary>
        /// Constructor for generic Problem statuses 
        /// </summary>
        /// <param name="checkState">Check Box State</param>
        public ProblemStatusCheckBox(bool checkState)
        {
            // ProblemStatus is left at its default value, which is how a check box for generic
            // statuses is represented.
            IsChecked = checkState;
        }      
    }
}
