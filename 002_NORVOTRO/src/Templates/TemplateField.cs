/*
 * Builds Windows Forms input controls for note-template fields and swaps field tags in note text
 * for the values the user entered. The private constructor parses a field definition record and
 * stores every instance in a static cache, and GetTemplateField reads that cache before it loads
 * from TemplateRepo. CreateDialogControls sets the owning TemplateDialogEntry first, because the
 * font, indent and control-list helpers all read it. It then builds one control per field, or one
 * per item for check boxes and radio buttons, and inserts each into the entry's control list at
 * the caller's running index. ResolveTemplateFields walks {FLD:...} tags, asks each entry in
 * UDlgEntries for a value, splices it in, and can wrap the result to 80 columns through
 * WordWrapText, WrappedText, WrapText and BreakLine.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Util;
using MSC.VC.Common;
using CDACommon.Service.Message;
using MSC.VC.Controls;

namespace NORVOTRO.Templates
{
    public class TemplateField
    {
        /// <summary>
        /// Upper bound used both for the visible line count of a word-processing box and as the
        /// extra pixel width given to combo boxes with more than 12 items.
        /// </summary>
        private const int MAX_TFWP_LINES = 20;
        /// <summary>
        /// Cap on the character width TextWidth returns, whatever the stored maximum length or
        /// longest item is.
        /// </summary>
        private const int MAX_TF_EDT_LEN = 70;
        /// <summary>
        /// Date subtypes drawn with TvcDateCombo rather than TvcDateBox; ResolveTemplateFields also
        /// keeps only the text before the first ':' for these.
        /// </summary>
        private static readonly TmplFldDateType[] DateComboTypes =
            new[] {
                    TmplFldDateType.DtCombo,
                    TmplFldDateType.DtYear,
                    TmplFldDateType.DtYearMonth
            };
        private int _fntH;
        private int _fntW;
        private TemplateFieldType _fldType;
        /// <summary>
        /// Cache shared by all instances: every constructed field adds itself here, and
        /// GetTemplateField searches it by ID or by name before going to TemplateRepo.
        /// </summary>
        private static List<TemplateField> FTmplFlds = new List<TemplateField>();
        private List<string> _items;
        private bool _required;
        private TemplateDialogEntry _entry;

        private static int UNewTemplateFieldIDCnt { get; set; }
        /// <summary>
        /// Dialog entries that ResolveTemplateFields asks, in order, for the text of a numbered
        /// control.
        /// </summary>
        public static TemplateDialogEntries UDlgEntries { get; set; } = new TemplateDialogEntries();
        /// <summary>
        /// Incremented once per radio-button field built, so each field's buttons share a group
        /// number that differs from every other field's.
        /// </summary>
        private static int URadioGroupIndex { get; set; }

        /// <summary>
        /// Maps the one-letter date subtype code read from the definition record to its enum value;
        /// the other two strings are labels.
        /// </summary>
        private readonly TemplateFldDateTypeCode[] _templateFieldDateCodes =
            new[]
                {
                    new TemplateFldDateTypeCode(TmplFldDateType.DtUnknown, "", "", ""),
                    new TemplateFldDateTypeCode(TmplFldDateType.DtDate, "D", "Date", "Date"),
                    new TemplateFldDateTypeCode(TmplFldDateType.DtDateTime, "T", "Date & Time", "Time"),
                    new TemplateFldDateTypeCode(TmplFldDateType.DtDateReqTime, "R", "Date & Req Time", "R.Time"),
                    new TemplateFldDateTypeCode(TmplFldDateType.DtCombo, "C", "Date Combo", "C.Date"),
                    new TemplateFldDateTypeCode(TmplFldDateType.DtYear, "Y", "Year", "Year"),
                    new TemplateFldDateTypeCode(TmplFldDateType.DtYearMonth, "M", "Year & Month", "Month")
                };
        /// <summary>
        /// Maps the one-letter field type code read from the definition record to its
        /// TemplateFieldType.
        /// </summary>
        private readonly DftTypeCode[] _templateFieldTypeCodes =
            new[]
                {
                    new DftTypeCode(TemplateFieldType.DftUnknown, "", "", ""),
                    new DftTypeCode(TemplateFieldType.DftEditBox, "E", "Edit Box", "Edit"),
                    new DftTypeCode(TemplateFieldType.DftComboBox, "C", "Combo Box", "Combo"),
                    new DftTypeCode(TemplateFieldType.DftButton, "B", "Button", "Button"),
                    new DftTypeCode(TemplateFieldType.DftCheckBoxes, "X", "Check Boxes", "Check"),
                    new DftTypeCode(TemplateFieldType.DftRadioButtons, "R", "Radio Buttons", "Radio"),
                    new DftTypeCode(TemplateFieldType.DftDate, "D", "Date", "Date"),
                    new DftTypeCode(TemplateFieldType.DftNumber, "N", "Number", "Num"),
                    new DftTypeCode(TemplateFieldType.DftHyperlink, "H", "Hyperlink", "Link"),
                    new DftTypeCode(TemplateFieldType.DftWP, "W", "Word Processing", "WP"),
                    new DftTypeCode(TemplateFieldType.DftText, "T", "Display Text", "Text")
                };
        /// <summary>
        /// Field types whose Required getter always reports false.
        /// </summary>
        private readonly TemplateFieldType[] _noRequired =
            new[]
                {
                    TemplateFieldType.DftHyperlink,
                    TemplateFieldType.DftText
                };
        /// <summary>
        /// Types for which the separate-lines flag marks each generated box with "NL".
        /// </summary>
        private readonly TemplateFieldType[] _sepLinesTypes =
            new[]
                {
                    TemplateFieldType.DftCheckBoxes,
                    TemplateFieldType.DftRadioButtons
                };

        /// <summary>
        /// Element 0 of data carries the numeric ID and element 1 the caret-delimited header; each
        /// later element is a typed line whose first piece is D (note text), U (link) or I (list
        /// item). Without a positive ID and a header, the field becomes a new, unsaved one.
        /// </summary>
        private TemplateField(List<string> data)
        {
            FItemDefault = "";
            int id = 0;
            if (data != null)
            {
                if (data.Count > 0)
                    id = data[0].ToIntDef(0);
                if (id > 0
                    && data.Count > 1)
                {
                    FID = id.ToString();
                    FFldName = data[1].Piece("^", 1);
                    FInactive = (data[1].Piece("^", 3) == "1");
                    FMaxLen = data[1].Piece("^", 4).ToIntDef(0);
                    EditDefault = data[1].Piece("^", 5);
                    FDefaultIndex = data[1].Piece("^", 7).ToIntDef(0) - 1;
                    int buttonIndex = 0;
                    for (int index = 2; index < data.Count; index++)
                    {
                        string seg = data[index];
                        string type = seg.Piece("^", 1);
                        seg = seg.Piece("^", 2);
                        switch (type)
                        {
                            case "D":
                                // Each D line is appended with its own CRLF, so FNotes ends with a
                                // line break.
                                FNotes = FNotes + seg + "\r\n";
                                break;
                            case "U":
                                URL = seg;
                                break;
                            case "I":
                                Items.Add(seg);
                                if (buttonIndex == FDefaultIndex)
                                    FItemDefault = seg;
                                buttonIndex++;
                                break;
                        }
                    }
                    // The remaining header pieces are read after the typed lines; pieces 8 and 9
                    // are flags that count as true only when exactly "1".
                    Required = (data[1].Piece("^", 8) == "1");
                    FSepLines = (data[1].Piece("^", 9) == "1");
                    FTextLen = data[1].Piece("^", 10).ToIntDef(0);
                    FIndent = data[1].Piece("^", 11).ToIntDef(0);
                    FPad = data[1].Piece("^", 12).ToIntDef(0);
                    FMinVal = data[1].Piece("^", 13).ToIntDef(0);
                    FMaxVal = data[1].Piece("^", 14).ToIntDef(0);
                    FIncrement = data[1].Piece("^", 15).ToIntDef(0);
                    FDateType = TemplateDateCode2DateType(data[1].Piece("^", 16));
                    FldType = TemplateFieldCode2Field(data[1].Piece("^", 2));
                }
            }
            // A new field gets a negative ID string and a placeholder name, so it can't collide
            // with positive stored IDs in the cache.
            if (id == 0)
            {
                UNewTemplateFieldIDCnt++;
                FID = (-UNewTemplateFieldIDCnt).ToString();
                FFldName = "NEW TEMPLATE FIELD";
            }
            // Registration happens whether or not parsing succeeded, so GetTemplateField will
            // later find this instance by FID or FFldName.
            FTmplFlds.Add(this);
        }
        private int FDefaultIndex { get; set; }
        private TmplFldDateType FDateType { get; set; }
        public string EditDefault { get; set; }
        private string FFldName { get; set; }
        public TemplateFieldType FldType
        {
            get
            {
                return _fldType;
            }

            // Defaults are applied only when the type actually changes, and they only ever raise
            // sizes or fill empty values.
            private set
            {
                if (_fldType != value)
                {
                    _fldType = value;
                    if (value == TemplateFieldType.DftEditBox)
                    {
                        // An edit box needs at least one character, and its text length is raised
                        // to at least its maximum length.
                        if (FMaxLen < 1)
                            FMaxLen = 1;
                        if (FTextLen < FMaxLen)
                            FTextLen = FMaxLen;
                    }
                    else if (value == TemplateFieldType.DftHyperlink)
                    {
                        // A link field gets a URL scheme placeholder only when no URL is set yet.
                        if (URL == null)
                            URL = "http://";
                    }
                    else if (value == TemplateFieldType.DftComboBox)
                    {
                        // With no stored length, a combo box takes TextWidth: the longest item
                        // with its tags stripped, capped at MAX_TF_EDT_LEN, and at least 1.
                        if (FMaxLen < 1)
                        {
                            FMaxLen = TextWidth();
                            if (FMaxLen < 1)
                                FMaxLen = 1;
                        }
                    }
                    else if (value == TemplateFieldType.DftWP)
                    {
                        // Word-processing width: 0 means 80 columns, and any value from 1 to 4 is
                        // raised to 5; the line count FTextLen is at least 2.
                        if (FMaxLen == 0)
                            FMaxLen = TConst.MAX_ENTRY_WIDTH;
                        else if (FMaxLen < 5)
                            FMaxLen = 5;
                        if (FTextLen < 2)
                            FTextLen = 2;
                    }
                    else if (value == TemplateFieldType.DftDate
                             && FDateType == TmplFldDateType.DtUnknown)
                        FDateType = TmplFldDateType.DtDate;
                }
            }
        }
        private string FID { get; set; }
        private bool FInactive { get; set; }
        /// <summary>
        /// Created on first access, so callers can add items without a null check.
        /// </summary>
        public List<string> Items
        {
            get
            {
                return _items ?? (_items = new List<string>());
            }
        }
        private int FIncrement { get; set; }
        private int FIndent { get; set; }
        private string FItemDefault { get; set; }
        private int FMaxLen { get; set; }
        private int FMaxVal { get; set; }
        private int FMinVal { get; set; }
        private string FNotes { get; set; }
        private int FPad { get; set; }
        public bool Required
        {
            get
            {
                // The getter writes the forced value back, so a link or display-text field loses
                // its required flag once it is read.
                _required = !InTemplateFieldType(_noRequired, FldType)
                            && _required;
                return _required;
            }

            private set
            {
                _required = value;
            }
        }
        private bool FSepLines { get; set; }
        private int FTextLen { get; set; }
        public string URL { get; private set; }

        /// <summary>
        /// Returns how many characters starting at pos fit in max columns without splitting a word:
        /// it scans back from the last column to a whitespace, then back over that run. For "hello
        /// world" with max 8 it finds the space at 5 and returns 5 ("hello").
        /// </summary>
        private static int BreakLine(string text, int pos, int max)
        {
            int index = max - 1;
            while (index >= 0
                   && !char.IsWhiteSpace(text[pos + index]))
                index--;
            // No whitespace in the window, so the word is cut hard at max.
            if (index < 0)
                return max;
            while (index >= 0
                   && char.IsWhiteSpace(text[pos + index]))
                index--;
            return (index + 1);
        }
        /// <summary>
        /// Width in characters used to size edit, combo and button controls; callers multiply it by
        /// FontWidth to get pixels.
        /// </summary>
        private int TextWidth()
        {
            int iTextWidth;
            if (FldType == TemplateFieldType.DftEditBox)
                iTextWidth = FMaxLen;
            else
            {
                if (FMaxLen > 0)
                    iTextWidth = FMaxLen;
                else
                {
                    // Starts at -1, so a field with no items yields -1. Otherwise it yields the
                    // longest stripped item, e.g. items "Yes" and "Maybe" give 5.
                    iTextWidth = -1;
                    try
                    {
                        foreach (string item in Items)
                        {
                            var str = StripEmbedded(item);
                            if (iTextWidth < str.Length)
                                iTextWidth = str.Length;
                        }
                    }
                    catch(Exception e)
                    {
                        MessageBox.Show("Template Error: " + e.Message + "\r\n\r\nStack Trace\r\n" + e.StackTrace, "TextWidth()", MessageBoxButtons.OK, MessageBoxIcon.Warning); 
                    }
                }
            }
            // Applied to every branch, so even an explicit FMaxLen above 70 is reported as 70.
            if (iTextWidth > MAX_TF_EDT_LEN)
                iTextWidth = MAX_TF_EDT_LEN;
            return iTextWidth;
        }
        /// <summary>
        /// Text of 80 characters or fewer is returned unchanged; longer text is split by the string
        /// ToList extension and each piece is wrapped separately.
        /// </summary>
        private static string WordWrapText(string txt)
        {
            if (txt.Length <= TConst.MAX_ENTRY_WIDTH)
                return txt;
            List<string> sl = txt.ToList();
            txt = "";
            foreach (string t in sl)
            {
                // The CRLF added while the result is still empty becomes a leading line break,
                // which ResolveTemplateFields strips with TrimStart.
                if (txt == "")
                    txt += "\r\n";
                txt += WrappedText(t);
            }
            return txt;
        }
        /// <summary>
        /// Wraps one piece of text without splitting inside a {FLD:...} tag. Spaces between a tag's
        /// prefix and its closing brace are turned into 0x1 so WrapText sees the tag as one word,
        /// and they are turned back after wrapping.
        /// </summary>
        private static string WrappedText(string str)
        {
            int pos;
            string text = str;
            string line = "";
            int endPos = 0;
            do
            {
                // Each pass searches only the remaining text; processed text moves into line, and
                // the loop exits once no tag prefix is found.
                pos = text.IndexOf("{FLD:", StringComparison.Ordinal);
                int p = (pos >= 0 ? text.Substring(pos).IndexOf("}", StringComparison.Ordinal) : 0);
                if (p > 0)
                {
                    // endPos locates the start of the next tag, so a brace that lies beyond it is
                    // not taken as this tag's end.
                    endPos = text.Substring(pos + "{FLD:".Length).IndexOf("{FLD:", StringComparison.Ordinal);
                    if (endPos < 0)
                        endPos = text.Length;
                    else
                        endPos = pos + "{FLD:".Length + endPos - 1;
                }
                if (pos >= 0
                    && p < 0)
                    pos = -1;
                if (pos >= 0
                    && p > 0)
                {
                    if (p > endPos)
                    {
                        line += text.Substring(0, endPos - 1);
                        text = text.Remove(0, endPos - 1);
                    }
                    else
                    {
                        // Only characters inside the tag are rewritten; a space there becomes 0x1,
                        // so BreakLine's whitespace scan passes over it.
                        var textBytes = new StringBuilder(text);
                        for (int i = pos + "{FLD:".Length; i < pos + p; i++)
                            if (text[i] == ' ')
                                textBytes[i] = (char)0x1;
                            else
                                textBytes[i] = text[i];
                        text = textBytes.ToString();
                        // Moves everything through the closing brace into line, so the next search
                        // starts after this tag.
                        pos = pos + p + 1;
                        line += text.Substring(0, pos);
                        text = text.Remove(0, pos);
                    }
                }
            } while (pos >= 0);
            line += text;
            line = WrapText(line);
            // Xlate receives the 0x1 marker and a space, undoing the protection applied above once
            // the line breaks are placed.
            line = MFunctions.Xlate(line, ((char)0x1).ToString(), " ");
            return line;
        }
        /// <summary>
        /// Splits text on existing CRLFs and breaks each line into pieces of at most maxColumnSize
        /// characters at word boundaries, ending every piece with CRLF. A 100-character line with
        /// no spaces becomes 80 characters, CRLF, 20 characters, CRLF.
        /// </summary>
        private static string WrapText(string line, int maxColumnSize = TConst.MAX_ENTRY_WIDTH)
        {
            int pos, nextPos;
            StringBuilder newLines = new StringBuilder();
            // A non-positive width disables wrapping, and the text is returned as given.
            if (maxColumnSize < 1)
                return line;
            for (pos = 0;
                pos < line.Length;
                pos = nextPos)
            {
                // crPos marks the end of the current source line and nextPos the start of the
                // next, past its CRLF; the last line without CRLF ends at the text's end.
                var crPos = line.IndexOf("\r\n", pos, StringComparison.Ordinal);
                if (crPos == -1)
                    nextPos = crPos = line.Length;
                else
                    nextPos = crPos + "\r\n".Length;
                if (crPos > pos)
                {
                    do
                    {
                        int len = crPos - pos;
                        // Only an overlong segment is passed to BreakLine; shorter ones are copied
                        // whole.
                        if (len > maxColumnSize)
                            len = BreakLine(line, pos, maxColumnSize);
                        newLines.Append(line, pos, len);
                        newLines.Append("\r\n");
                        pos += len;
                        // Whitespace after a break is dropped, so continuation lines don't start
                        // with a space.
                        while (pos < crPos
                               && char.IsWhiteSpace(line[pos]))
                            pos++;
                    } while (crPos > pos);
                }
                else
                    newLines.Append("\r\n");
            }
            // Empty input still yields a single line break instead of an empty string.
            if (line.Length == 0)
                newLines.Append("\r\n");
            return newLines.ToString();
        }
        /// <summary>
        /// Replaces each {FLD:...} tag with the text the dialog gives for the control number
        /// embedded in it. A tag of the form {FLD:`nnnnnNAME} carries a five-digit control number;
        /// a tag with no number, or a number of 0 or less, is simply removed. With hidden set, the
        /// tag is kept after the value; with autoWrap false, the result is wrapped to 80 columns.
        /// </summary>
        public static string ResolveTemplateFields(string text, bool autoWrap, bool hidden = false, bool includeEmbedded = false)
        {
            int pos;
            string rText = text;
            // t is a shadow of rText, edited by the same removals but given 'x' runs where rText
            // gets values. Positions stay aligned, and tag text inside an inserted value is never
            // found again.
            string t = text;
            do
            {
                pos = t.IndexOf("{FLD:", StringComparison.Ordinal);
                if (pos < 0) 
                    continue;
                int num = 0;
                // The numbered form: for "{FLD:`00012BP}" the five characters after the backtick
                // give num 12, and the backtick plus digits are removed from both strings, leaving
                // "{FLD:BP}".
                if (t.Substring(pos + "{FLD:".Length, 1) == "`")
                {
                    num = t.Substring(pos + "{FLD:".Length + 1, 5).ToIntDef(0);
                    t = t.Remove(pos + "{FLD:".Length, 6);
                    rText = rText.Remove(pos + "{FLD:".Length, 6);
                }
                // endPos becomes the index of the last name character, len the name length; with
                // "{FLD:BP}" at position 3, the brace is 2 characters in, so len is 2 and the
                // 8-character tag is removed.
                int endPos = t.Substring(pos + "{FLD:".Length).IndexOf("}", StringComparison.Ordinal);
                string fld = "";
                if (endPos > 0)
                {
                    endPos = endPos + pos + "{FLD:".Length - 1;
                    int len = endPos - pos - "{FLD:".Length + 1;
                    fld = t.Substring(pos + "{FLD:".Length, len);
                    t = t.Remove(pos, len + "{FLD:".Length + 1);
                    rText = rText.Remove(pos, len + "{FLD:".Length + 1);
                }
                else
                {
                    t = t.Remove(pos, "{FLD:".Length);
                    rText = rText.Remove(pos, "{FLD:".Length);
                }
                // Unnumbered tags are dropped here without asking any dialog entry.
                if (num <= 0) 
                    continue;
                bool stop = false;
                string s;
                foreach (var dlgEntry in UDlgEntries)
                {
                    if (dlgEntry != null)
                    {
                        // Entries are asked in order; an entry that sets stop ends the search, and
                        // when includeEmbedded is set it also receives the field name.
                        s = dlgEntry.GetControlText(num, false, ref stop, autoWrap, includeEmbedded ? fld : "");
                        var fldEntry = GetTemplateField(fld, false);
                        // For date-combo fields, only the text before the first ':' of the control
                        // text is kept.
                        if (fldEntry != null
                            && InDateComboTypes(fldEntry.FDateType))
                            s = s.Piece(":", 1);
                        if (s != "")
                        {
                            // The value goes into rText while t gets the same number of 'x'
                            // characters, and pos moves past it so the next search starts after
                            // the value.
                            t = t.Insert(pos, new string('x', s.Length));
                            rText = rText.Insert(pos, s);
                            pos += s.Length;
                        }
                    }
                    if (!stop)
                        continue;
                    break;
                }
                // The tag is put back only in hidden mode, when no entry stopped the search and
                // the tag had a name.
                if (!hidden
                    || stop
                    || fld == "") continue;
                s = "{FLD:" + fld + "}";
                if (s == "") continue;
                t = t.Insert(pos, new string('x', s.Length));
                rText = rText.Insert(pos, s);
                pos += s.Length;
            } while (pos >= 0);
            // Wrapping is applied only when autoWrap is false, and only to text over 80
            // characters, as WordWrapText decides.
            if (!autoWrap)
                rText = WordWrapText(rText);
            char[] charsToTrim = { '\r', '\n' }; 
            // Removes the leading line breaks, including the one WordWrapText adds before its
            // first piece.
            rText = rText.TrimStart(charsToTrim);
            return rText;
        }
        /// <summary>
        /// Looks up a field by FID when byIEN is set, otherwise by field name, and checks the
        /// static cache before loading from TemplateRepo. It returns null when the loaded data has
        /// fewer than two elements, because a definition needs an ID line and a header line.
        /// </summary>
        public static TemplateField GetTemplateField(string fld, bool byIEN)
        {
            TemplateField tmplFld = FTmplFlds.FirstOrDefault(tmplFld1 => (byIEN && tmplFld1.FID == fld) ||
                                                                         !byIEN && tmplFld1.FFldName == fld);
            if (tmplFld != null)
                return tmplFld;
            var data = byIEN
                ? TemplateRepo.LoadTemplateFieldByIEN(fld)
                : TemplateRepo.LoadTemplateField(fld);
            // Construction registers the new field in FTmplFlds, so later calls with the same key
            // use the cache.
            if (data.Count > 1)
                tmplFld = new TemplateField(data);
            return tmplFld;
        }
        /// <summary>
        /// A code that matches no table row yields the enum's default value from FirstOrDefault.
        /// </summary>
        private TemplateFieldType TemplateFieldCode2Field(string code)
        {
            return (from typeCode in _templateFieldTypeCodes
                    where code == typeCode.Code
                    select typeCode.Type).FirstOrDefault();
        }
        private TmplFldDateType TemplateDateCode2DateType(string code)
        {
            return (from typeCode in _templateFieldDateCodes
                    where code == typeCode.Code
                    select typeCode.Type).FirstOrDefault();
        }
        /// <summary>
        /// Removes {FLD:name} tags, brace included, so list items and labels show only their plain
        /// text; null input gives "". For example, "Left {FLD:SIDE} arm" becomes "Left  arm".
        /// </summary>
        public static string StripEmbedded(string value)
        {
            if (value == null)
                return "";
            string str = value;
            int pos = str.IndexOf("{FLD:", StringComparison.Ordinal);
            int offset = 0;
            while (pos >= 0)
            {
                var posEnd = str.Substring(offset + pos + "{FLD:".Length).IndexOf("}", StringComparison.Ordinal);
                if (posEnd > 0)
                {
                    // offset moves the next search to the point where the tag was removed.
                    str = str.Remove(pos + offset, "{FLD:".Length + posEnd + "}".Length);
                    offset += pos;
                    pos = str.Substring(offset).IndexOf("{FLD:", StringComparison.Ordinal);
                }
                else
                    pos = -1;
            }
            return str;
        }
        private static bool InTemplateFieldType(IEnumerable<TemplateFieldType> types, TemplateFieldType value)
        {
            return types.Any(tt => tt == value);
        }
        private static bool InDateComboTypes(TmplFldDateType value)
        {
            return DateComboTypes.Any(tt => tt == value);
        }
        private TemplateDialogEntry Entry
        {
            get
            {
                return _entry;
            }
        }
        /// <summary>
        /// Cached character width in pixels, taken as the font's point size cut to an integer (an
        /// 8.25 pt font gives 8); CreateDialogControls resets the cache to -1 for each build.
        /// </summary>
        private int FontWidth()
        {
            if (_fntW < 0)
                _fntW = (int)Entry.FFont.SizeInPoints;
            return _fntW;
        }
        /// <summary>
        /// Cached pixel height of the entry's font, reset together with the width.
        /// </summary>
        private int FontHeight()
        {
            if (_fntH < 0)
                _fntH = Entry.FFont.Height;
            return _fntH;
        }
        /// <summary>
        /// Records one indent per control as "pixels^pad", e.g. FIndent 2 with width 8 and FPad 1
        /// gives "16^1". Nothing is recorded when both values are 0 or less, or when the control
        /// already has an entry.
        /// </summary>
        private void UpdateIndents(Control control)
        {
            if (FIndent <= 0
                && FPad <= 0)
                return;
            var ind = Entry.FIndents.FirstOrDefault(ct => ct.Control == control);
            if (ind != null) 
                return;
            ind = new TemplateDialogEntry.IndentClass { Control = control, Num = (FIndent*FontWidth()) + "^" + FPad };
            Entry.FIndents.Add(ind);
        }
        /// <summary>
        /// Builds this field's control or controls on the entry's panel and inserts them into
        /// Entry.FControls just after index; index is passed by reference and ends on the last
        /// inserted position. Every control starts disabled and carries ctrlID in Tag, and changes
        /// are routed to the entry's handlers.
        /// </summary>
        public void CreateDialogControls(TemplateDialogEntry entry, ref int index, int ctrlID)
        {
            // Must be set before anything else, because Entry, FontWidth, FontHeight and
            // UpdateIndents all read _entry.
            _entry = entry;
            if (FInactive
                || FldType == TemplateFieldType.DftUnknown) return;
            // Forces FontWidth and FontHeight to re-read from this entry's font instead of reusing
            // values from an earlier entry.
            _fntW = -1;
            _fntH = -1;
            Control ctrl = null;
            switch (FldType)
            {
                case TemplateFieldType.DftEditBox:
                    TextBox tBx = new TextBox
                                      {
                                          Parent = Entry.FPanel,
                                          BorderStyle = BorderStyle.FixedSingle,
                                          Width = FontWidth()*TextWidth(),
                                          MaxLength = FTextLen > 0 ? FTextLen : FMaxLen,
                                          Text = EditDefault,
                                          Enabled = false,
                                          Tag = ctrlID
                                      };
                    tBx.TextChanged += Entry.DoChange;
                    ctrl = tBx;
                    break;
                case TemplateFieldType.DftComboBox:
                    {
                    TvcComboBox cBx = new TvcComboBox
                    {
                        Parent = Entry.FPanel, 
                        TemplateField = true
                    };
                    // FTextLen, when set, limits typed length; the drop-down width comes from
                    // TextWidth instead.
                    if (FTextLen > 0) 
                        cBx.MaxLength = FTextLen;
                    foreach (string t in Items)
                        cBx.Items.Add(StripEmbedded(t));
                    cBx.SelectedText = StripEmbedded(FItemDefault);
                    cBx.Tag = ctrlID;
                    cBx.Enabled = false;
                    cBx.Click += Entry.DoChange;
                    // More than 12 items: the list shows 12 at a time and the box gets
                    // MAX_TFWP_LINES extra pixels of width; otherwise the list shows all items.
                    if (cBx.Items.Count > 12)
                    {
                        cBx.Width = FontWidth() * TextWidth() + MAX_TFWP_LINES;
                        cBx.MaxDropDownItems = 12;
                    }
                    else
                    {
                        cBx.Width = FontWidth() * TextWidth();
                        cBx.MaxDropDownItems = Math.Max(cBx.Items.Count, 1);
                    }
                    ctrl = cBx;
                    break;
                    }
                case TemplateFieldType.DftButton:
                    TemplateFieldButton btn = new TemplateFieldButton
                                                  {
                                                      Parent = Entry.FPanel, 
                                                      Text = StripEmbedded(FItemDefault),
                                                      Height = FontHeight() + 8,
                                                      Width = FontWidth()*TextWidth()*2,
                                                      Tag = ctrlID,
                                                      Enabled = false,
                                                      OnChange = Entry.DoChange
                                                  };
                    foreach (string t in Items)
                        btn.Items.Add(StripEmbedded(t));
                    if (btn.Text == "" && Items.Count > 0)
                        btn.Text = StripEmbedded(Items[0]);
                    ctrl = btn;
                    break;
                case TemplateFieldType.DftCheckBoxes:
                case TemplateFieldType.DftRadioButtons:
                    // Each radio field takes a new group number before its buttons are made, so
                    // all its buttons share that number.
                    if (FldType == TemplateFieldType.DftRadioButtons)
                        URadioGroupIndex++;
                    var stripped = new List<string>();
                    try
                    {
                        // Each item becomes its own TvcCheckBox, inserted straight into FControls;
                        // ctrl stays null for this case, so the shared insertion at the end is
                        // skipped.
                        stripped.AddRange(Items.Select(StripEmbedded));
                        for (int i = 0; i < stripped.Count; i++)
                        {
                            TvcCheckBox cBx = new TvcCheckBox
                                                  {
                                                      Parent = Entry.FPanel, 
                                                      Text = stripped[i], 
                                                      TextAlign = ContentAlignment.MiddleLeft,
                                                      ThreeState = false,
                                                      Enabled = false,
                                                      CheckState = CheckState.Unchecked,
                                                      Font = Entry.FFont
                                                  };
                            // Width is the text length plus 3 characters' worth, measured with
                            // FontWidth.
                            cBx.Width = FontWidth() * (cBx.Text.Length + 3);
                            if (FldType == TemplateFieldType.DftRadioButtons)
                            {
                                cBx.GroupIndex = URadioGroupIndex;
                                cBx.RadioStyle = true;
                            }
                            // The default item is matched by its stripped text, so a box whose
                            // text equals the stripped FItemDefault starts checked.
                            if (stripped[i] == StripEmbedded(FItemDefault))
                                cBx.Checked = true;
                            cBx.Tag = ctrlID;
                            // Marks the box with "NL" when the field asks for separate lines.
                            if (FSepLines
                                && InTemplateFieldType(_sepLinesTypes, FldType))
                                cBx.StringData = "NL";
                            cBx.Click += Entry.DoChange;
                            // index moves ahead for each box, so the boxes sit in item order right
                            // after the caller's position.
                            index++;
                            var ctrlClass = new TemplateDialogEntry.ControlsClass("", cBx);
                            try
                            {
                                Entry.FControls.Insert(index, ctrlClass);
                            }
                            catch (Exception e)
                            {
                                MessageService.ErrorMessage(e, "CreateDialogControls: CB RB");
                            }
                            // Indents go on the first box only, or on every box when each sits on
                            // its own line.
                            if (i == 0 || FSepLines)
                                UpdateIndents(cBx);
                        }
                    }
                    catch (Exception exc)
                    {
                        MessageBox.Show("Template Error: " + exc.Message + "\r\n\r\nStack Trace\r\n" + exc.StackTrace, "CreateDialogControls()", MessageBoxButtons.OK, MessageBoxIcon.Warning); 
                    }
                    break;
                case TemplateFieldType.DftDate:
                    // An empty default gives date 0; otherwise the stored default string is
                    // converted with FMDateStrToFMDate.
                    double fmDate = EditDefault == "" ? 0 : EditDefault.FMDateStrToFMDate();
                    // Date Combo shows the button and a day part, Year & Month drops the button
                    // and day, and Year shows neither day nor month.
                    if (InDateComboTypes(FDateType))
                    {
                        TvcDateCombo tdcCbx = new TvcDateCombo
                                                  {
                                                      Parent = Entry.FPanel, 
                                                      Tag = ctrlID,
                                                      IncludeBtn = FDateType == TmplFldDateType.DtCombo,
                                                      IncludeDay = FDateType == TmplFldDateType.DtCombo,
                                                      IncludeMonth = FDateType != TmplFldDateType.DtYear,
                                                      FMDate = fmDate, 
                                                      Enabled = false,
                                                      TemplateField = true,
                                                      BorderStyle = BorderStyle.None
                                                  };
                        tdcCbx.TextChanged += Entry.DoChange;
                        ctrl = tdcCbx;
                    }
                    else
                    {
                        // Date-only boxes are 12 characters wide and boxes with time are 17; Date
                        // & Req Time also sets RequireTime.
                        TvcDateBox tdb = new TvcDateBox
                                             {
                                                 Parent = Entry.FPanel,
                                                 Tag = ctrlID,
                                                 DateOnly = FDateType == TmplFldDateType.DtDate,
                                                 RequireTime = FDateType == TmplFldDateType.DtDateReqTime,
                                                 TemplateField = true,
                                                 Enabled = false,
                                                 Width = FontWidth() * (FDateType == TmplFldDateType.DtDate ? 12 : 17),
                                                 BorderStyle = BorderStyle.FixedSingle,
                                                 FMDateTime = fmDate
                                             };
                        tdb.TextChanged += Entry.DoChange;
                        ctrl = tdb;
                    }
                    break;
                case TemplateFieldType.DftNumber:
                    // The up-down sits inside a panel, and the panel is the registered control
                    // carrying Tag and the disabled state, 10 pixels taller than the up-down.
                    var panel = new Panel {Parent = Entry.FPanel, Enabled = false, Tag = ctrlID};
                    // Minimum and Maximum are set before Value, and the default is kept inside
                    // the field's range, since NumericUpDown throws ArgumentOutOfRangeException
                    // for a value outside it. Increment is at least 1.
                    NumericUpDown numCtrl = new NumericUpDown
                                                {
                                                    Parent = panel, 
                                                    TextAlign = HorizontalAlignment.Right, 
                                                    BorderStyle = BorderStyle.FixedSingle,
                                                    Width = FontWidth()*10,
                                                    Minimum = FMinVal,
                                                    Maximum = FMaxVal,
                                                    Increment = Math.Max(FIncrement, 1),
                                                    ThousandsSeparator = false,
                                                    Value = Math.Min(Math.Max(EditDefault.ToIntDef(0), FMinVal), FMaxVal)
                                                };
                    numCtrl.TextChanged += Entry.UpDownChange;
                    panel.Height = numCtrl.Height + 10;
                    panel.Width = numCtrl.Width;
                    ctrl = panel;
                    break;
                case TemplateFieldType.DftHyperlink:
                case TemplateFieldType.DftText:
                    var lbl = FldType == TemplateFieldType.DftHyperlink
                                  ? (FieldLabel)new WebLabel()
                                  : new FieldLabel();
                    lbl.Parent = Entry.FPanel;
                    lbl.AutoSize = true;
                    lbl.Exclude = FSepLines;
                    lbl.Enabled = false;
                    // A link label shows its stripped default text when it has one, otherwise the
                    // URL itself.
                    if (FldType == TemplateFieldType.DftHyperlink)
                        lbl.Text = EditDefault != "" ? StripEmbedded(EditDefault) : URL;
                    else
                    {
                        string str = "";
                        foreach (string t in Items)
                            str += StripEmbedded(t) + "\r\n";
                        // Items are joined with CRLF, and the final Trim removes the trailing
                        // break along with any outer whitespace.
                        if (str.EndsWith("\r\n"))
                            str = str.Trim();
                        lbl.Text = str;
                    }
                    var webLabel = lbl as WebLabel;
                    if (webLabel != null)
                        webLabel.Init(URL);
                    lbl.Tag = ctrlID;
                    ctrl = lbl;
                    break;
                case TemplateFieldType.DftWP:
                    // Width is FontWidth times FMaxLen, never less than 5 characters; the height
                    // in lines comes from FTextLen passed through EnforceRange with 2 and
                    // MAX_TFWP_LINES, plus 10 pixels. The box starts filled with Items as its
                    // lines.
                    RichTextBox rTBx = new RichTextBox
                                           {
                                               Parent = Entry.FPanel, 
                                               Tag = ctrlID, 
                                               BorderStyle = BorderStyle.FixedSingle, 
                                               Width = FontWidth()*Math.Max(FMaxLen, 5),
                                               Height = FontHeight()*FTextLen.EnforceRange(2, MAX_TFWP_LINES) + 10, 
                                               ScrollBars = RichTextBoxScrollBars.ForcedVertical, 
                                               Enabled = false, 
                                               Lines = Items.ToArray()
                                           };
                    rTBx.TextChanged += Entry.DoChange;
                    ctrl = rTBx;
                    break;
            }
            // Inactive fields and check or radio fields return before here, having inserted
            // nothing or their own boxes.
            if (ctrl == null) 
                return;
            index++;
            var cClass = new TemplateDialogEntry.ControlsClass("", ctrl);
            try
            {
                // An insertion error is reported and does not stop the indent step that follows.
                Entry.FControls.Insert(index, cClass);
            }
            catch (Exception e)
            {
                MessageService.ErrorMessage(e, "CreateDialogControls: AtEnd");
            }
            UpdateIndents(ctrl);
        }
        private static int NumCharsFitInWidth(Font font, string txt, int width)
        {
            Size bounds = new Size(width, font.Height);
            return TextRenderer.MeasureText(txt, font, bounds).Width;
        }
    }
}
