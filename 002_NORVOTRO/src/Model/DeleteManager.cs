/*
 * Marks a saved item for deletion, or takes the mark back: the deletion itself happens when the
 * POVs are saved. DeleteThis toggles the status; Revert says whether it took a mark back.
 */
namespace NORVOTRO.Model
{
    public class DeleteManager
    {
        public enum DeleteStatus
        {
            Empty,
            Delete
        }

        public DeleteManager(DeleteStatus status)
        {
            Status = status;
        }

        public DeleteStatus Status { get; set; }

        /// <summary>True when the last DeleteThis took the deletion mark back.</summary>
        public bool Revert { get; private set; }

        public DeleteStatus DeleteThis()
        {
            Revert = Status == DeleteStatus.Delete;
            Status = Revert ? DeleteStatus.Empty : DeleteStatus.Delete;
            return Status;
        }
    }
}
