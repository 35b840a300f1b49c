/*
 * Turns template field definitions, which arrive as a list of lines, into cached TemplateField
 * objects, builds disabled WinForms input controls from them for a template dialog, and replaces
 * {FLD:...} placeholders in template text with the values typed into those controls.
 * GetTemplateField is how callers get a field: it first checks the static FTmplFlds cache by ID or
 * by name, and on a miss it loads lines from TemplateRepo and builds a field, whose constructor
 * adds it to the cache. CreateDialogControls binds a built field to a TemplateDialogEntry. It
 * inserts the field's controls into that entry's FControls at positions advanced through the ref
 * index, and it records indents. ResolveTemplateFields uses only static state: it asks each entry
 * in UDlgEntries for a control's text by numeric field ID, and it can word wrap the result through
 * WordWrapText, WrappedText, WrapText and BreakLine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MSC.VC.Common;
using MSC.VC.Controls;
using NORVOTRO.Util;
namespace NORVOTRO.Templates
{
public class TemplateField
{
    /// <summary>
    /// Caps the row count of a word-processing box. CreateDialogControls also adds it as 20 extra
    /// pixels of width to a combo box that has more than 12 items.
    /// </summary>
    private const int MAX_TFWP_LINES = 20;
    /// <summary>
    /// Upper bound on the width that TextWidth returns, counted in characters.
    /// </summary>
    private const int MAX_TF_EDT_LEN = 70;

    /// <summary>
    /// Maps the one-letter date code in piece 16 of the header line to a date subtype.
    /// TemplateDateCode2DateType matches only the Code column; the two display strings in each row
    /// are not read in this class.
    /// </summary>
    readonly NORVOTRO.Model.TemplateFldDateTypeCode[] templateFieldDateCodes = new[]
    {
      new NORVOTRO.Model.TemplateFldDateTypeCode(NORVOTRO.Model.TmplFldDateType.DtUnknown, "", "", ""),
      new NORVOTRO.Model.TemplateFldDateTypeCode(NORVOTRO.Model.TmplFldDateType.DtDate, "D", "Date", "Date"),
      new NORVOTRO.Model.TemplateFldDateTypeCode(NORVOTRO.Model.TmplFldDateType.DtDateTime, "T", "Date & Time", "Time"),
      new NORVOTRO.Model.TemplateFldDateTypeCode(NORVOTRO.Model.TmplFldDateType.DtDateReqTime, "R", "Date & Req Time", "R.Time"),
      new NORVOTRO.Model.TemplateFldDateTypeCode(NORVOTRO.Model.TmplFldDateType.DtCombo, "C", "Date Combo", "C.Date"),
      new NORVOTRO.Model.TemplateFldDateTypeCode(NORVOTRO.Model.TmplFldDateType.DtYear, "Y", "Year", "Year"),
      new NORVOTRO.Model.TemplateFldDateTypeCode(NORVOTRO.Model.TmplFldDateType.DtYearMonth, "M", "Year & Month", "Month")
    };
    /// <summary>
    /// Maps the one-letter type code in piece 2 of the header line to a field type. The empty code
    /// maps to DftUnknown, and CreateDialogControls builds no control for that type.
    /// </summary>
    readonly NORVOTRO.Model.DftTypeCode[] templateFieldTypeCodes = new[]
    {
      new NORVOTRO.Model.DftTypeCode(NORVOTRO.Model.TemplateFieldType.DftUnknown, "", "", ""),
      new NORVOTRO.Model.DftTypeCode(NORVOTRO.Model.TemplateFieldType.DftEditBox, "E", "Edit Box", "Edit"),
      new NORVOTRO.Model.DftTypeCode(NORVOTRO.Model.TemplateFieldType.DftComboBox, "C", "Combo Box", "Combo"),
      new NORVOTRO.Model.DftTypeCode(NORVOTRO.Model.TemplateFieldType.DftButton, "B", "Button", "Button"),
      new NORVOTRO.Model.DftTypeCode(NORVOTRO.Model.TemplateFieldType.DftCheckBoxes, "X", "Check Boxes", "Check"),
      new NORVOTRO.Model.DftTypeCode(NORVOTRO.Model.TemplateFieldType.DftRadioButtons, "R", "Radio Buttons", "Radio"),
      new NORVOTRO.Model.DftTypeCode(NORVOTRO.Model.TemplateFieldType.DftDate, "D", "Date", "Date"),
      new NORVOTRO.Model.DftTypeCode(NORVOTRO.Model.TemplateFieldType.DftNumber, "N", "Number", "Num"),
      new NORVOTRO.Model.DftTypeCode(NORVOTRO.Model.TemplateFieldType.DftHyperlink, "H", "Hyperlink", "Link"),
      new NORVOTRO.Model.DftTypeCode(NORVOTRO.Model.TemplateFieldType.DftWP, "W", "Word Processing", "WP"),
      new NORVOTRO.Model.DftTypeCode(NORVOTRO.Model.TemplateFieldType.DftText, "T", "Display Text", "Text")
    };
    /// <summary>
    /// Field types for which the Required getter always reports false, whatever the stored flag
    /// says.
    /// </summary>
    readonly NORVOTRO.Model.TemplateFieldType[] noRequired = { NORVOTRO.Model.TemplateFieldType.DftHyperlink, NORVOTRO.Model.TemplateFieldType.DftText};
    /// <summary>
    /// Types for which the separate-lines flag marks each option with "NL" in CreateDialogControls.
    /// </summary>
    readonly NORVOTRO.Model.TemplateFieldType[] sepLinesTypes = { NORVOTRO.Model.TemplateFieldType.DftCheckBoxes, NORVOTRO.Model.TemplateFieldType.DftRadioButtons};
    /// <summary>
    /// Date subtypes drawn as a TvcDateCombo. For these, ResolveTemplateFields keeps only the text
    /// before the first ':' of the control value.
    /// </summary>
    static readonly NORVOTRO.Model.TmplFldDateType[] dateComboTypes = {NORVOTRO.Model.TmplFldDateType.DtCombo, NORVOTRO.Model.TmplFldDateType.DtYear, NORVOTRO.Model.TmplFldDateType.DtYearMonth};
    /// <summary>
    /// Cached font height and width in pixels. The value -1 means "not measured yet".
    /// CreateDialogControls resets both, so each entry's font is measured again.
    /// </summary>
    int fntH = -1;
    int fntW = -1;
    NORVOTRO.Model.TemplateFieldType fldType;
    List<string> items = null;
    bool required;
    TemplateDialogEntry entry;
    /// <summary>
    /// Shared counter that gives each new, unsaved field a distinct negative ID.
    /// </summary>
    static int UNewTemplateFieldIDCnt { get; set; }

    /// <summary>
    /// The dialog entries that ResolveTemplateFields searches, in order, for a control's text.
    /// </summary>
    public static TemplateDialogEntries UDlgEntries { get; set; } = new TemplateDialogEntries();

    /// <summary>
    /// Builds a field from loaded lines. data[0] holds the numeric IEN, data[1] the header line,
    /// and every later line has the form "code^text". When the IEN is missing or there is no header
    /// line, the field is treated as new.
    /// </summary>
    private TemplateField(List<string> data)
    {
        FItemDefault = "";
        var fldIEN = 0;
        if (data != null)
        {
            // A non-numeric first line gives 0, so the field is treated as new.
            if (data.Count > 0) fldIEN = data[0].ToIntDef(0);
            if ((fldIEN > 0) && (data.Count > 1))
            {
                FID = fldIEN.ToString();
                FFldName = data[1].Piece("^", 1);
                FInactive = data[1].Piece("^", 3) == "1";
                FMaxLen = data[1].Piece("^", 4).ToIntDef(0);
                EditDefault = data[1].Piece("^", 5);
                // Piece 7 is one-based, so "0" or an empty piece gives -1 and no item becomes the
                // default. For example, "2" gives index 1, so the second "I" line becomes
                // FItemDefault.
                FDefaultIndex = data[1].Piece("^", 7).ToIntDef(0) - 1;
                int idx = 0;
                for (int i = 2; i < data.Count; i++)
                {
                    var line = data[i];
                    var c = line.Piece("^", 1);
                    line = line.Piece("^", 2);
                    switch (c)
                    {
                        // "D" lines are notes, each followed by a line break; "U" sets the link,
                        // and the last one wins; "I" lines are list items. Lines with any other
                        // code are ignored.
                        case "D": FNotes += line + "\r\n"; break;
                        case "U": URL = line; break;
                        case "I":
                            Items.Add(line);
                            if (idx == FDefaultIndex)
                                FItemDefault = line;
                            idx++;
                            break;
                    }
                }
                // Required is stored here but read through a getter that clears it for label-like
                // types, so the order relative to FldType does not matter for it.
                Required = (data[1].Piece("^", 8) == "1");
                FSepLines = (data[1].Piece("^", 9) == "1");
                FTextLen = data[1].Piece("^", 10).ToIntDef(0);
                FIndent = data[1].Piece("^", 11).ToIntDef(0);
                FPad = data[1].Piece("^", 12).ToIntDef(0);
                FMinVal = data[1].Piece("^", 13).ToIntDef(0);
                FMaxVal = data[1].Piece("^", 14).ToIntDef(0);
                FIncrement = data[1].Piece("^", 15).ToIntDef(0);
                FDateType = TemplateDateCode2DateType(data[1].Piece("^", 16));
                // The type is set last on purpose. The FldType setter adjusts FMaxLen and
                // FTextLen, which are read above, and for a combo box it measures the Items that
                // the loop has just loaded.
                FldType = TemplateFieldCode2Field(data[1].Piece("^", 2));
            }
        }

        // New fields get IDs "-1", "-2", and so on from the shared counter, so they cannot clash
        // with positive stored IENs or with each other.
        if (fldIEN == 0)
        {
            UNewTemplateFieldIDCnt += 1;
            FID = (-UNewTemplateFieldIDCnt).ToString();
            FFldName = "NEW TEMPLATE FIELD";
        }
        // Every constructed field joins the static cache that GetTemplateField searches, whether
        // it was loaded or is new.
        FTmplFlds.Add(this);
    }

    int FDefaultIndex { get; set; }

    /// <summary>
    /// Shared by all instances and searched linearly. The first match wins, so a duplicate name
    /// returns the earlier field.
    /// </summary>
    static List<TemplateField> FTmplFlds { get; set; } = new List<TemplateField>();

    NORVOTRO.Model.TmplFldDateType FDateType { get; set; }

    public string EditDefault { get; set; }

    string FFldName { get; set; }

    /// <summary>
    /// The setter runs its adjustments only when the type actually changes, so assigning the same
    /// type twice leaves lengths untouched.
    /// </summary>
    public NORVOTRO.Model.TemplateFieldType FldType
    {
        get { return fldType; }
        private set
        {
            if (fldType != value)
            {
                fldType = value;
                if (value == NORVOTRO.Model.TemplateFieldType.DftEditBox)
                {
                    // An edit box gets a max length of at least 1, and a visible text length no
                    // shorter than that max length.
                    if (FMaxLen < 1)
                        FMaxLen = 1;
                    if (FTextLen < FMaxLen)
                        FTextLen = FMaxLen;
                }
                else if (value == NORVOTRO.Model.TemplateFieldType.DftHyperlink)
                {
                    if (URL == null)
                        URL = "http://";
                }
                else if (value == NORVOTRO.Model.TemplateFieldType.DftComboBox)
                {
                    if (FMaxLen < 1)
                    {
                        // fldType is already the combo type here, so TextWidth skips its edit-box
                        // branch and takes the longest stripped item, or -1 when there are none.
                        // That -1 is then raised to 1.
                        FMaxLen = TextWidth();
                        if (FMaxLen < 1)
                            FMaxLen = 1;
                    }
                }
                else if (value == NORVOTRO.Model.TemplateFieldType.DftWP)
                {
                    // For a word-processing field, FMaxLen is the column width: 0 becomes 80 and
                    // values 1 to 4 become 5. FTextLen is the row count, with a minimum of 2.
                    if (FMaxLen == 0)
                        FMaxLen = 80;
                    else if (FMaxLen < 5)
                        FMaxLen = 5;

                    if (FTextLen < 2)
                        FTextLen = 2;
                }
                else if (value == NORVOTRO.Model.TemplateFieldType.DftDate)
                {
                    // A date field with no subtype falls back to a plain date.
                    if (FDateType == NORVOTRO.Model.TmplFldDateType.DtUnknown)
                        FDateType = NORVOTRO.Model.TmplFldDateType.DtDate;
                }
            }
        }
    }

    string FID { get; set; }

    bool FInactive { get; set; }

    public List<string> Items
    {
        get { return items ?? (items = new List<string>()); }
    }

    int FIncrement { get; set; }

    int FIndent { get; set; }

    string FItemDefault { get; set; }

    int FMaxLen { get; set; }

    int FMaxVal { get; set; }

    int FMinVal { get; set; }

    string FNotes { get; set; }

    int FPad { get; set; }

    public bool Required
    {
        get
        {
            // The getter writes back the cleared flag. Once the type is a hyperlink or text, the
            // stored flag stays false even if the type changes later.
            this.required = this.required && (!this.InTemplateFieldType(this.noRequired, this.FldType));
            return this.required;
        }
       private set { this.required = value; }
    }

    bool FSepLines { get; set; }

    int FTextLen { get; set; }

    public string URL { get; private set; }

    /// <summary>
    /// Returns how many characters, counted from pos, fit on one line of at most max characters by
    /// breaking at the last run of whitespace. For example, "hello world" with max 8 scans back
    /// from 'o' to the space at index 5, steps over it, and returns 5 ("hello"). With no whitespace
    /// at all it returns max, which is a hard break.
    /// </summary>
    static int BreakLine(string text, int pos, int max)
    {
        // Find last whitespace in line
        var i = max - 1;
        while ((i >= 0) && !char.IsWhiteSpace(text[pos + i]))
            i--;
        if (i < 0)
            return max;
        // Find start of whitespace
        while ((i >= 0) && char.IsWhiteSpace(text[pos + i]))
            i--;
        // Return length of text before whitespace
        return i + 1;
    }

    /// <summary>
    /// Width in characters, used as a multiplier of the font width. It is FMaxLen when that is set
    /// (or always, for an edit box), otherwise the longest item with embedded fields removed, and
    /// never more than 70.
    /// </summary>
    int TextWidth()
    {
        int result;
        if (FldType == NORVOTRO.Model.TemplateFieldType.DftEditBox)
            result = FMaxLen;
        else if (FMaxLen > 0)
            result = FMaxLen;
        else
        {
            // Stays -1 when there are no items. Callers multiply it by the font width, and the
            // FldType setter raises it to 1.
            result = -1;
            try
            {
                foreach (var s in Items)
                {
                    var text = StripEmbedded(s);
                    if (result < text.Length)
                        result = text.Length;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(@"Template Error: " + e.Message + "\r\n\r\nStack Trace\r\n" + e.StackTrace,
                    @"TextWidth()", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        if (result > TemplateField.MAX_TF_EDT_LEN) result = TemplateField.MAX_TF_EDT_LEN;
        return result;
    }

    /// <summary>
    /// Wraps only texts longer than 80 characters. Each CRLF-separated line is passed through
    /// WrappedText, and the CRLF that WrapText puts after every line serves as the separator.
    /// </summary>
    static string WordWrapText(string txt)
    {
        if (txt.Length > 80)
        {
            var sl = txt.Split(new[] { "\r\n" }, StringSplitOptions.None);
            txt = "";
            foreach (var s in sl)
            {
                // txt is empty only before the first line, so a single leading CRLF is added.
                // ResolveTemplateFields trims it off again with TrimStart.
                if (txt == "")
                    txt = txt + "\r\n";
                txt = txt + WrappedText(s);
            }
        }
        return txt;
    }

    /// <summary>
    /// Hides the spaces inside each {FLD:...} token as '\x01' so that WrapText cannot break a line
    /// inside a token, then wraps the text and turns '\x01' back into spaces.
    /// </summary>
    static string WrappedText(string str)
    {
        var str1 = str;
        var result = "";
        var pos = 0;
        var i2 = 0;
        const string FLD = "{FLD:";
        do
        {
            pos = str1.IndexOf(FLD, StringComparison.Ordinal);
            // i is the offset of the closing brace from the token start. Only tokens found after
            // position 0 are handled; a token at the very start ends the loop.
            var i = (pos > 0) ? str1.Substring(pos).IndexOf("}", StringComparison.Ordinal) : 0;
            if (i > 0)
            {
                // i2 is where the next token starts, less one, or the end of the text. It is used
                // to tell whether the brace belongs to this token.
                i2 = str1.Substring(pos + FLD.Length).IndexOf(FLD, StringComparison.Ordinal);
                if (i2 < 0)
                    i2 = str1.Length;
                else
                    i2 = (pos + FLD.Length) + i2 - 1;
            }
            if ((pos > 0) && (i == 0)) pos = 0;
            if ((pos > 0) && (i > 0))
            {
                if (i > i2)
                {
                    // When the brace lies past the next token, the text up to that next token is
                    // passed through untouched and scanning goes on from there.
                    result = result + str1.Substring(0, (i2 - 1));
                    str1 = str1.Remove(0, i2 - 1);
                }
                else
                {
                    var sb = new System.Text.StringBuilder(str1);
                    // Only the characters between "{FLD:" and "}" are changed; every other
                    // character is copied as it is.
                    for (int j = pos + FLD.Length; j < pos + i; j++)
                        if (str1[j] == ' ')
                            sb[j] = '\x01';
                        else
                            sb[j] = str1[j];
                    str1 = sb.ToString();
                    // Moves past the closing brace, sends everything so far to the result, and
                    // keeps scanning the rest.
                    pos = pos + i + 1;
                    result = result + str1.Substring(0, pos);
                    str1 = str1.Remove(0, pos);
                }
            }
        } while (pos > 0);
        result = result + str1;
        result = WrapText(result);
        result = MSC.VC.Common.MFunctions.Xlate(result, "\x01", " ");
        return result;
    }

    /// <summary>
    /// Splits the text on CRLF and breaks each piece into lines of at most maxColumnSize characters
    /// using BreakLine. Every output line ends with CRLF. For example, "aaa bbb" with a limit of 5
    /// becomes "aaa\r\nbbb\r\n".
    /// </summary>
    static string WrapText(string line, int maxColumnSize = 80)
    {
        var sb = new System.Text.StringBuilder();
        if (maxColumnSize < 1) return line;
        int idx;
        int nextIdx;
        for (idx = 0; idx < line.Length; idx = nextIdx) // never reset to zero
        {
            // cr marks the end of the current source line. nextIdx skips its CRLF, or reaches the
            // end of the text when there is no CRLF, which ends the loop.
            var cr = line.IndexOf("\r\n", idx, StringComparison.Ordinal);
            if (cr == -1)
            {
                nextIdx = cr = line.Length;
            }
            else
            {
                nextIdx = cr + "\r\n".Length;
            }
            if (cr > idx)
            {
                do
                {
                    var length = cr - idx;
                    if (length > maxColumnSize)
                        length = TemplateField.BreakLine(line, idx, maxColumnSize);
                    sb.Append(line, idx, length);
                    sb.Append("\r\n");

                    idx += length;
                    // Whitespace at the break point is dropped, so a continuation line does not
                    // start with a space.
                    while ((idx < cr) && char.IsWhiteSpace(line[idx]))
                        idx++;
                } while (cr > idx);
            }
            else
            {
                // An empty source line, such as two CRLFs in a row, is kept as an empty output
                // line.
                sb.Append("\r\n");
            }
        }
        // Empty input still yields one line break rather than an empty string.
        if (line.Length == 0)
            sb.Append("\r\n");
        return sb.ToString();
    }

    /// <summary>
    /// Removes every {FLD:...} token from the text and puts in its place the current text of the
    /// dialog control whose numeric ID is written in the token. str is a scanning copy that stays
    /// the same length as result: inserted values appear in str as runs of 'x', so the next
    /// IndexOf, which always searches from the start, finds neither the handled token nor any
    /// "{FLD:" inside an inserted value.
    /// </summary>
    public static string ResolveTemplateFields(string text, bool autoWrap, bool hidden=false, bool includeEmbedded=false)
    {
        const string FLD = "{FLD:";
        var result = text;
        var str = text;
        int pos;
        do
        {
            pos = str.IndexOf(FLD, StringComparison.Ordinal);
            if (pos >= 0)
            {
                var fieldID = 0;
                // A backtick after the marker means the next 5 characters hold the field ID. For
                // example, "{FLD:`00042AGE}" gives ID 42, and the six characters "`00042" are
                // removed from both strings.
                if (str.Substring(pos + FLD.Length, 1) == "`")
                {
                    fieldID = str.Substring(pos + FLD.Length + 1, 5).ToIntDef(0);
                    str = str.Remove(pos + FLD.Length, 6);
                    result = result.Remove(pos + FLD.Length, 6);
                }
                var i = str.Substring(pos + FLD.Length).IndexOf("}", StringComparison.Ordinal);
                string tfld = "";
                if (i > 0)
                {
                    // Turns i into the absolute index of the last name character. For "Age
                    // {FLD:AGE}", pos is 4, the brace offset 3 becomes 11, len is 3, and the 9
                    // characters of the token are removed.
                    i = i + pos + FLD.Length - 1;
                    var len = i - pos - FLD.Length + 1;
                    tfld = str.Substring(pos + FLD.Length, len);
                    str = str.Remove(pos, len + FLD.Length + 1);
                    result = result.Remove(pos, len + FLD.Length + 1);
                }
                else
                {
                    // With no name or no closing brace, only the marker itself is removed.
                    str = str.Remove(pos, FLD.Length);
                    result = result.Remove(pos, FLD.Length);
                }
                // Tokens without a numeric ID are just deleted, and nothing is inserted for them.
                if (fieldID > 0)
                {
                    var foundInDialog = false;
                    foreach (var dlgEntries in TemplateField.UDlgEntries)
                    {
                        if (dlgEntries != null)
                        {
                            // Entries are asked in order. The loop stops at the first entry that
                            // reports the ID as found, and an empty value inserts nothing.
                            var repVal = dlgEntries.GetControlText(fieldID, false, ref foundInDialog,autoWrap, includeEmbedded ? tfld : "");
                            var tFld = TemplateField.GetTemplateField(tfld, false);
                            if (tFld != null)
                            {
                                // For date combo subtypes, only the part before the first ':' of
                                // the control text is kept.
                                if (InDateComboTypes(tFld.FDateType))
                                {
                                    repVal = repVal.Piece(":", 1);
                                }
                            }
                            if (repVal != "")
                            {
                                str = str.Insert(pos, new string('x', repVal.Length));
                                result = result.Insert(pos, repVal);
                                pos = pos + repVal.Length;
                            }
                        }
                        if (foundInDialog) break;
                    }
                    // In hidden mode, a field that no entry knows is put back as "{FLD:name}". The
                    // numeric ID is not written back.
                    if (hidden && !foundInDialog && (tfld != ""))  //if the field is hidden, add it back
                    {
                        var repVal = "{FLD:"+tfld+"}";
                        if (repVal != "")
                        {
                            str = str.Insert(pos, new string('x', repVal.Length));
                            result = result.Insert(pos, repVal);
                            pos = pos + repVal.Length;
                        }
                    }
                }
            }
        } while (pos >= 0);
                
        // Wrapping is done here only when the caller has not asked for automatic wrapping. Leading
        // line breaks are then trimmed, including the one that WordWrapText adds.
        if (!autoWrap)
            result = WordWrapText(result);


        result = result.TrimStart('\r', '\n');
        return result;
    }

    /// <summary>
    /// Looks up the cache by FID when byIEN is true, otherwise by FFldName. On a miss it loads from
    /// TemplateRepo, and it builds a field only when at least an IEN line and a header line come
    /// back. Otherwise it returns null.
    /// </summary>
    public static TemplateField GetTemplateField(string fld, bool byIEN)
    {
        var result = FTmplFlds.FirstOrDefault(
            tmplFld => (byIEN && (tmplFld.FID == fld)) || (!byIEN && (tmplFld.FFldName == fld)));

        if (result == null)
        {
            var rtn = byIEN ? NORVOTRO.Model.Repository.TemplateRepo.LoadTemplateFieldByIEN(fld) : NORVOTRO.Model.Repository.TemplateRepo.LoadTemplateField(fld);
            if (rtn.Count > 1)
                result = new TemplateField(rtn);
        }
        return result;
    }

    NORVOTRO.Model.TemplateFieldType TemplateFieldCode2Field(string code)
    {
        // Returns the type of the first row whose Code matches. An unknown code yields the enum's
        // default value.
        return templateFieldTypeCodes.Where(typeCode => (code == typeCode.Code)).Select(typeCode => typeCode.Type)
            .FirstOrDefault();
    }

    NORVOTRO.Model.TmplFldDateType TemplateDateCode2DateType(string code)
    {
        return templateFieldDateCodes.Where(typeCode => (code == typeCode.Code)).Select(typeCode => typeCode.Type)
            .FirstOrDefault();
    }

    /// <summary>
    /// Removes each "{FLD:name}" token and keeps all other text. For example, "a{FLD:X}b" becomes
    /// "ab". It stops at the first marker that has no closing brace or an empty name, and it
    /// returns an empty string for null.
    /// </summary>
    public static string StripEmbedded(string value)
    {
        if (value == null) return "";
        const string FLD = "{FLD:";
        var newValue = value;
        var i = newValue.IndexOf(FLD, StringComparison.Ordinal);
        int j = 0;
        while (i >= 0)
        {
            var k = newValue.Substring(j + i + FLD.Length).IndexOf("}", StringComparison.Ordinal);
            if (k > 0)
            {
                newValue = newValue.Remove(i+j, FLD.Length + k + "}".Length);
                // j is how far removal has got, so the next search starts where the removed token
                // used to be.
                j += i;
                i = newValue.Substring(j).IndexOf(FLD, StringComparison.Ordinal);
            }
            else
            {
                i = -1;
            }
        }
        return newValue;
    }

    bool InTemplateFieldType(System.Collections.Generic.IEnumerable<NORVOTRO.Model.TemplateFieldType> types, NORVOTRO.Model.TemplateFieldType value)
    {
        return types.Any(tt => (tt == value));
    }

    static bool InDateComboTypes(NORVOTRO.Model.TmplFldDateType value)
    {
        return dateComboTypes.Any(tt => tt == value);
    }

    /// <summary>
    /// Incremented once per radio-button field, so each field's buttons share a group number that
    /// no other field uses.
    /// </summary>
    static int URadioGroupIndex { get; set; }

    TemplateDialogEntry Entry { get { return this.entry; } }

    /// <summary>
    /// Returns the measured pixel width of the text when it is laid out in the given width at one
    /// font height, not a character count.
    /// </summary>
    static int NumCharsFitInWidth(System.Drawing.Font font, string txt, int width)
    {
        return TextRenderer.MeasureText(txt, font, new System.Drawing.Size(width, font.Height)).Width;
    }
    /// <summary>
    /// Uses the font size in points, truncated, as the pixel width of one character. Every width in
    /// CreateDialogControls is a multiple of this value.
    /// </summary>
    int FontWidth()
    {
        if (this.fntW < 0)
            this.fntW = (int)Entry.FFont.SizeInPoints;
        return this.fntW;
    }

    int FontHeight()
    {
        if (this.fntH < 0)
            this.fntH = Entry.FFont.Height;
        return this.fntH;
    }

    /// <summary>
    /// Records an indent once per control, and only when this field has an indent or padding. Num
    /// holds "pixels^pad": for example, an indent of 2 with a 9-point font gives "18^" followed by
    /// FPad.
    /// </summary>
    void UpdateIndents(System.Windows.Forms.Control control)
    {
        if ((FIndent > 0) || (FPad > 0))
        {
            var cls = Entry.FIndents.FirstOrDefault((ct => ct.Control == control));
            if (cls == null)
            {
                var newCls = new TemplateDialogEntry.IndentClass
                {
                    Control = control,
                    Num = ((this.FIndent * this.FontWidth()) + "^" + FPad)
                };
                Entry.FIndents.Add(newCls);
            }
        }
    }

    /// <summary>
    /// Builds this field's controls on entry.FPanel. Each control starts disabled, carries ctrlID
    /// in Tag and is wired to the entry's change handler. Inactive fields and fields of unknown
    /// type add nothing. index is increased before each insert into FControls, so the caller's
    /// counter ends at the last inserted control.
    /// </summary>
    public void CreateDialogControls(TemplateDialogEntry entry, ref int index, int ctrlID)
    {
        this.entry = entry;
        if (!FInactive)
        {
            if (FldType != NORVOTRO.Model.TemplateFieldType.DftUnknown)
            {
                this.fntW = -1;  //reset widths & heights
                this.fntH = -1;
                Control item = null;
                switch (FldType)
                {
                    case NORVOTRO.Model.TemplateFieldType.DftEditBox:
                        {
                            // The visible width comes from TextWidth. The typing limit is FTextLen
                            // when set, otherwise FMaxLen.
                            var ed = new TextBox
                            {
                                Parent = Entry.FPanel,
                                BorderStyle = BorderStyle.FixedSingle,
                                Width = FontWidth() * this.TextWidth(),
                                MaxLength = (FTextLen > 0) ? FTextLen : FMaxLen,
                                Text = EditDefault,
                                Enabled = false,
                                Tag = ctrlID
                            };
                            item = ed;
                         
                            ed.TextChanged += Entry.DoChange;

                            break;
                        }
                    case NORVOTRO.Model.TemplateFieldType.DftComboBox:
                        {
                            var cb = new TvcComboBox
                            {
                                Parent = Entry.FPanel,
                                 TemplateField = true
                            };
                            if (FTextLen > 0)
                                cb.MaxLength = FTextLen;
                            foreach (var s in Items)
                                cb.Items.Add(StripEmbedded(s));
                            cb.SelectedText = StripEmbedded(FItemDefault);
                            cb.Tag = ctrlID;
                            cb.Enabled = false;
                            cb.Click += Entry.DoChange;
                            // With more than 12 items, the drop-down shows 12 at a time and the
                            // box is made 20 pixels wider. Otherwise the drop-down shows every
                            // item, and at least one row.
                            if (cb.Items.Count > 12)
                            {
                                cb.Width = FontWidth() * this.TextWidth() + TemplateField.MAX_TFWP_LINES;
                                cb.MaxDropDownItems = 12;

                            }
                            else
                            {
                                cb.Width = FontWidth() * this.TextWidth();
                                cb.MaxDropDownItems = Math.Max(cb.Items.Count, 1);

                            }
                            item = cb;
                            break;
                        }
                    case NORVOTRO.Model.TemplateFieldType.DftButton:
                        {
                            var bt = new TemplateFieldButton
                            {
                                Parent = Entry.FPanel,
                                Text = StripEmbedded(FItemDefault),
                                Height = FontHeight() + 8,
                                Width = (FontWidth() * this.TextWidth() * 2),
                                Tag = ctrlID,
                                Enabled = false,
                                OnChange = Entry.DoChange
                            };
                            foreach (var s in Items)
                                bt.Items.Add(StripEmbedded(s));
                            // With no default item, the first item is shown when there is one.
                            if ((bt.Text == "") && (this.Items.Count > 0))
                                bt.Text = StripEmbedded(this.Items[0]);
                            item = bt;
                            break;
                        }
                    case NORVOTRO.Model.TemplateFieldType.DftCheckBoxes:
                    case NORVOTRO.Model.TemplateFieldType.DftRadioButtons:
                        {
                            // Each option becomes its own check box, inserted into FControls right
                            // here. item stays null for these types, so nothing more is added
                            // after the switch.
                            if (FldType == NORVOTRO.Model.TemplateFieldType.DftRadioButtons)
                                URadioGroupIndex++;
                            var strs = new List<string>();
                            try
                            {
                                strs.AddRange(Items.Select(StripEmbedded));
                                var str2 = "";
                                for (int i = 0; i < strs.Count; i++)
                                {
                                    var cb = new TvcCheckBox
                                    {
                                        Parent = Entry.FPanel,
                                        Text = strs[i],
                                        TextAlign = System.Drawing.ContentAlignment.MiddleRight,
                                        ThreeState = false,
                                        Enabled = false,
                                        CheckState = CheckState.Unchecked,
                                        Font = Entry.FFont,
                                    };


                                    // The width allows the option text plus 3 more characters.
                                    cb.Width = FontWidth() * (cb.Text.Length + 3);
                                    if (FldType == NORVOTRO.Model.TemplateFieldType.DftRadioButtons)
                                    {
                                        cb.GroupIndex = URadioGroupIndex;
                                        cb.RadioStyle = true;
                                    }
                                    // An option is checked when its stripped text equals the
                                    // stripped default item; with duplicate items, each matching
                                    // one is checked.
                                    if (strs[i] == StripEmbedded(FItemDefault))
                                    {
                                        cb.Checked = true;
                                    }
                                    cb.Tag = ctrlID;
                                    if (FSepLines && InTemplateFieldType(this.sepLinesTypes, FldType))
                                    {
                                        cb.StringData = "NL";
                                    }
                                    cb.Click += Entry.DoChange;                                    
                                    index = index + 1;
                                    TemplateDialogEntry.ControlsClass cct = new TemplateDialogEntry.ControlsClass(str2, cb);
                                    try
                                    {
                                        Entry.FControls.Insert(index, cct);
                                    }
                                    catch (Exception e)
                                    {
                                        MSC.VC.Common.Utility.ShowError("CreateDialogControls: CB RB "+e.Message);
                                    }
                                    // Only the first option gets the indent, unless options are on
                                    // separate lines, in which case every option gets it.
                                    if ((i == 0) || (FSepLines))
                                    {
                                        UpdateIndents(cb);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                MessageBox.Show(@"Template Error: " + e.Message + "\r\n\r\nStack Trace\r\n" + e.StackTrace,
                                    @"CreateDialogControls()", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }
                            break;
                        }
                    case NORVOTRO.Model.TemplateFieldType.DftDate:
                        {
                            // An empty default gives 0.0 as the date value passed to the control.
                            double num2 = EditDefault == "" ? 0.0 : MSC.VC.Common.DateFunctions.FMDateStrToFMDate(EditDefault);
                            if (InDateComboTypes(FDateType))
                            {
                                var cb = new TvcDateCombo
                                {
                                    Parent = Entry.FPanel,
                                    Tag = ctrlID,
                                    IncludeBtn = (FDateType == NORVOTRO.Model.TmplFldDateType.DtCombo),
                                    IncludeDay = (FDateType == NORVOTRO.Model.TmplFldDateType.DtCombo),
                                    IncludeMonth = (FDateType != NORVOTRO.Model.TmplFldDateType.DtYear),
                                    FMDate = num2,
                                    Enabled = false,
                                    TemplateField = true,
                                    BorderStyle = BorderStyle.None,
                                };
                                cb.TextChanged += Entry.DoChange;
                                item = cb;
                            }
                            else
                            {
                                var db = new TvcDateBox
                                {
                                    Parent = Entry.FPanel,
                                    Tag = ctrlID,
                                    DateOnly = (FDateType == NORVOTRO.Model.TmplFldDateType.DtDate),
                                    RequireTime = (FDateType == NORVOTRO.Model.TmplFldDateType.DtDateReqTime),
                                    TemplateField = true,
                                    Enabled = false,
                                    FMDateTime = num2,
                                    Width = FontWidth() * ((this.FDateType == NORVOTRO.Model.TmplFldDateType.DtDate) ? 12 : 17),
                                    BorderStyle = BorderStyle.FixedSingle,
                                    
                                };
                                db.TextChanged += Entry.DoChange;
                                item = db;
                            }
                            break;
                        }
                    case NORVOTRO.Model.TemplateFieldType.DftNumber:
                        {
                            // The panel is the control that gets registered and tagged. The
                            // numeric box inside it raises UpDownChange rather than DoChange.
                            var pn = new Panel { Parent = Entry.FPanel, Enabled = false, Tag = ctrlID };
                            var nud = new NumericUpDown
                            {
                                Parent = pn,
                                Minimum = (decimal)FMinVal,
                                Maximum = (decimal)FMaxVal,
                                Increment = Math.Max(FIncrement, 1),
                                ThousandsSeparator = false,
                                Value = (decimal)Math.Min(Math.Max(EditDefault.ToIntDef(0), FMinVal), FMaxVal),
                                TextAlign = HorizontalAlignment.Center,
                                BorderStyle = BorderStyle.FixedSingle,
                                Width = FontWidth() * 10
                            };
                            nud.TextChanged += Entry.UpDownChange;
                            pn.Height = nud.Height + 10;
                            pn.Width = nud.Width;
                            item = pn;
                            break;
                        }
                    case NORVOTRO.Model.TemplateFieldType.DftHyperlink:
                    case NORVOTRO.Model.TemplateFieldType.DftText:
                        {
                            // Both types become labels; a hyperlink uses a WebLabel set up with
                            // URL. Exclude follows the separate-lines flag.
                            var lb = FldType == NORVOTRO.Model.TemplateFieldType.DftHyperlink
                                ? (FieldLabel) new WebLabel()
                                : new FieldLabel();
                            lb.Parent = Entry.FPanel;
                            lb.AutoSize = true;
                            lb.Exclude = this.FSepLines;
                            lb.Enabled = false;
                            if (FldType == NORVOTRO.Model.TemplateFieldType.DftHyperlink)
                            {
                                // A hyperlink shows its stripped default text, or the URL when
                                // there is no default text.
                                lb.Text = EditDefault != "" ? StripEmbedded(EditDefault) : URL;
                            }
                            else
                            {
                                var txt = "";
                                foreach (var s in Items)
                                    txt = txt + StripEmbedded(s) + "\r\n";
                                // Items are joined with line breaks. Trim removes the last break
                                // and any leading or trailing whitespace.
                                if (txt.EndsWith("\r\n"))
                                    txt = txt.Trim();
                                lb.Text = txt;
                            }
                            var wb = lb as WebLabel;
                            if (wb != null)
                                wb.Init(URL);
                            lb.Tag = ctrlID;
                            item = lb;
                            break;
                        }
                    case NORVOTRO.Model.TemplateFieldType.DftWP:
                        {
                            var rtb = new RichTextBox
                            {
                                Parent = Entry.FPanel,
                                Tag = ctrlID,
                                Width = (int)(FontWidth() * Math.Max(FMaxLen, 5)),
                                Height = (FontHeight() * MSC.VC.Common.Utility.EnforceRange(FTextLen, 2, TemplateField.MAX_TFWP_LINES)) + 10,
                                BorderStyle = BorderStyle.FixedSingle,
                                ScrollBars = RichTextBoxScrollBars.ForcedVertical,
                                Enabled = false,
                                Lines = Items.ToArray()
                            };
                            rtb.TextChanged += Entry.DoChange;
                            item = rtb;
                            break;
                        }
                }
                // Single-control types are inserted after the caller's current position. A failed
                // insert shows an error instead of throwing, and the indent is still recorded.
                if (item != null)
                {
                    index = index + 1;
                    TemplateDialogEntry.ControlsClass ctrl = new TemplateDialogEntry.ControlsClass("", item);
                    try
                    {
                        Entry.FControls.Insert(index, ctrl);
                    }
                    catch (Exception e)
                    {
                        MSC.VC.Common.Utility.ShowError("CreateDialogControls: AtEnd " + e.Message);
                    }
                    this.UpdateIndents(item);
                }

            }
        }
    }
}
}
