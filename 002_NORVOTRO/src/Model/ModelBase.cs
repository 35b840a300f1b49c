/*
 * Shared model enums and the signing contract: the patient type relative to a physician, the kinds
 * of records the component exchanges, and ISignable for items that can be signed.
 */
namespace NORVOTRO.Model {

    /// <summary>
    /// No explicit values are given, so NewPatient is 0 and EstablishedPatient is 1.
    /// </summary>
    public enum EMPatientType : int
    {
        /// <summary>
        /// New Patient for a physician 
        /// </summary>
        NewPatient, //new PO
        /// <summary>
        /// Established Patient for a physician 
        /// </summary>
        EstablishedPatient, //estab PO
    };
    /// <summary>
    /// Numbering starts at 1, so default(IPLType), which is 0, matches no member.
    /// </summary>
    public enum IPLType : int
    {
        /// <summary>
        /// HealthSummary (Dx:) and Problem Record (ien 9002312.01)
        /// </summary>
        ProblemRecord = 1,

        /// <summary>
        /// Planning Instruction (ien 9002312.0998)
        /// </summary>
        PlanningInstruction = 2,

        /// <summary>
        /// Visit Instruction (ien 9002312.0999)
        /// </summary>
        VisitInstruction = 3,

        /// <summary>
        /// Status of problem / POV List: Item 9002312.0251-7.
        /// </summary>
        ProblemStatus = 4,

        /// <summary>
        /// List made of Qualifiers, Degree and Severity for a problem/POV.
        /// </summary>
        QualifierRecord = 5,

        /// <summary>
        /// Measured from Ongoing to Intermittent item 9002312.09982 (Planning items).
        /// </summary>
        Episodicity = 6,

        /// <summary>
        /// List that contains the full info for instructions as from the SAVE call (ORQQPL ADD SAVE).
        /// </summary>
        InstructionText = 7,

        /// <summary>
        /// List of Provider entered text for editing/deleting.
        /// </summary>
        ProviderText = 8,

        /// <summary>
        /// List of Provider text entries (Comments) made for the Encounter's Diagnosis.
        /// </summary>
        POVProviderText = 9,

        /// <summary>
        /// OB Note selected for the OB Pregnancy component
        /// </summary>
        OBNote = 10
    }

    /// <summary>
    /// Every member is read-only through this interface. Each implementer decides whether CanSign
    /// allows signing and what the Signature values and group numbers hold.
    /// </summary>
    public interface ISignable
    {
        bool CanSign();

        string SignatureGroupName { get; }

        string SignatureUID { get; }

        string SignatureText { get; }

        System.Collections.Generic.IEnumerable<int> SignatureGroups { get; }
    }
}
