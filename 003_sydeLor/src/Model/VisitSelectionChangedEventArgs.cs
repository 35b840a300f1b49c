/*
 * Carries the visits selected before and after a selection change; both are set once in the
 * constructor and cannot be changed from outside it.
 */
namespace sydeLor.Model
{
    using System;
    using NORVOTRO.Model;

    public class VisitSelectionChangedEventArgs : EventArgs
    {
        public Visit OriginalSelection { get; private set; }
        public Visit NewSelection { get; private set; }

        public VisitSelectionChangedEventArgs(Visit originalSelection, Visit newSelection)
        {
            OriginalSelection = originalSelection;
            NewSelection = newSelection;
        }
    }
}
