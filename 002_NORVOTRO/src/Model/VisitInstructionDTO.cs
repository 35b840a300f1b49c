/*
 * Pairs a visit instruction or OB note with its previous and replacing text.
 */
using System.Runtime.InteropServices;

namespace NORVOTRO.Model
{
    [ComVisible(false)]
    public class VisitInstructionDTO
    {
        public VisitInstruction VisitInstruction { get; set; }
        public string ReplacingText { get; set; }
        public string PreviousText { get; set; }
    }
}
