/*
 * Carries the visit selected before a commit and the one selected after it. Either may be null
 * when no visit with a location was selected. Both are fixed at construction and cannot be changed
 * later.
 */
using System;

namespace sydeLor.Model.Problems
{
    /// <summary>
    /// Provides arguments for a VisitSelectionChanged event.
    /// </summary>
    public class VisitSelectionChangedEventArgs : EventArgs
    {
        public VisitSelectionChangedEventArgs(Visit originalSelection, Visit newSelection)
        {
            this.OriginalSelection = originalSelection;
            this.NewSelection = newSelection;
        }

        public Visit NewSelection { get; private set; }
        public Visit OriginalSelection { get; private set; }
    }
}
