/*
 * The electronic signature codes of the problem list's items: the signature type of each kind of
 * item the problem list queues, and the codes each signature group (as Signing registers them)
 * takes. The CVG dialog queues its items under codes of their own (835-838), the problem dialog
 * under 825-828.
 */
namespace NORVOTRO.Util
{
    public static class Const
    {
        public enum SignatureType
        {
            VisitInstruction = 805,
            GoalNote = 806,
            CarePlan = 807,
            OBNote = 808
        }

        public static class SigGroups
        {
            public static readonly int[] ProblemList = { 805, 806, 807, 808 };
            public static readonly int[] CVG = { 835, 836, 837, 838 };
            public static readonly int[] POV = { };
            public static readonly int[] PRB = { 825, 826, 827, 828 };
            public static readonly int[] VisitInstruction = { 805, 835, 825 };
            public static readonly int[] GoalNote = { 806, 836, 826 };
            public static readonly int[] CarePlan = { 807, 837, 827 };
            public static readonly int[] ObNote = { 808, 838, 828 };
        }
    }
}
