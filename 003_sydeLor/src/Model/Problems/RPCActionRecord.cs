using sydeLor.Service.ProblemSupport;
using System.Windows.Input;

namespace sydeLor.Model.Problems
{
    public class RPCActionRecord
    {
        /// <summary>
        /// Shared by every instance. Each new record takes the next value, starting at zero.
        /// </summary>
        static private int _staticTimeSequence = 0;

        //  The time the action took place
        public int TimeSequence { get; set; }

        //  The action record
        private RPCAction ActionPerformed { get; set; }

        //  The problem ID of the action for this commit
        private string ProblemIEN { get; set; }

        //  A visual summary of the action being undone.
        private string RollbackExplanation { get; set; }

        //  The action to perform to undo the action.
        private ICommand RollbackCommand { get; set; }

        public void Rollback()
        {
            // The argument is a fresh empty object, so the command gets no state from this record.
            RollbackCommand.Execute(new object());
        }


        public RPCActionRecord(
            RPCAction action,
            ICommand rollbackCommand,
            string explanation,
            string probIEN,
            ProblemRecordsRepository rep)
        {
            ProblemIEN = probIEN;
            ActionPerformed = action;
            RollbackCommand = rollbackCommand;
            RollbackExplanation = explanation;

            // Later records get larger values, so sorting by TimeSequence gives creation order.
            TimeSequence = _staticTimeSequence++;
        }
    }
}
