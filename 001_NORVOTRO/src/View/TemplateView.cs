/*
 * Turns template boilerplate text into a scrollable dialog of checkboxes and entry panels, then
 * gathers the chosen text back out. Execute splits the joined boilerplate on "^@@^" into items and
 * records each one in FIndex as "start~length~props^". BuildAllControls then lays out one control
 * per item through BuildCB. Clicking a checkbox sets FRepaintBuild, and the next layout update
 * rebuilds the dialog so child items appear or vanish with their parent's check state. GetText
 * reads the controls back in item order and resolves each chosen item's fields. The Templates list
 * and its root slots are static, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using NORVOTRO.Base;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Templates;
using NORVOTRO.Util;
using MSC.VC.Common;
using MSC.VC.Controls;
using Color = System.Windows.Media.Color;
using Control = System.Windows.Forms.Control;
using MessageBox = System.Windows.Forms.MessageBox;

namespace NORVOTRO.View
{
  /// <summary>
  ///   Interaction logic for TemplateView.xaml
  /// </summary>
  public partial class TemplateView : BaseDialogView
  {
    /// <summary>
    /// Pairs a control with a zero-padded copy of its item number so GetText can sort controls into
    /// item order.
    /// </summary>
    private class ControlsClass
    {
      public readonly String Text;
      public readonly Control Control;

      public ControlsClass(String text, Control ctrl)
      {
        Text = text;
        Control = ctrl;
      }
    }

    /// <summary>
    /// Records the own ID (piece 3 of an item's props) for each built item number, so BuildCB can
    /// match controls by ID on rebuild and remove them when they are skipped.
    /// </summary>
    private class BuildIdxClass
    {
      public readonly String Text;
      public readonly Int32 Index;

      public BuildIdxClass(String text, Int32 indx)
      {
        Text = text;
        Index = indx;
      }
    }

    /// <summary>
    /// Counts how often an unsuffixed dialog ID has been seen while Execute renumbers repeated IDs.
    /// </summary>
    private class IDCount
    {
      public String ID;
      public Int32 Count;
    }

    /// <summary>
    /// Puts null texts first and orders the rest ordinally; with the zero padding from GetText this
    /// matches numeric order.
    /// </summary>
    private class TmplComparer : IComparer<ControlsClass>
    {
      public Int32 Compare(ControlsClass x, ControlsClass y)
      {
        if (x.Text == null)
        {
          if (y.Text == null)
            return 0;
          return -1;
        }
        if (y.Text == null)
          return 1;
        return String.Compare(x.Text, y.Text, StringComparison.Ordinal);
      }
    }


    private const Int32 INDENT_GAP = 20;
    private const Int32 GAP = 4;

    private readonly List<BuildIdxClass> _buildIdx = new List<BuildIdxClass>();
    private readonly List<TemplateDialogEntry> _fEntries = new List<TemplateDialogEntry>();
    /// <summary>
    /// IDs of items whose text is the "&lt;@&gt;" placeholder; children of these items are not
    /// gated by a parent control.
    /// </summary>
    private readonly List<String> _noTextID = new List<String>();
    private Int32 _maxPnlWidth;
    /// <summary>
    /// Static, so one list is shared by all views; Execute clears it.
    /// </summary>
    private static readonly List<Template> _templates = new List<Template>();
    /// <summary>
    /// Scroll offset saved when a checkbox is clicked and restored after the rebuild.
    /// </summary>
    private System.Drawing.Point _fPosition;
    private List<String> _fTemplate = new List<String>();

    public TemplateView()
    {
      InitializeComponent();
      InitializeFlowLayoutPanel();
    }


    /// <summary>
    /// Clears the shared template and dialog-entry lists before parsing, so entries from a previous
    /// dialog are not found again. If no item is found, the caller's boilerplate list is emptied;
    /// errors are shown in a message box rather than thrown.
    /// </summary>
    public Boolean Execute(List<String> boilerplate, String captionText, Boolean previewMode = false)
    {
      Templates.Clear();
      TemplateField.UDlgEntries.Clear();
      try
      {
        List<IDCount> dlgIDCounts = new List<IDCount>();
        if (previewMode)
          Height = 240;
        Title = captionText;

        // Field IDs are inserted before the text is stored, so the offsets recorded below refer to
        // the text with IDs in place.
        AssignFieldIDs(ref boilerplate);
        FTemplate = boilerplate;
        FIndex = "";
        String s = boilerplate.ToStr();
        FOneOnly = s.PieceCount("^@@^") == 1;
        FCount = 0;
        FFirstIndent = 99999;
        // i is the offset of the current item in the full text and s is the remainder. Example:
        // "AB^@@^CD^@=xyz^@@^" records "0~2~^", then "6~2~" followed by the rewritten props, and i
        // ends at 18.
        Int32 i = 0;
        Int32 j;
        do
        {
          j = s.IndexOf("^@@^", StringComparison.Ordinal);
          // A delimiter at position 0 is an empty item, recorded like any other.
          if (j >= 0)
          {
            // This searches the whole remaining string; a "^@=" that lies past the current
            // delimiter belongs to a later item.
            Int32 dlgPropsStart = s.IndexOf("^@=", StringComparison.Ordinal);
            String dlgPropsPiece;
            // dlgPropsStart is measured from the item's start, so it also serves as the item's
            // text length.
            if (dlgPropsStart > 0 && dlgPropsStart < j)
            {
              // Directive found in this item - remove
              dlgPropsPiece = s.Substring(dlgPropsStart + "^@=".Length, j - dlgPropsStart - "^@=".Length);
              CountDlgProps(ref dlgPropsPiece, ref dlgIDCounts);
            }
            else
            {
              // Assume directive is at end of data
              dlgPropsPiece = "";
              // With no directive, the whole item up to the delimiter is its text.
              dlgPropsStart = j;
            }
            FCount++;
            FIndex += i + "~" + dlgPropsStart + "~" + dlgPropsPiece + "^";
            i += j + "^@@^".Length;

            // Piece 5 of the props is the indent level; the smallest one seen becomes the zero
            // indent in BuildCB.
            Int32 indx = dlgPropsPiece.Piece(";", 5).ToIntDef(0);
            if (FFirstIndent > indx)
              FFirstIndent = indx;
          }

          if (j >= 0)
            s = s.Remove(0, j + "^@@^".Length);
        } while (j >= 0);

        if (FCount > 0)
        {
          BuildAllControls();
        }
        else
          boilerplate.Clear();

      }
      catch (Exception ex)
      {
        MessageBox.Show("Template Error: " + ex.Message + "\r\n\r\nStack Trace\r\n" + ex.StackTrace, "Execute()", MessageBoxButtons.OK, MessageBoxIcon.Warning);
      }
      return false;
    }

    /// <summary>
    /// Reuses a template already listed under the same ID, except for an empty or "0" ID, which
    /// always creates a new one. New active templates of the root, my-root, titles, consults or
    /// procedures types go into the static slots. The result is added to owner's children whether
    /// it is new or reused.
    /// </summary>
    private static Template AddTemplate(String dataString, Template owner = null)
    {
      Template temp = null;
      String id = dataString.Piece("^", 1);
      if ((id != "") && (id != "0"))
        temp = Templates.FirstOrDefault(tid => tid.FID == id);
      if (temp == null)
      {
        // Not already in templates list, so create new item and add
        temp = new Template(dataString) { FID = id, Parent = owner };
        Templates.Add(temp);
        if (temp.FActive)
          switch (temp.FRealType)
          {
            case TemplateType.TtRoot:
              RootTemplate = temp;
              break;
            case TemplateType.TtMyRoot:
              MyTemplate = temp;
              break;
            case TemplateType.TtTitles:
              TitlesTemplate = temp;
              break;
            case TemplateType.TtConsults:
              ConsultsTemplate = temp;
              break;
            case TemplateType.TtProcedures:
              ProceduresTemplate = temp;
              break;
          }
      }
      if (owner != null)
        owner.AddChild(temp);
      return temp;
    }

    #region Field Value(s)

    private List<BuildIdxClass> FBuildIdx
    {
      get { return _buildIdx; }
    }

    private Boolean FBuilding { get; set; }
    private Int32 FCount { get; set; }
    private List<TemplateDialogEntry> FEntries
    {
      get { return _fEntries; }
    }

    private Int32 FFirstIndent { get; set; }

    private String FIndex { get; set; }

    private static Boolean FOneOnly { get; set; }

    private List<String> FNoTextID
    {
      get { return _noTextID; }
    }

    public static List<Template> Templates
    {
      get { return _templates; }
    }

    private static Template RootTemplate { get; set; }
    private static Template MyTemplate { get; set; }
    private static Template TitlesTemplate { get; set; }
    private static Template ConsultsTemplate { get; set; }
    private static Template ProceduresTemplate { get; set; }

    private Boolean FRepaintBuild { get; set; }

    private Int32 FTabPos { get; set; }

    private List<String> FTemplate
    {
      get
      {
        return _fTemplate
          ;
      }
      set { _fTemplate = value; }
    }

    #endregion

    /// <summary>
    /// The host's child must be a Panel; otherwise MainPanel stays null.
    /// </summary>
    private void InitializeFlowLayoutPanel()
    {
      MainPanel = FlowLayoutHost.Child as Panel;
      if (MainPanel != null) MainPanel.VerticalScroll.Enabled = true;
    }

    /// <summary>
    /// Loads a template's children once. A failed fetch leaves the template unexpanded, so it is
    /// tried again.
    /// </summary>
    public static void ExpandTemplate(Template template)
    {
      if (template.FExpanded)
        return;

      // A template with no children is marked expanded without a fetch.
      if (template.FChildren != 0)
        try
        {
          List<String> boilerplate = TemplateRepo.GetTemplateChildren(template.FID);
          // For each child in template create the item (with template as parent)
          foreach (String item in boilerplate)
            AddTemplate(item, template);
        }
        catch (Exception ex)
        {
          MessageBox.Show("Template Error: " + ex.Message + "\r\n\r\nStack Trace\r\n" + ex.StackTrace, "ExpandTemplate()", MessageBoxButtons.OK, MessageBoxIcon.Warning);
          return;
        }

      // The item IENs are backed up only after a successful expansion.
      template.FExpanded = true;
      template.FBkup.BItemIENs = template.ItemIENs();
      template.FBkup.SavedItemIENs = true;
    }

    /// <summary>
    /// Acts only while TMShared.GettingDialogText is set: it replaces an existing "^@=...^@@^"
    /// directive or appends one, and an empty item becomes "&lt;@&gt;". Example: "Text" with props
    /// "P" gives "Text^@=P^@@^".
    /// </summary>
    public static String DlgText(String list, String dlgProps)
    {
      String dt = list;
      if (!TMShared.GettingDialogText) return dt;
      if (dt == "")
        dt = "<@>";
      Int32 j = dt.IndexOf("^@=", StringComparison.Ordinal);
      Int32 l = dt.IndexOf("^@@^", StringComparison.Ordinal);
      if (j > 0 && l > 0)
        dt = dt.Remove(j, l - j + "^@@^".Length);
      else
        j = dt.Length;
      dt = dt.Insert(j, "^@=" + dlgProps + "^@@^");
      return dt;
    }

    /// <summary>
    /// The first sighting of an ID stores it with count 0 and gives "A.0"; the next gives "A.1",
    /// and so on.
    /// </summary>
    private static void IncDlgID(ref String id, ref List<IDCount> dlgIDCounts)
    {
      var lid = id;
      IDCount ic = dlgIDCounts.Find(type => type.ID == lid);
      if (ic != null)
      {
        ic.Count = ic.Count + 1;
        id += "." + ic.Count;
      }
      else
      {
        ic = new IDCount { ID = id };
        dlgIDCounts.Add(ic);
        id += ".0";
      }
    }

    /// <summary>
    /// Rewrites the props so the required ID (piece 3) gets a unique suffix and the parent ID
    /// (piece 4) points at the parent's latest suffix. A parent not counted before keeps its ID
    /// as it is.
    /// </summary>
    private static void CountDlgProps(ref String dlgID, ref List<IDCount> dlgIDCounts)
    {
      String reqID = dlgID.Piece(";", 3);
      String pid = dlgID.Piece(";", 4);
      IDCount ic;
      if (pid != "")
      {
        var pid1 = pid;
        ic = dlgIDCounts.Find(type => type.ID == pid1);
        if (ic != null)
          pid += "." + ic.Count;
      }

      // An empty required ID is left without a suffix.
      if (reqID != "")
        IncDlgID(ref reqID, ref dlgIDCounts);
      MFunctions.SetPiece(ref dlgID, ";", reqID, 3, 0);
      MFunctions.SetPiece(ref dlgID, ";", pid, 4, 0);
    }

    /// <summary>
    /// Puts a fresh field ID right after each "{FLD:" unless the next character is a backquote.
    /// Example: "{FLD:NAME}" becomes "{FLD:" plus the new ID plus "NAME}".
    /// </summary>
    private static String AssignFieldIDs(String txt)
    {
      if (txt.IndexOf("{FLD:", StringComparison.Ordinal) == -1)
        return txt;
      for (Int32 i = 0; i < txt.Length - "{FLD:".Length; i++)
      {
        var s = txt.Substring(i, "{FLD:".Length);
        if (s == "{FLD:")
        {
          i += "{FLD:".Length;
          if (i < txt.Length)
          {
            s = txt.Substring(i, 1);
            if (s != "`")
            {
              txt = txt.Insert(i, TemplateField.UDlgEntries.GetNewFieldID());
              i += 6;
            }
          }
        }
      }
      return txt;
    }

    private static void AssignFieldIDs(ref List<String> sl)
    {
      for (Int32 i = 0; i < sl.Count; i++)
        sl[i] = AssignFieldIDs(sl[i]);
    }

    /// <summary>
    /// Defers the rebuild to flowLayoutHost_LayoutUpdated through FRepaintBuild and saves the
    /// scroll offset for BuildAllControls to restore.
    /// </summary>
    private void ItemChecked(Object sender, EventArgs e)
    {
      FRepaintBuild = true;
      InvalidateVisual();
      _fPosition = MainPanel.AutoScrollPosition;
    }

    /// <summary>
    /// The FBuilding flag stops a rebuild that starts while one is already running; it is reset in
    /// finally even if BuildCB throws.
    /// </summary>
    private void BuildAllControls()
    {
      if (FBuilding)
        return;
      FBuilding = true;
      try
      {
        MainPanel.SuspendLayout();
        FTabPos = 0;
        // An empty panel means the first build, where BuildCB creates controls; later passes only
        // look up, show or remove them.
        Boolean firstTime = MainPanel.Controls.Count == 0;
        FNoTextID.Clear();
        Int32 y = GAP;
        MainPanel.VerticalScroll.Value = 0;
        Int32 indexCount = FIndex.PieceCount("^");
        // Items are built in order, so y accumulates from top to bottom and a parent earlier in
        // the list is placed before its children look it up.
        for (Int32 i = 1; i <= FCount; i++)
          if (i <= indexCount)
            BuildCB(FIndex.Piece("^", i), i, ref y, firstTime);
          else
            BuildCB("", i, ref y, firstTime);
        // AutoScrollPosition reads back as negative offsets but must be set with positive ones,
        // hence Math.Abs.
        _fPosition.Y = Math.Abs(_fPosition.Y);
        MainPanel.AutoScrollPosition = _fPosition;
        MainPanel.ResumeLayout(false);
      }
      finally
      {
        FBuilding = false;
      }
    }

    /// <summary>
    /// Collects text from checked checkboxes only, or from every panel when FOneOnly is set, in
    /// item order. dest is cleared first, and errors are shown rather than thrown.
    /// </summary>
    public void GetText(ref List<String> dest, Boolean includeEmbeddedFields)
    {
      String s = FTemplate.ToStr();
      var idx = new List<ControlsClass>();
      dest.Clear();
      try
      {
        foreach (Control ctrl in MainPanel.Controls)
          if (ctrl.Tag != null)
          {
            String r = ctrl.Tag.ToString();
            // Pads tags to seven digits so ordinal sorting matches numeric order; for example "9"
            // becomes "0000009" and sorts ahead of "0000010".
            r = new String('0', 7 - r.Length) + r;
            var ci = new ControlsClass(r, ctrl);
            idx.Add(ci);
          }
        var cxp = new TmplComparer();
        idx.Sort(cxp);
        foreach (var ctrl in idx)
        {
          Boolean txtUsed = false;
          if (ctrl.Control is TvcCheckBox && ((TvcCheckBox)ctrl.Control).Checked)
            txtUsed = true;
          else if (FOneOnly && ctrl.Control is Panel)
            txtUsed = true;
          if (txtUsed)
          {
            String str = FIndex.Piece("^", (Int32) ctrl.Control.Tag);
            var i = str.Piece("~", 1).ToIntDef(0);
            var j = str.Piece("~", 2).ToIntDef(0);
            Boolean multiLn = str.Piece("~", 3).PadRight(2).Substring(1, 1) == "1";
            // The slice starts at the item's offset and runs for its recorded text length, so the
            // directive is left out.
            String s2 = TemplateField.ResolveTemplateFields(s.Substring(i, j), false, multiLn, includeEmbeddedFields);
            dest.Add(s2);
          }
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show("Template Error: " + ex.Message + "\r\n\r\nStack Trace\r\n" + ex.StackTrace, "GetText()", MessageBoxButtons.OK, MessageBoxIcon.Warning);
      }
    }

    /// <summary>
    /// Tab order follows build order, one index per control.
    /// </summary>
    private void NextTabCtrl(ref Control ctrl)
    {
      if (ctrl != null)
      {
        FTabPos++;
        ctrl.TabIndex = FTabPos;
      }
    }

    /// <summary>
    /// Builds, shows or removes the control for the FIndex entry at position cbIdx. In the props,
    /// character 0 marks multi-line, 1 truncates to the first line, 2 ignores the parent's check
    /// state, and 4 counts leading line breaks to drop. The ";" pieces 2 to 5 hold the group index,
    /// own ID, parent ID and indent.
    /// </summary>
    private void BuildCB(String indexPiece, Int32 cbIdx, ref Int32 y, Boolean firstTime)
    {
      Int32 i = indexPiece.Piece("~", 1).ToIntDef(0);
      Int32 j = indexPiece.Piece("~", 2).ToIntDef(0);
      String str = indexPiece.Piece("~", 3);
      Boolean multiLn = str.Length > 0 && str[0] == '1';
      Boolean allwMT = str.Length > 1 && str[1] == '1';
      Boolean disableCB = str.Length > 2 && str[2] == '1';
      // Load the annotation (comment) line first as it will alter the offset
      Int32 dlgProps;
      if (str.Length >= 5)
        dlgProps = str.Substring(4, 1).ToIntDef(0);
      else
        dlgProps = 0;
      Int32 irpt = str.Piece(";", 2).ToIntDef(0);
      String sorc = str.Piece(";", 3);
      String pid = str.Piece(";", 4);
      // The indent is relative to the smallest in the template, so the least indented items sit at
      // GAP.
      Int32 indx = str.Piece(";", 5).ToIntDef(0) - FFirstIndent;

      // The first time through creates the controls, 
      //   after that all we need to check is what items
      //   should display or be removed.
      Control ctrl = null;
      Control pr = null;
      Boolean parentHasText;
      // A parent listed in FNoTextID has no control of its own and so does not gate this item.
      if (pid != "")
        parentHasText = FNoTextID.IndexOf(pid) < 0;
      else
        parentHasText = true;
      // On rebuild, finds this item's existing control by its own ID and the parent's control by
      // the parent ID. The loop stops once both needed matches are found; on the first build it
      // scans every control.
      foreach (Control c in MainPanel.Controls)
        if (c.Tag != null)
        {
          Int32 idx = (Int32)c.Tag;
          BuildIdxClass cixp = FBuildIdx.Find(item => item.Index == idx);

          String txt = cixp != null ? cixp.Text : FIndex.Piece("^", idx).Piece("~", 3).Piece(";", 3);
          if (!firstTime && (ctrl == null) && (txt == sorc))
            ctrl = c;
          if (parentHasText && pid != "" && pr == null && txt == pid)
            pr = c;
          if ((ctrl != null) && (!parentHasText || (pr != null) || pid == ""))
            break;
        }
      // With no parent, the item shows. If the parent's control is found, the item hides only when
      // that control is an unchecked checkbox and flag 2 is off. If the parent is expected but
      // missing, the item hides, since the parent itself is not shown.
      Boolean skip;
      if (pid == "")
        skip = false;
      else if (pr != null)
      {
        if (pr is TvcCheckBox && !disableCB)
          skip = !((TvcCheckBox)pr).Checked;
        else
          skip = false;
      }
      else
        skip = parentHasText;

      // Skip this item if required but not selected
      if (skip)
      {
        // A skipped item with no control needs nothing. One with a control has its panel hidden,
        // and it is removed from the panel only if it has an FBuildIdx entry.
        if (ctrl == null)
          return;
        if (ctrl is TvcCheckBox)
          if (((TvcCheckBox)ctrl).Associate != null)
            ((TvcCheckBox)ctrl).Associate.Hide();
        BuildIdxClass sd = FBuildIdx.Find(item => item.Index == (Int32) ctrl.Tag);
        if (sd == null)
          return;
        MainPanel.Controls.Remove(ctrl);
        FBuildIdx.Remove(sd);
        return;
      }

      var s = FTemplate.ToStr().Substring(i, j);
      // Remove any trailing line breaks
      while (s.EndsWith("\r\n"))
        s = s.Trim();
      // Drops up to dlgProps leading line breaks, stopping at the first line that does not start
      // with one.
      while (dlgProps > 0)
        if (s.Substring(0, 2) == "\r\n")
        {
          s = s.Remove(0, 2);
          dlgProps--;
        }
        else
          dlgProps = 0;
      // "<@>" marks an item with no text; it gets no control, and its ID goes into FNoTextID.
      if (s != "<@>")
      {
        if (ctrl == null)
        {
          // Entries are keyed "DLG" plus the item number and are reused if already present in
          // UDlgEntries.
          String eid = "DLG" + cbIdx;
          TemplateDialogEntry dlgEntry = TemplateField.UDlgEntries.Find(item => item.FID == eid);
          if (dlgEntry == null)
          {
            if (allwMT)
            {
              var l = s.IndexOf("\r\n", StringComparison.Ordinal);
              if (l > 0)
              {
                // Long first lines are cut back to the last space at or before position 71, or to
                // 70 if there is no space. Example: a break at 100 and a space at 65 yield the
                // first 65 characters plus " ...".
                if (l > 70)
                {
                  // Try to trim to whole word if too long
                  l = 71;
                  while (l > 0 && s[l] != ' ')
                    l--;
                  if (l == 0)
                    l = 70;
                }
                s = s.Substring(0, l) + " ...";
              }
            }
            dlgEntry = TemplateField.UDlgEntries.GetDialogEntry(MainPanel, eid, s);
            // FOnDestroy keeps FEntries in step when an entry is destroyed.
            dlgEntry.FOnDestroy = EntryDestroyed;
            FEntries.Add(dlgEntry);
          }
          Panel visible = dlgEntry.GetPanel(FMaxPnlWidth, MainPanel);
          visible.Show();
          // Multi-line items and one-item templates show the panel itself; other items get a
          // 15-pixel checkbox with the panel to its right.
          if (multiLn || FOneOnly)
            ctrl = visible;
          else
          {
            ctrl = new TvcCheckBox();
            ctrl.AutoSize = false;
            ctrl.MinimumSize = new System.Drawing.Size(15, 15);
            ctrl.Parent = MainPanel;
            ctrl.Width = 15;

            ((TvcCheckBox)ctrl).Associate = visible;
          }
          ctrl.Tag = cbIdx;

          // Multi-line items are indented one extra level. Example: indent 2 above the minimum
          // gives Left 4 + 2 * 20 = 44, or 64 if multi-line.
          if (multiLn)
            indx++;
          ctrl.Left = GAP + (indx * INDENT_GAP);
          var cb = ctrl as TvcCheckBox;
          if (cb != null)
          {
            visible.Left = cb.Left + INDENT_GAP;
            
            cb.GroupIndex = irpt;
            if (cb.GroupIndex != 0)
              cb.RadioStyle = true;
            cb.Click += ItemChecked;
            cb.StringData = str;
          }


          // Guards against a second record for the same item number.
          if (!_buildIdx.Any(itm => itm.Index == cbIdx))
          {
            var dt = new BuildIdxClass(FIndex.Piece("^", cbIdx).Piece("~", 3).Piece(";", 3), cbIdx);
            FBuildIdx.Add(dt);
          }
        }
        // Could be first time (ctrl will be null) or rebuilding (ctrl will not be null)
        else if (ctrl is TvcCheckBox)
        {
          // Need to make sure any panels are hidden / removed
          String eid = "DLG" + cbIdx;
          // Locate the data entry in dialog entries
          TemplateDialogEntry de = TemplateField.UDlgEntries.Find(ie => ie.FID == eid);
          // Enables or disables every control in the item's panel to match the checkbox.
          foreach (var de1 in de.FControls)
            SetControl(de1.Control, ((TvcCheckBox) ctrl).Checked);
        }
        // Each shown item takes the next row, which is as tall as the control (or a checkbox's
        // panel) plus one pixel.
        ctrl.Top = y;
        NextTabCtrl(ref ctrl);
        if (ctrl is TvcCheckBox)
        {
          Control dl = ((TvcCheckBox) ctrl).Associate;
          dl.Top = ctrl.Top;
          NextTabCtrl(ref dl);
          y += dl.Height + 1;
        }
        else
          y += ctrl.Height + 1;
      }
      else
      {
        if (FNoTextID.IndexOf(sorc) < 0)
          FNoTextID.Add(sorc);
      }
    }

    /// <summary>
    /// Recurses so nested controls follow the same enabled state.
    /// </summary>
    private void SetControl(Control control, Boolean flag)
    {
      if (control == null)
        return;
      control.Enabled = flag;
      foreach (Control c in control.Controls)
        SetControl(c, flag);
    }

    /// <summary>
    /// Computed once from the panel's font; for example, 8.25 points gives 660.
    /// </summary>
    private Int32 FMaxPnlWidth
    {
      get
      {
        if (_maxPnlWidth == 0)
          _maxPnlWidth = (Int32)(MainPanel.Font.Size * 80);
        return _maxPnlWidth;
      }
    }

    void EntryDestroyed(Object sender, EventArgs e)
    {
      FEntries.Remove((TemplateDialogEntry)sender);
    }

    /// <summary>
    /// Runs the rebuild requested by ItemChecked; the flag is cleared first so the layout changes
    /// the rebuild causes do not start another.
    /// </summary>
    private void flowLayoutHost_LayoutUpdated(object sender, System.EventArgs e)
    {
      if (FRepaintBuild)
      {
        FRepaintBuild = false;
        BuildAllControls();
      }
    }

    private void Panel_Click(object sender, EventArgs e)
    {

    }

    private void Panel_Validated(object sender, EventArgs e)
    {

    }

    public Panel MainPanel { get; private set; }


  }
}
