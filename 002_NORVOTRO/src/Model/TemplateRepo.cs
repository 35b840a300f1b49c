/*
 * Enums shared by the template code and the server calls: actions for server updates and
 * preparation, template access levels, which template children to include, template dialog field
 * types and export columns, and instruction types. Their numbers are explicit. TemplateAccess is
 * cast straight from a server reply in TemplateRepo.GetTemplateAccess, so those numbers must match
 * what the server sends.
 */
namespace NORVOTRO.Model
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// ComVisible(false) keeps this enum out of COM type information, as it does TemplateFieldType.
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum RPCAction : int
    {
        Delete = 1,

        Update = 2,

        Add = 3,

        Replace = 4,

        Inactivate = 5,

        Retrieval = 6,

        LogicalDelete = 7,

        None = 8,

        /// <summary>
        /// Signing from the POV grid: the signature codes of visit instructions, goal notes, care
        /// plans and OB notes there (Util.Const.SigGroups.CVG).
        /// </summary>
        Sign = 835,

        SignGoalNote = 836,

        SignCarePlan = 837,

        SignOBNote = 838
    }

    public enum RPCPrepareAction : int
    {
        Add = 1,
        JustShow = 2,
        Noaction = 3,
        Delete = 4
    }

    /// <summary>
    /// Template Access Levels.
    /// </summary>
    public enum TemplateAccess : int
    {
        /// <summary>
        /// 0 is also the value GetTemplateAccess returns without calling the server when the user
        /// handle is 0.
        /// </summary>
        TaAll = 0,
        TaReadOnly = 1,
        TaNone = 2,
        TaEditor = 3
    }

    /// <summary>
    /// Because the enum is marked Flags, TcBoth (3) equals TcActive | TcInactive (1 | 2), so
    /// HasFlag(TcActive) is true for TcBoth.
    /// </summary>
    [Flags]
    public enum TemplateChildren : int
    {
        TcNone = 0,
        TcActive = 1,
        TcInactive = 2,
        TcBoth = 3
    }

    /// <summary>
    /// Template Dialog Field Types. Common&TIU Template Editor
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum TemplateFieldType : int
    {
        /// <summary>
        ///1 defaultValue	
        /// </summary>
        DftUnknown = 0,

        /// <summary>
        ///2 DftEditBox	
        /// </summary>
        DftEditBox = 1,

        /// <summary>
        ///3 DftComboBox     
        /// </summary> 
        DftComboBox = 2,

        /// <summary>
        ///4 DftButton		
        /// </summary> 
        DftButton = 3,

        /// <summary>
        ///5 DftCheckBoxes   
        /// </summary>
        DftCheckBoxes = 4,

        /// <summary>
        ///6 DftRadioButtons 
        /// </summary>	
        DftRadioButtons = 5,

        /// <summary>
        ///7 DftDate			
        /// </summary>
        DftDate = 6,

        /// <summary>
        ///8 DftNumber		
        /// </summary>
        DftNumber = 7,

        /// <summary>
        ///9 DftHyperlink	
        /// </summary>
        DftHyperlink = 8,

        /// <summary>
        ///10 DftWP			
        /// </summary>	
        DftWP = 9,

        /// <summary>
        ///11 DftText	
        /// </summary>
        DftText = 10,

        /// <summary>
        /// DfSizeOf is 11, one past the last field type, so it equals the number of members from
        /// DftUnknown through DftText.
        /// </summary>
        DfSizeOf = 11
    }

    /// <summary>
    /// Template Field Export Field Enum Type
    /// </summary>
    public enum TemplateFieldExportField : int
    {
        TfName = 0,

        TfType = 1,

        TfLength = 2,

        TfDefault = 3,

        TfDefIdx = 4,

        TfDesc = 5,

        TfItems = 6,

        TfDateType = 7,

        TfTextLen = 8,

        TfMinVal = 9,

        TfMaxVal = 10,

        /// <summary>
        /// TfSizeOf likewise equals the number of export fields, TfName through TfMaxVal (0 to 10).
        /// </summary>
        TfSizeOf = 11
    }

    /// <summary>
    /// VisitInstructionToItemConverter creates VisitIns or OBNote instances from this enum.
    /// Numbering starts at 1, so the default value 0 is not a member.
    /// </summary>
    public enum InstructionType : int
    {
        /// <summary>
        /// Note
        /// </summary>
        GoalNote = 1,
        /// <summary>
        /// CarePlan
        /// </summary>
        CarePlan = 2,
        /// <summary>
        /// VisitIns
        /// </summary>
        VisitIns = 3,
        /// <summary>
        /// ProviderText
        /// </summary>
        ProviderText = 4,
        /// <summary>
        /// POVProviderText
        /// </summary>
        POVProviderText = 5,
        None = 6,
        Service = 7,
        /// <summary>
        /// Custom instruction type for OB Notes
        /// </summary>
        OBNote = 8,
        /// <summary>
        /// Education of a problem on the visit
        /// </summary>
        Education = 9
    }
}
