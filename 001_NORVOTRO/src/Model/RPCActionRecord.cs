/*
 * Keeps what one RPC action did, for which problem, and how to undo it. All four values are
 * private, so Rollback is the only way in: it runs the stored command with a fresh empty object as
 * the parameter.
 */
namespace NORVOTRO.Model {
    using System.Windows.Input;

    public class RPCActionRecord {
        private RPCAction ActionPerformed { get; set; }
        private int ProblemIEN { get; set; }
        private string RollbackExplanation { get; set; }
        private ICommand RollbackCommand { get; set; }

        public void Rollback () {
            RollbackCommand.Execute (new object ());
        }

        public RPCActionRecord (RPCAction action, ICommand rollbackCommand, string explanation, int probIEN) {
            ProblemIEN = probIEN;
            ActionPerformed = action;
            RollbackCommand = rollbackCommand;
            RollbackExplanation = explanation;
        }
    }
}
