/*
 * Kinds and code tables of note templates and their fields, and the counters the templates share
 * while their dialog text is built.
 */
using System.Collections.Generic;

namespace NORVOTRO.Model
{
    /// <summary>The kind of a template node; the server codes are in Template's type table.</summary>
    public enum TemplateType
    {
        TtNone,
        TtMyRoot,
        TtRoot,
        TtTitles,
        TtConsults,
        TtProcedures,
        TtClass,
        TtDoc,
        TtGroup,
        TtDocEx,
        TtGroupEx,
        TtEnd,
        TtField
    }

    /// <summary>What a template's file link points at.</summary>
    public enum TemplateLinkType
    {
        LtNone,
        LtTitle,
        LtConsult,
        LtProcedure
    }

    /// <summary>The date subtype of a date template field.</summary>
    public enum TmplFldDateType
    {
        DtUnknown,
        DtDate,
        DtDateTime,
        DtDateReqTime,
        DtCombo,
        DtYear,
        DtYearMonth
    }

    /// <summary>A field type with its one-letter code and its long and short names.</summary>
    public class DftTypeCode
    {
        public readonly TemplateFieldType Type;
        public readonly string Code;
        public readonly string Name;
        public readonly string ShortName;

        public DftTypeCode(TemplateFieldType type, string code, string name, string shortName)
        {
            Type = type;
            Code = code;
            Name = name;
            ShortName = shortName;
        }
    }

    /// <summary>A date subtype with its one-letter code and its long and short names.</summary>
    public class TemplateFldDateTypeCode
    {
        public readonly TmplFldDateType Type;
        public readonly string Code;
        public readonly string Name;
        public readonly string ShortName;

        public TemplateFldDateTypeCode(TmplFldDateType type, string code, string name, string shortName)
        {
            Type = type;
            Code = code;
            Name = name;
            ShortName = shortName;
        }
    }

    /// <summary>A link type and the FileMan global its file links name.</summary>
    public class LtTypeCode
    {
        public readonly TemplateLinkType Type;
        public readonly string Global;

        public LtTypeCode(TemplateLinkType type, string global)
        {
            Type = type;
            Global = global;
        }
    }

    /// <summary>State the templates share while one dialog text is built.</summary>
    public static class TMShared
    {
        /// <summary>The globals of the files a template can be linked to: document titles, consult services, procedures.</summary>
        public static readonly List<LtTypeCode> LinkGlobal = new List<LtTypeCode>
        {
            new LtTypeCode(TemplateLinkType.LtTitle, "TIU(8925.1,"),
            new LtTypeCode(TemplateLinkType.LtConsult, "GMR(123.5,"),
            new LtTypeCode(TemplateLinkType.LtProcedure, "GMR(123.3,")
        };

        public static bool GettingDialogText;
        public static int UDlgCount;
        public static int UIndentLevel;
        public static int UUniqueIDNum;
    }
}
