using System.Runtime.InteropServices;

namespace NORVOTRO.Model
{
    /// <summary>
    /// Represents the CVG command parameters.
    /// Passes the TargetPI (Plan of Care instruction) and other
    /// identifiers when a new GoalNote is created.
    /// </summary>
    public class CVGCommandParameter
    {
        /// <summary>
        /// Gets or sets the target plan of care instruction.
        /// </summary>
        /// <value>The target PlanningInstruction.</value>
        [ComVisible(false)]
        public PlanningInstruction TargetPI { get; set; }

        /// <summary>
        /// Gets or sets the target visit instruction.
        /// </summary>
        /// <value>The target VisitInstruction.</value>
        public VisitInstruction TargetVI { get; set; }

        /// <summary>
        /// Gets or sets the target other instruction.
        /// </summary>
        /// <value>The target OtherInstruction.</value>
        public VisitInstruction TargetOB { get; set; }

        /// <summary>
        /// Gets or sets the target education record.
        /// </summary>
        /// <value>The target EducationRecord.</value>
        public EducationRecord TargetEducation { get; set; }


        /// <summary>
        /// CarePlan planningInstructionIEN (pointer to _planOfCareServicesData.PlanningInstructionIEN)
        /// which originates the goal note. It also serves as parentIEN in _carePlanGoalNoteData.ParentIEN
        /// that will be stored in PlanningInstructionHistory.
        /// </summary>
        /// <value>The target planning instruction I.E.N..</value>
        public long CarePlanIEN { get; set; }
        /// <summary>
        /// _carePlanGoalNoteData.CarePlanNoteIEN
        /// </summary>
        /// <value>The goal note I.E.N.</value>
        public long GoalNoteIEN { get; set; }

        /// <summary>
        /// Like the other IEN fields, this is a plain long. Zero is the default when it is not set.
        /// </summary>
        public long EducationIEN { get; set; }

    }
}
