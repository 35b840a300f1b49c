/*
 * Carries a PlanningInstruction together with its replacing and previous text.
 */
using System.Runtime.InteropServices;

namespace NORVOTRO.Model
{
    [ComVisible(false)]
    public class PlanningInstructionDTO
    {
        public PlanningInstruction PlanningInstruction { get; set; }
        public string ReplacingText { get; set; }
        public string PreviousText { get; set; }
    }
}
