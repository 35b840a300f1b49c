/*
 * Builds a panel of labels and input controls from lines of template text, and reads values back
 * from those controls. The constructor turns each line into a ControlsClass entry and splits out
 * every "{FLD:...}" marker, letting the matching TemplateField add its own controls to FControls.
 * GetPanel then lays the entries out left to right with word wrap, using the shared cursor fields
 * _x, _y, _yinc and _maxX that DoLabel and NextLine move. GetControlText later finds a control by
 * its integer Tag and formats its value, using FIndents for indentation and GetOriginalItem to map
 * displayed item text back to the field's stored item.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Linq;
using NORVOTRO.ClockAndCalendar;
using NORVOTRO.Model;
using NORVOTRO.Util;
using MSC.VC.Common;
using MSC.VC.Controls;

namespace NORVOTRO.Templates
{
    #region class TemplateDialogEntry
    public class TemplateDialogEntry
    {
        #region class ControlsClass
        /// <summary>
        /// One laid-out piece of the panel: either a run of Text to be drawn as labels, or a
        /// Control, which GetPanel places when Text is empty.
        /// </summary>
        public class ControlsClass
        {
            //=====================================================================
            public string Text;
            public readonly Control Control;

            //---------------------------------------------------------------------
            public ControlsClass(string text, Control ctrl)
            {
                Text = text;
                Control = ctrl;
            }
        }
        #endregion

        #region class IndentClass
        /// <summary>
        /// Ties a control to an indent string: GetPanel reads the indent before the control from
        /// Piece index 1 of Num, and GetControlText reads the indent for its value from Piece index
        /// 2.
        /// </summary>
        public class IndentClass
        {
            public string Num;
            public Control Control;
        }
        #endregion

        /// <summary>
        /// Layout cursor shared by GetPanel, DoLabel and NextLine: _x and _y are the current
        /// position, _yinc the height of the current line, _ybase the height of an empty line, and
        /// _maxX the widest line so far.
        /// </summary>
        private int _x, _y, _maxX, _yinc, _ybase;
        public readonly List<ControlsClass> FControls;
        private readonly List<Label> _labels = new List<Label>();

        private bool FFirstBuild { get; set; }
        public Font FFont { get; set; }
        public string FID { get; private set; }

        public List<IndentClass> FIndents { get; set; }
        private EventHandler OnChange { get; set; }
        public EventHandler FOnDestroy { get; set; }
        public FieldPanel FPanel { get; set; }
        private bool FUpdating { get; set; }


        //=====================================================================
        public TemplateDialogEntry(Control parent, string aid, List<string> textList)
        {
            // Registers this entry in TemplateField's static UDlgEntries list before any field
            // parsing runs.
            TemplateField.UDlgEntries.Add(this);
            FID = aid;
            FControls = new List<ControlsClass>();      // list of all controls on panel
            FIndents = new List<IndentClass>();
            FFont = parent.Font;               // set font for panel

            // --- Load into FControls ---------------------------------------
            foreach (var text in textList)                      // Number of lines on panel                              
            {
                var ent = new ControlsClass(text, null);        // create control
                FControls.Add(ent);                             // put into controls list
            }

            // With several lines, every line is marked with '¶' so that GetPanel starts each one
            // on a new row; a single line gets no mark and flows from the panel's start.
            if (FControls.Count > 1)                            // Paragraph control Add ¶ to make a
            {                                                   // new paragraph.
                foreach (var ent in FControls)
                {
                    ent.Text = '¶' + ent.Text;
                }
            }

            // --- Set Font, Parent and rebuild (set widths & heights) -------
            FFirstBuild = true;
            // The panel is created before parsing because CreateDialogControls receives this entry
            // and can add controls to it.
            FPanel = new FieldPanel
                     {
                        AutoSize = true,                          // Resize the dialog later
                        FEntry = this,
                        Parent = parent,
                        Font = FFont                              // Set font to use
                     };
            // --- Parse each control ----------------------------------------
            for (int ctr = 0; ctr < FControls.Count; ctr++)         // Go through all controls on screen
            {
                string txt = FControls[ctr].Text;
                int fndex = txt.IndexOf("{FLD:", StringComparison.OrdinalIgnoreCase);

                if (fndex >= 0)     // If the text in the control indicates "field"
                {
                    int startPos = 0;
                    string ftext; string emf;
                    // A backtick right after "{FLD:" is followed by five characters, read as a
                    // number with 0 as default and passed on as startPos; those six characters are
                    // removed so the field name starts right after "{FLD:".
                    if (txt.Substring(fndex + "{FLD:".Length, 1) == "`")
                    {
                        startPos = txt.Substring(fndex + "{FLD:".Length + 1, 5).ToIntDef(0);
                        txt = txt.Remove(fndex + "{FLD:".Length, 6);
                    }
                    // endex is the position of the first "}" counted from just after "{FLD:"; a
                    // value of 0 or 1 means the name is empty or one character long, and is
                    // handled as a malformed marker below.
                    int endex = txt.Substring(fndex + "{FLD:".Length).IndexOf("}", StringComparison.OrdinalIgnoreCase);

                    if (endex > 1)      // If second "}" is found
                    {     //---------- Retrieve Embedded data field and name ------------ 
                        // Worked example: for "Age {FLD:F1^X} years", fndex is 4 and the first "}"
                        // is 4 characters after position 9. endex becomes 12 and len becomes 4, so
                        // ftext is "F1^X", and the Remove call drops the 10 characters
                        // "{FLD:F1^X}".
                        endex += fndex + "{FLD:".Length - 1;
                        int len = endex - fndex - "{FLD:".Length + 1;
                        ftext = txt.Substring(fndex + "{FLD:".Length, len);    // e.g.  F1^ContextInterviewType
                        emf = ftext;
                        var tmpField = TemplateField.GetTemplateField(emf, false);
                        txt = txt.Remove(fndex, len + "{FLD:".Length + 1);
                        if (tmpField != null)
                        {         // TemplateField exists
                            // The entry keeps only the text before the marker; a required field
                            // gets an asterisk after that text.
                            FControls[ctr].Text = txt.Substring(0, fndex);
                            if (tmpField.Required)
                                FControls[ctr].Text += "*";

                        
                            try
                            {
                                // CreateDialogControls receives ctr by reference and may advance
                                // it past the controls it adds. The text after the marker is then
                                // inserted after them, so the loop parses it next for further
                                // markers.
                                tmpField.CreateDialogControls(this, ref ctr, startPos);
                                var ent = new ControlsClass(txt.Substring(fndex), null);
                                FControls.Insert(ctr + 1, ent);                 // Put arg back into dialog entry
                            }
                            catch (Exception ex)
                            {
                                Utility.ShowError(ex.Message);
                            }
                        }
                        else
                        {
                            // An unknown field name is dropped together with its marker, and ctr
                            // is stepped back so the same entry is scanned again for later
                            // markers.
                            FControls[ctr].Text = txt;                              // no template found to draw 
                            ctr--;
                        }
                    }
                    else
                    {
                        // With no usable closing brace, only the "{FLD:" prefix is removed and the
                        // entry is scanned again, so any later marker on the same line is still
                        // handled.
                        txt = txt.Remove(fndex, "{FLD:".Length);
                        FControls[ctr].Text = txt;                                  // remove {FLD: from text
                        ctr--;                                                      // do for others in the line
                    }
                }
            }
        }

        /// <summary>
        /// Returns the value of the first control whose Tag equals ctrlID and sets foundEntry when
        /// one exists. All tagged checkboxes are collected instead, because a checkbox clears
        /// notDone. Returns an empty string when nothing matches.
        /// </summary>
        public string GetControlText(int ctrlID, bool noCommas, ref bool foundEntry, bool autoWrap, string emField = "")
        {
            string res = "";

            bool notDone = false;
            int indent = -1;
            foreach (var ctrl in FControls)       // Go through Controls to see if ctrlID==Tag 
            {
                if (ctrl.Control != null && ctrl.Control.Tag != null && (int)ctrl.Control.Tag == ctrlID)
                {
                    foundEntry = true;
                    notDone = true;
                    // The indent is read only for the first matching control: Piece index 2 of the
                    // IndentClass Num, converted by ToIntDef with 5 as its default, or 0 when the
                    // control has no indent entry.
                    if (indent < 0)
                    {
                        string ist = "";
                        IndentClass ed = FIndents.FirstOrDefault(ct => ct.Control == ctrl.Control);
                        if (ed != null)
                            ist = ed.Num;
                        indent = ist == "" ? 0 : ist.Piece("^", 2).ToIntDef(5);
                    }

                    if (ctrl.Control is FieldLabel)             // If the control is of type FieldLabel
                    {
                        if (!((FieldLabel)(ctrl.Control)).Exclude)    // And it is not tagged for "exclusion"
                        {
                            // For labels, emField selects where the text comes from: a hyperlink
                            // field gives EditDefault, or URL when that is empty; a text field
                            // gives its Items joined by ToStr; any other type gives the label's
                            // own text.
                            if (emField != "")
                            {
                                var tempField = TemplateField.GetTemplateField(emField, false);
                                if (tempField != null)
                                    switch (tempField.FldType)      // Select template field type and pull data
                                    {                               // from the correct control
                                        case TemplateFieldType.DftHyperlink:
                                            res = tempField.EditDefault != "" ? tempField.EditDefault : tempField.URL;
                                            break;

                                        case TemplateFieldType.DftText:   // Dropdown text
                                            var str = tempField.Items.ToStr();
                                            // Trim runs only when the joined text ends in a line
                                            // break, so it removes that trailing break and any
                                            // outer spaces.
                                            if (str.EndsWith("\r\n"))
                                                str = str.Trim();
                                            res = str;
                                            break;

                                        case TemplateFieldType.DftWP:
                                        default:
                                            res = ctrl.Control.Text;
                                            break;
                                    }
                                else
                                {
                                    Utility.ShowError("GetControlText: Unknown TemplateField - " + emField);
                                }
                            }
                            else
                            {
                                res = ctrl.Control.Text;
                            }
                        }
                    }
                    else
                    {   // Not TemplateFieldType.Item - Free Text, Date, Multiline text (paragraph)
                        if (ctrl.Control is TextBox)
                        {
                            res = ctrl.Control.Text;
                        }
                        else if (ctrl.Control is TvcComboBox)
                        {
                            // The combo text shown may be a stripped form of an item, so
                            // GetOriginalItem is asked for the stored item, and the shown text is
                            // kept when no match exists.
                            res = ctrl.Control.Text;
                            var tst = GetOriginalItem(res, emField);
                            if (tst != "")
                                res = tst;
                        }
                        else if (ctrl.Control is TvcDateCombo)
                        {
                            // Date combos give both forms, separated by a colon: the DateText()
                            // result first and FMDate second.
                            res = ((TvcDateCombo)ctrl.Control).DateText() + ":" +
                                ((TvcDateCombo)ctrl.Control).FMDate;
                        }
                        else if (ctrl.Control is TvcDateBox)
                        {
                            res = ((TvcDateBox)(ctrl.Control)).Text;
                        }
                        else if (ctrl.Control is RichTextBox)   // multiple lines
                        {
                            // Without indent or wrapping, the text is returned as is. With
                            // autoWrap, the lines are joined by single spaces; otherwise each line
                            // is prefixed with indent spaces and the lines are joined by CRLF.
                            if (indent == 0 && !autoWrap)
                                res = ctrl.Control.Text;
                            else
                            {
                                foreach (var line in ((RichTextBox)(ctrl.Control)).Lines)
                                {
                                    if (autoWrap)
                                    {
                                        if (res != "")
                                            res += " ";
                                        res += line;
                                    }
                                    else
                                    {
                                        if (res != "")
                                            res += "\r\n";
                                        res += (new string(' ', indent)) + line;
                                    }
                                }
                                // Clearing indent here keeps the final prefix step from indenting
                                // the first line a second time.
                                indent = 0;       // exit loop
                            }
                        }
                        else if (ctrl.Control is TvcCheckBox)
                        {
                            // Clearing notDone keeps the loop going, so every checked box with
                            // this Tag is added. The parts are joined by "|" when noCommas is set,
                            // otherwise by ", ", and each part is mapped through GetOriginalItem.
                            notDone = false;
                            if (((TvcCheckBox)(ctrl.Control)).Checked)
                            {
                                if (res != "")
                                    res += noCommas ? "|" : ", ";
                                var str = GetOriginalItem(ctrl.Control.Text, emField);
                                if (str != "")
                                    res += str;
                                else
                                    res += ctrl.Control.Text;
                            }
                        }
                        else if (ctrl.Control is TemplateFieldButton)
                        {
                            res = ctrl.Control.Text;
                            var tst = GetOriginalItem(res, emField);
                            if (tst != "")
                                res = tst;
                        }
                        else if (ctrl.Control is Panel)      // UpDown control
                        {
                            // The value comes from the first NumericUpDown inside the panel and is
                            // formatted with invariant culture, so the decimal separator does not
                            // depend on the user's locale.
                            foreach (Control e in ctrl.Control.Controls)
                                if (e is NumericUpDown)
                                {
                                    res = ((NumericUpDown)e).Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                    break;
                                }
                        }
                    }
                }
                if (notDone) break;          // found it - exit loop
            }

            // The indent prefix is skipped when noCommas is set, and also when a multi-line box
            // has already reset indent to 0.
            if (indent > 0 && !noCommas)                    // indent reached and not autoWrap
                res = new string(' ', indent) + res;
            return res;
        }


        //---------------------------------------------------------------------
        private void DoLabel(string text)
        {                                               // create label
            // The label sits at the cursor, and its auto-sized width moves _x, so the next label
            // or control follows it on the same row.
            var lbl = new Label
                        {
                            AutoSize = true,
                            Parent = FPanel,
                            Text = text,
                            Left = (_x),
                            Top = _y
                        };
            _labels.Add(lbl);
            _x += lbl.Width;                            // increment position
        }

        //=====================================================================
        #region GetPanel
        public Panel GetPanel(int maxLen, Control parent)
        {                                       // create controls on panel - called only from FieldPanel
            // Layout runs on the first call, and again only when the panel's width differs from
            // maxLen; otherwise the panel from the last layout is returned unchanged.
            if (FFirstBuild || FPanel.Width != maxLen)
            {
                if (FFirstBuild)
                    FFirstBuild = false;
                // Text labels are disposed and rebuilt on each layout, while field controls are
                // only moved.
                foreach (var l in _labels)
                    l.Dispose();
                _labels.Clear();
                _y = 0;
                _x = 0;
                // The base row height is the font height plus 5 pixels; _yinc grows for taller
                // controls on a row and is reset by NextLine.
                _ybase = (int)FFont.GetHeight() + 5;
                _yinc = _ybase;

                _maxX = 0;
                bool newPara = false;

                foreach (var ce in FControls)
                {
                    string txt = ce.Text;
                    if (txt.StartsWith('¶'.ToString()))        // New paragraph
                    {
                        // A '¶' starts a new row when the cursor is mid-row, or when the previous
                        // paragraph was empty, so an empty paragraph leaves a blank row.
                        if (_x > 0 || newPara)
                            NextLine();
                        txt = txt.Remove(0, 1);
                        newPara = (txt == "");
                    }

                    if (txt != "")                          // Label
                    {                                       // Word wrap
                        while (txt != "")                   // Process whole txt - wrap at width
                        {
                            // Measure text for maxLines or maxWidth etc
                            int len = NumCharsFitInWidth(FFont, txt, maxLen - _x);
                            if (len >= txt.Length)          // text will fit
                            {                               // Put out the whole thing
                                DoLabel(txt);
                                txt = "";
                            }
                            else if (len < 1)               // Can txt be shortened (i.e. wrapped and include some of txt)
                            {
                                NextLine();                 // Nope - need to wrap
                            }
                            else
                            {
                                // Look for shortened text
                                do
                                {
                                    // Scans back from the first character that does not fit to the
                                    // nearest space. The text before the space is placed, and the
                                    // space itself is dropped at the line break.
                                    if (txt[len] == ' ')
                                    {                       // Can we break on space - if yes do it
                                        DoLabel(txt.Substring(0, len));
                                        NextLine();
                                        txt = txt.Substring(len + 1);
                                        break;
                                    }
                                    len--;
                                } while (len > 0);
                                // No space was found. At the start of a row the word is cut at the
                                // full width; mid-row, the loop moves to a new row and tries
                                // again. Example: with 40 pixels left and "hello world" fitting
                                // only "hell", no space lies at or before index 4, so the text
                                // moves to the next row.
                                if (len == 0)               // text different from  width (includes/excludes
                                {                           // last char
                                    if (_x == 0)            // chars exceed control length but word wrapped
                                    {
                                        len = NumCharsFitInWidth(FFont, txt, maxLen);
                                        DoLabel(txt.Substring(0, len));
                                        NextLine();
                                        txt = txt.Substring(len);
                                    }
                                    else
                                        NextLine();
                                }
                            }
                        }
                    }
                    else if (ce.Control != null)               // Control exists
                    {
                        string cstr = "";
                        Control pCtrl = ce.Control;
                        IndentClass ed = FIndents.FirstOrDefault(ic => ic.Control == pCtrl);
                        if (ed != null)
                            cstr = ed.Num;
                        // The control's own indent comes from Piece index 1 of its IndentClass
                        // Num, converted by ToIntDef with 5 as its default, or 0 when it has none.
                        int indent = cstr == "" ? 0 : cstr.Piece("^", 1).ToIntDef(5);
                        if (_x > 0)
                        {
                            // A checkbox whose StringData is "NL" pushes the cursor to the row
                            // end, so the width check below moves it onto a new row.
                            if (_x < maxLen && ce.Control is TvcCheckBox && ((TvcCheckBox)(ce.Control)).StringData == "NL")
                            {
                                _x = maxLen;
                            }
                            // When the parent passed in is a checked checkbox, child checkboxes
                            // placed mid-row are checked as well.
                            if (parent is TvcCheckBox && ((TvcCheckBox)parent).Checked && ce.Control is TvcCheckBox)
                                ((TvcCheckBox)(ce.Control)).Checked = true;
                            if ((ce.Control.Width + _x + indent) > maxLen)
                                NextLine();
                        }
                        _x += indent;
                        // Controls are offset 3 pixels right and 1 pixel up from the cursor, to
                        // line them up with the label text around them.
                        ce.Control.Left = _x + 3;
                        ce.Control.Top = _y - 1;
                        _x += ce.Control.Width;
                        if (_yinc <= ce.Control.Height)
                            _yinc = ce.Control.Height + 1;
                        if (_x < maxLen)
                        {
                            // A rich text box, or a label with a line break after its first
                            // character, fills the rest of the row, so the next item starts below
                            // it.
                            if ((ce.Control is RichTextBox) || (ce.Control is Label && ce.Control.Text.IndexOf("\r\n", StringComparison.OrdinalIgnoreCase) > 0))
                                _x = maxLen;
                        }
                    }
                }
                // The last row is closed so _y and _maxX include it before the panel size is set
                // from them.
                NextLine();
                FPanel.Height = _y - 1;
                FPanel.Width = _maxX;
            }

            return FPanel;
        }
        #endregion

        /// <summary>
        /// Measures longer and longer prefixes with TextRenderer and stops at the first one wider
        /// than width. This returns 0 when not even one character fits, including when width is
        /// zero or negative.
        /// </summary>
        private static int NumCharsFitInWidth(Font font, string txt, int width)
        {
            int n = 0;
            while (n < txt.Length && TextRenderer.MeasureText(txt.Substring(0, n + 1), font).Width <= width)
                n++;
            return n;
        }

        // -------------------------------------------------------------------------
        // Keep track of window width of longest line in _maxX
        // -------------------------------------------------------------------------
        private void NextLine()
        {
            // Records the widest row, which sets the panel width, then moves down by the tallest
            // item on the row and resets the row height for the next row.
            if (_maxX < _x)
                _maxX = _x;
            _x = 0;
            _y += _yinc;
            _yinc = _ybase;
        }

        public void DoChange(object sender, EventArgs e)
        {
            // Raises OnChange only when FUpdating is false.
            if (!FUpdating)
            {
                if (OnChange != null)
                {
                    OnChange(this, e);
                }
            }
        }

        /// <summary>
        /// Maps display text back to the field's stored item. Each item in the field's Items is
        /// passed through StripEmbedded, and the raw items are appended after the stripped ones, so
        /// index Count + ind holds the raw form of the match. Example: with 3 items and a match at
        /// 1, the result is tempList[4], which is Items[1].
        /// </summary>
        private static string GetOriginalItem(string istr, string emField)
        {
            // Returns an empty string when no field name is given, when the field is unknown, when
            // nothing matches, or when an exception is shown.
            if (emField == "") return "";
            var tempField = TemplateField.GetTemplateField(emField, false);
            if (tempField == null) return "";
            try
            {
                var tempList = tempField.Items.Select(TemplateField.StripEmbedded).ToList();
                var ind = tempList.IndexOf(istr);
                if (ind >= 0)
                {
                    tempList.AddRange(tempField.Items);                 // leap of faith
                    return tempList[tempField.Items.Count + ind];
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Template Error: " + e.Message + "\r\n\r\nStack Trace\r\n" + e.StackTrace,
                    "GetOriginalItem()", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return "";
        }

        /// <summary>
        /// Forwards to DoChange, so changes to an up-down control follow the same FUpdating check
        /// as other changes.
        /// </summary>
        public void UpDownChange(object sender, EventArgs e)
        {
            DoChange(sender, e);
        }
    }

    #endregion
}
