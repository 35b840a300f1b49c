/*
 * Holds one note template parsed from a caret-delimited server record, and loads its boilerplate
 * and child templates only when they are first read. Each tracked setter keeps the first prior
 * value in TemplateBackupRec, but only for templates with a saved ID. Text calls FullBoilerPlate,
 * which recurses through ItemBoilerplate into active child documents and groups and wraps each
 * piece with dialog properties through TemplateView.DlgText before TemplateRepo expands it. Dialog
 * numbering and indentation live in shared TMShared counters, so the order of these calls matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NORVOTRO.Model.Repository;
using NORVOTRO.Model;
using NORVOTRO.Util;
using static NORVOTRO.Model.TMShared;
using NORVOTRO.View;
using System.Runtime.InteropServices;

namespace NORVOTRO.Templates
{
  [Guid("F7CA6E75-C37C-4855-9E43-A1A33FC8CA5A")]
  public class Template
  {
    /// <summary>
    /// Pairs a template type with the code used for it in server records.
    /// </summary>
    private class TemplateTypeCode
    {
      public readonly TemplateType Type;
      public readonly String Code;
      public TemplateTypeCode(TemplateType type, String code)
      {
        Type = type;
        Code = code;
      }
    }

    /// <summary>
    /// The constructor takes the first entry whose code matches, so an empty code always resolves
    /// to TtNone and is rejected, and TtDocEx, TtGroupEx and TtEnd are never produced from a
    /// record; code G, for example, gives TtGroup.
    /// </summary>
    private readonly TemplateTypeCode[] _templateTypes = new[]
    {
      new TemplateTypeCode(TemplateType.TtNone, ""),
      new TemplateTypeCode(TemplateType.TtMyRoot, "P"),
      new TemplateTypeCode(TemplateType.TtRoot, "R"),
      new TemplateTypeCode(TemplateType.TtTitles, "TF"),
      new TemplateTypeCode(TemplateType.TtConsults, "CF"),
      new TemplateTypeCode(TemplateType.TtProcedures, "OF"),
      new TemplateTypeCode(TemplateType.TtClass, "C"),
      new TemplateTypeCode(TemplateType.TtDoc, "T"),
      new TemplateTypeCode(TemplateType.TtGroup, "G"),
      new TemplateTypeCode(TemplateType.TtDocEx, ""),
      new TemplateTypeCode(TemplateType.TtGroupEx, ""),
      new TemplateTypeCode(TemplateType.TtEnd, "")
    };

    /// <summary>
    /// A record is active only when its third field equals the second entry; any other value reads
    /// as inactive.
    /// </summary>
    private readonly String[] _templateActiveCode = {"I", "A"};

    private bool _active;
    public NORVOTRO.View.TemplateView View;
    private TemplateChildren _children;
    private String _boilerplate = "";
    private int _comObject;
    private bool _dialog;
    private bool _displayOnly;
    private bool _exclude;
    private bool _firstLine;
    private String _fileLink = "";
    private int _gap;
    private bool _hideDlgItems;
    private bool _indentItems;
    private String _printName = "";
    private List<Template> _items;
    private bool _oneItemOnly;
    private String _reminderDialog = "";
    private TemplateType _realType;
    private TemplateType _templateType;
    private List<String> _text = new List<String>();
    private TemplateBackupRec _bkup;

    public Template Parent { get; set; }
    public String FID { get; set; }

    public TemplateType FRealType
    {
      get { return _realType; }
      set
      {
        // Like every tracked setter here, this one ignores an unchanged value and copies the old
        // value to FBkup only on the first change and only when ValidID passes, so the backup
        // keeps the value from before editing began.
        if (_realType != value)
        {
          if (!FBkup.SavedRealType && ValidID())
          {
            FBkup.BRealType = _realType;
            FBkup.SavedRealType = true;
          }
          _realType = value;
          // Only documents and groups keep a file link; any other type clears it, and
          // AssignFileLink backs up the old link.
          if (FFileLink != "" && _realType != TemplateType.TtDoc && _realType != TemplateType.TtGroup)
            FFileLink = "";
        }
      }
    }

    private String FPrintName
    {
      get { return _printName; }
      set
      {
        if (_printName != value)
        {
          if (!FBkup.SavedPrintName && ValidID())
          {
            FBkup.BPrintName = _printName;
            FBkup.SavedPrintName = true;
          }
          _printName = value;
        }
      }
    }

    public bool FActive
    {
      get { return _active; }
      private set
      {
        if (_active != value)
        {
          if (!FBkup.SavedActive && ValidID())
          {
            FBkup.BActive = _active;
            FBkup.SavedActive = true;
          }
          _active = value;
        }
      }
    }

    private bool FExclude
    {
      get { return _exclude; }
      set
      {
        if (_exclude != value)
        {
          if (!FBkup.SavedExclude && ValidID())
          {
            FBkup.BExclude = _exclude;
            FBkup.SavedExclude = true;
          }
          _exclude = value;
        }
      }
    }

    private int FGap
    {
      get { return _gap; }
      set
      {
        if (_gap != value)
        {
          if (!FBkup.SavedGap && ValidID())
          {
            FBkup.BGap = _gap;
            FBkup.SavedGap = true;
          }
          _gap = value;
        }
      }
    }

    public TemplateChildren FChildren
    {
      get
      {
        // Reading FItems here loads the children on first use, and FChildren is then recomputed
        // from their FActive flags; while ExpandTemplate is still adding children,
        // FCreatingChildren skips this step and the value parsed from the record is returned.
        if (FItems != null && !FCreatingChildren)
        {
          _children = TemplateChildren.TcNone;
          foreach (Template template in FItems)
          {
            _children |= (template.FActive ? TemplateChildren.TcActive : TemplateChildren.TcInactive);
            if (_children == TemplateChildren.TcBoth)
              break;
          }
        }
        return _children;
      }
      private set { _children = value; }
    }

    public bool FDialog
    {
      private get { return _dialog; }
      set
      {
        if (_dialog != value)
        {
          if (!FBkup.SavedDialog && ValidID())
          {
            FBkup.BDialog = _dialog;
            FBkup.SavedDialog = true;
          }
          _dialog = value;
        }
      }
    }

    private bool FDisplayOnly
    {
      get { return _displayOnly; }
      set
      {
        if (_displayOnly != value)
        {
          if (!FBkup.SavedDisplayOnly && ValidID())
          {
            FBkup.BDisplayOnly = _displayOnly;
            FBkup.SavedDisplayOnly = true;
          }
          _displayOnly = value;
        }
      }
    }

    private bool FFirstLine
    {
      get { return _firstLine; }
      set
      {
        if (_firstLine != value)
        {
          if (!FBkup.SavedFirstLine && ValidID())
          {
            FBkup.BFirstLine = _firstLine;
            FBkup.SavedFirstLine = true;
          }
          _firstLine = value;
        }
      }
    }

    private bool FOneItemOnly
    {
      get { return _oneItemOnly; }
      set
      {
        if (_oneItemOnly != value)
        {
          if (!FBkup.SavedOneItemOnly && ValidID())
          {
            FBkup.BOneItemOnly = _oneItemOnly;
            FBkup.SavedOneItemOnly = true;
          }
          _oneItemOnly = value;
        }
      }
    }

    private bool FHideDlgItems
    {
      get { return _hideDlgItems; }
      set
      {
        if (_hideDlgItems != value)
        {
          if (!FBkup.SavedHideDlgItems && ValidID())
          {
            FBkup.BHideDlgItems = _hideDlgItems;
            FBkup.SavedHideDlgItems = true;
          }
          _hideDlgItems = value;
        }
      }
    }

    private bool FIndentItems
    {
      get { return _indentItems; }
      set
      {
        if (_indentItems != value)
        {
          if (!FBkup.SavedIndentItems && ValidID())
          {
            FBkup.BIndentItems = _indentItems;
            FBkup.SavedIndentItems = true;
          }
          _indentItems = value;
        }
      }
    }

    private bool FIsReminderDialog { get; set; }

    private String FFileLink
    {
      get { return _fileLink; }
      set { AssignFileLink(value, false); }
    }

    private String FReminderDialog
    {
      get { return _reminderDialog; }
      set
      {
        if (_reminderDialog != value)
        {
          if (!FBkup.SavedReminderDialog && ValidID())
          {
            FBkup.BReminderDialog = _reminderDialog;
            FBkup.SavedReminderDialog = true;
          }
          _reminderDialog = value;
          // A reminder dialog and a file link other than a title link cannot both be set, so a new
          // reminder dialog clears such a link; AssignFileLink enforces the same rule the other
          // way.
          FIsReminderDialog = ReminderDialogIEN() != "";
          TemplateLinkType lnkType = LinkType();
          if (FIsReminderDialog && lnkType != TemplateLinkType.LtNone && lnkType != TemplateLinkType.LtTitle)
            FFileLink = "";
        }
      }
    }

    public TemplateBackupRec FBkup
    {
      get { return _bkup ?? (_bkup = new TemplateBackupRec()); }
    }

    public string FBoilerplate
    {
      get
      {
        // Reminder dialogs, COM objects and types other than documents and groups have no
        // boilerplate of their own.
        if (FIsReminderDialog || IsCOMObject)
          return "";
        if (FRealType != TemplateType.TtDoc && FRealType != TemplateType.TtGroup)
          return "";
        // Loaded from TemplateRepo once; if the load throws, the error is shown, the previous text
        // is returned and the flag stays false, so the next read tries again.
        if (!FBoilerPlateLoaded)
        {
          try
          {
            List<string> list = TemplateRepo.GetTemplateBoilerplate(FID);
            _boilerplate = list.ToStr();
            FBoilerPlateLoaded = true;
          }
          catch (Exception ex)
          {
            MessageBox.Show("Template Error: " + ex.Message + "\r\n\r\nStack Trace\r\n" + ex.StackTrace,
              "FBoilerPlate()", MessageBoxButtons.OK, MessageBoxIcon.Warning);
          }
        }
        return _boilerplate;
      }
    }

    private bool FBoilerPlateLoaded { get; set; }

    private int FCOMObject
    {
      get { return _comObject; }
      set
      {
        if (_comObject != value)
        {
          if (!FBkup.SavedCOMObject && ValidID())
          {
            FBkup.BCOMObject = _comObject;
            FBkup.SavedCOMObject = true;
          }
          _comObject = value;
          // Any positive value marks the template as a COM object, which empties both its
          // boilerplate and its Text.
          IsCOMObject = (_comObject > 0);
        }
      }
    }

    private bool FCreatingChildren { get; set; }

    public bool FExpanded { get; set; }

    private bool IsCOMObject { get; set; }

    private List<Template> FItems
    {
      get
      {
        if (_items == null)
        {
          // The list is assigned before ExpandTemplate runs, so any read of FItems during
          // expansion, such as AddChild, gets this list instead of expanding again; if expansion
          // fails, whatever was added stays and no reload happens.
          _items = new List<Template>();
          FCreatingChildren = true;
          try
          {
            TemplateView.ExpandTemplate(this);
          }
          catch (Exception ex)
          {
            MessageBox.Show("Template Error: " + ex.Message + "\r\n\r\nStack Trace\r\n" + ex.StackTrace,
              "FItems()", MessageBoxButtons.OK, MessageBoxIcon.Warning);
          }
          FCreatingChildren = false;
        }
        return _items;
      }
    }

    private int FLastDlgCnt { get; set; }

    private int FLastUniqueID { get; set; }

    private TemplateType TemplateType
    {
      get
      {
        _templateType = FRealType;
        // Excluded documents and groups report the Ex variants, which ItemBoilerplate skips when
        // it builds a group's text.
        if ((_templateType == TemplateType.TtDoc || _templateType == TemplateType.TtGroup) && FExclude)
        {
          switch (_templateType)
          {
            case TemplateType.TtDoc:
              _templateType = TemplateType.TtDocEx;
              break;
            case TemplateType.TtGroup:
              _templateType = TemplateType.TtGroupEx;
              break;
          }
        }
        return _templateType;
      }
    }

    public List<string> Text
    {
      get
      {
        // Rebuilt on every read; reminder dialogs and COM objects always give an empty list.
        _text.Clear();
        if (FIsReminderDialog || IsCOMObject)
          return _text;
        try
        {
          bool gettingDialogText = NORVOTRO.Model.TMShared.GettingDialogText;
          // For a dialog group, the shared flag marks that dialog text is being built and
          // UDlgCount moves on, which makes DlgID draw fresh IDs for unsaved templates;
          // indentation resets only for the outermost dialog, since nested ones see the flag
          // already set.
          if (IsDialog())
          {
            NORVOTRO.Model.TMShared.GettingDialogText = true;
            NORVOTRO.Model.TMShared.UDlgCount++;
            if (!gettingDialogText)
              NORVOTRO.Model.TMShared.UIndentLevel = 0;
          }
          List<string> list1 = FullBoilerPlate().ToList();
          // Restores the flag saved above so that a nested dialog does not end the outer one's
          // dialog state.
          if (IsDialog())
            NORVOTRO.Model.TMShared.GettingDialogText = gettingDialogText;
          List<string> templateText = TemplateRepo.GetTemplateText(list1);
          if (IsDialog())
            this.View.Execute(templateText, "Template: " + FPrintName, false);
          _text = templateText;
        }
        catch (Exception ex)
        {
          MessageBox.Show("Template Error: " + ex.Message + "\r\n\r\nStack Trace\r\n" + ex.StackTrace,
            "Text()", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        return _text;
      }
    }

    public Template(string data)
    {
      // Fields are caret-delimited pieces counted from 1: ID, type code, active code, print name,
      // exclude flag and gap, then the children code at 8 and further flags from 9 up; for example
      // 12^G^A^Vitals^0^1 gives an active group with ID 12, print name Vitals and a gap of 1.
      String typeCode = data.Piece("^", 2);
      FID = data.Piece("^", 1);
      FRealType = TemplateType.TtNone;
      var ttype = _templateTypes.FirstOrDefault(t => t.Code == typeCode);
      if (ttype != null)
        FRealType = ttype.Type;
      if (FRealType == TemplateType.TtNone)
        throw new Exception("Template has invalid Type Code of " + typeCode);
      FActive = (data.Piece("^", 3) == _templateActiveCode[1]);
      FPrintName = data.Piece("^", 4);
      FExclude = (data.Piece("^", 5) == "1");
      FDialog = (data.Piece("^", 9) == "1");
      FDisplayOnly = (data.Piece("^", 10) == "1");
      FFirstLine = (data.Piece("^", 11) == "1");
      FOneItemOnly = (data.Piece("^", 12) == "1");
      FHideDlgItems = (data.Piece("^", 13) == "1");
      FIndentItems = (data.Piece("^", 15) == "1");
      // Pieces 16 and 17 are kept together; ReminderDialogIEN reads only the first of them.
      FReminderDialog = data.Piece("^", 16, 17);
      FIsReminderDialog = ReminderDialogIEN() != "";
      FCOMObject = data.Piece("^", 19).ToIntDef(0);
      FFileLink = data.Piece("^", 21);
      IsCOMObject = FCOMObject > 0;
      FGap = data.Piece("^", 6).ToIntDef(0);
      // Piece 8 gives the initial children state: 1 is active, 2 inactive, 3 both, and anything
      // else none.
      switch (data.Piece("^", 8).ToIntDef(0))
      {
        case 1:
          FChildren = TemplateChildren.TcActive;
          break;
        case 2:
          FChildren = TemplateChildren.TcInactive;
          break;
        case 3:
          FChildren = TemplateChildren.TcBoth;
          break;
        default:
          FChildren = TemplateChildren.TcNone;
          break;
      }
      _bkup = null;
    }

    /// <summary>
    /// The same instance is never added twice; reading FItems first loads any children not yet
    /// loaded.
    /// </summary>
    public void AddChild(Template child)
    {
      if (FItems.IndexOf(child) < 0)
        FItems.Add(child);
    }

    private String ItemBoilerplate()
    {
      string boilerplate = "";
      if (FIsReminderDialog || IsCOMObject)
        return "";
      if (FRealType == TemplateType.TtGroup)
      {
        // The gap sets the number of extra blank lines between children; with a gap of 1, each
        // separator is two line breaks.
        string text = "\r\n".Repeat(FGap);
        bool first = true;
        // Children of an indenting group are built one level deeper, and the finally block
        // restores the level even when a child throws.
        if (FIndentItems)
          NORVOTRO.Model.TMShared.UIndentLevel++;
        try
        {
          foreach (Template fItem in FItems)
          {
            if (fItem.FActive && (fItem.TemplateType == TemplateType.TtDoc || fItem.TemplateType == TemplateType.TtGroup))
            {
              // The separator goes before every included child except the first included child.
              if (!first)
                boilerplate = boilerplate + text + "\r\n";
              first = false;
              string str2 = fItem.FullBoilerPlate();
              // Each child's text carries properties derived from this group, such as its gap and
              // hide settings.
              string str3 = fItem.DialogProperties(this);
              boilerplate += TemplateView.DlgText(str2, str3);
            }
          }
        }
        finally
        {
          if (FIndentItems)
            NORVOTRO.Model.TMShared.UIndentLevel--;
        }
      }
      return boilerplate;
    }

    private String FullBoilerPlate()
    {
      string fboilerplate = FBoilerplate;
      if (FIsReminderDialog || IsCOMObject)
        return fboilerplate;
      string str = ItemBoilerplate();
      // A line break is inserted only when both parts have text and the template's own boilerplate
      // doesn't already end with one.
      if (fboilerplate != "" && str != "" && !fboilerplate.EndsWith("\r\n"))
        fboilerplate += "\r\n";
      string dlgText = fboilerplate;
      string dialogProperties = DialogProperties();
      // The template's own text is wrapped with its own dialog properties, and the children's
      // already wrapped text is appended unchanged.
      return TemplateView.DlgText(dlgText, dialogProperties) + str;
    }

    private static String BoolChar(bool val)
    {
      return val ? "1" : "0";
    }

    /// <summary>
    /// Lists child IDs, each followed by a comma, as in 3,7, for two children; the result is an
    /// empty string when there are none.
    /// </summary>
    public String ItemIENs()
    {
      String items = "";
      foreach (Template item in FItems)
        items += item.FID + ",";
      return items;
    }

    private String DlgID()
    {
      // A numeric ID is its own dialog ID; a zero or non-numeric ID gets a negative number
      // instead.
      string str = FID.ToIntDef(0).ToString();
      if (str == "0")
      {
        // A new number is drawn at most once per UDlgCount value, so an unsaved template keeps one
        // ID throughout a single text build; with UUniqueIDNum at 4, for example, the first call
        // gives -5 and later calls in the same build also give -5.
        if (FLastDlgCnt != NORVOTRO.Model.TMShared.UDlgCount)
        {
          FLastDlgCnt = NORVOTRO.Model.TMShared.UDlgCount;
          NORVOTRO.Model.TMShared.UUniqueIDNum++;
          FLastUniqueID = NORVOTRO.Model.TMShared.UUniqueIDNum;
        }
        str = "-" + FLastUniqueID;
      }
      return str;
    }

    private String DialogProperties(Template parent = null)
    { 
      bool flag;
      string str2 = "0";
      int num = 0;
      if (parent != null)
      {
        // The third flag is set unless the parent hides dialog items and has boilerplate; when the
        // parent allows one item only, its DlgID fills the second piece, and a group parent
        // supplies the gap.
        flag = !parent.FHideDlgItems || parent.FBoilerplate == "";
        if (parent.FOneItemOnly)
          str2 = parent.DlgID();
        if (parent.FRealType == TemplateType.TtGroup)
          num = parent.FGap;
      }
      else
        flag = true;
      bool flag2 = this.FHideDlgItems && this.FBoilerplate != "";
      // The first piece is four 0/1 flags followed by the gap, then come the one-item group ID and
      // this DlgID; display only off, first line off, third flag set, fourth clear, gap 0 and ID
      // 12 give 00100;0;12.
      string str = string.Concat(new string[] { BoolChar(this.FDisplayOnly), BoolChar(this.FFirstLine), BoolChar(flag), BoolChar(flag2), num.ToString(), ";", str2, ";", this.DlgID() });
      // Piece 4 then holds the parent's dialog ID and piece 5 the current shared indent level.
      if (parent != null)
        str = str.SetPiece(";", parent.DlgID(), 4, 0);
      return str.SetPiece(";", NORVOTRO.Model.TMShared.UIndentLevel.ToString(), 5, 0);
    }

    private bool IsDialog()
    {
      return FDialog && FRealType == TemplateType.TtGroup;
    }

    /// <summary>
    /// A first piece of 0 means no reminder dialog, the same as an empty value.
    /// </summary>
    private String ReminderDialogIEN()
    {
      string str = FReminderDialog.Piece("^", 1);
      return str == "0" ? "" : str;
    }

    /// <summary>
    /// Templates with ID 0 or an empty ID are unsaved, so their setters keep no backups.
    /// </summary>
    private bool ValidID()
    {
      return FID != "0" && FID != "";
    }

    /// <summary>
    /// The force flag carries a clearing down the tree: when a non-empty link is set, or force is
    /// true, every child's link is cleared with force set, so all descendants lose theirs and have
    /// their children loaded.
    /// </summary>
    private void AssignFileLink(string value, bool force)
    {
      bool f = force;
      if (FFileLink != value)
      {
        if (!FBkup.SavedFileLink && ValidID())
        {
          FBkup.BFileLink = FFileLink;
          FBkup.SavedFileLink = true;
        }
        _fileLink = value;
        TemplateLinkType linkType = LinkType();
        // A link other than a title link cannot coexist with a reminder dialog, so setting one
        // clears the reminder dialog.
        if (linkType != TemplateLinkType.LtNone && linkType != TemplateLinkType.LtTitle)
          FReminderDialog = "";
        if (!f)
          f = FFileLink != "";
      }
      if (!f)
        return;
      foreach (Template item in FItems)
        item.AssignFileLink("", true);
    }

    private TemplateLinkType LinkType()
    {
      switch(FRealType)
      {
        case TemplateType.TtTitles:
          return TemplateLinkType.LtTitle;
        case TemplateType.TtConsults:
          return TemplateLinkType.LtConsult;
        case TemplateType.TtProcedures:
          return TemplateLinkType.LtProcedure;
        default:
          // Other types are matched by finding a known global name inside the file link; a match
          // must start after the first character, and the first global found wins.
          foreach (LtTypeCode ltTypeCode in TMShared.LinkGlobal)
            if (FFileLink.IndexOf(ltTypeCode.Global, StringComparison.Ordinal) > 0)
              return ltTypeCode.Type;

          return TemplateLinkType.LtNone;
      }
    }
  }


  /// <summary>
  /// Each B value pairs with a Saved flag; once the flag is true, the B value holds the setting as
  /// it was before its first change.
  /// </summary>
  public class TemplateBackupRec
  {
    public String BPrintName { get; set; }
    public int BGap { get; set; }
    public TemplateType BRealType { get; set; }
    public bool BActive { get; set; }
    public bool BDisplayOnly { get; set; }
    public bool BFirstLine { get; set; }
    public bool BOneItemOnly { get; set; }
    public bool BHideDlgItems { get; set; }
    public bool BHideItems { get; set; }
    public bool BIndentItems { get; set; }
    public bool BExclude { get; set; }
    public bool BDialog { get; set; }
    public long BPersonalOwner { get; set; }
    public String BBoilerPlate { get; set; }
    public String BItemIENs { get; set; }
    public String BDescription { get; set; }
    public String BReminderDialog { get; set; }
    public bool BLock { get; set; }
    public int BCOMObject { get; set; }
    public String BCOMParam { get; set; }
    public String BFileLink { get; set; }
    public bool SavedPrintName { get; set; }
    public bool SavedGap { get; set; }
    public bool SavedRealType { get; set; }
    public bool SavedActive { get; set; }
    public bool SavedDisplayOnly { get; set; }
    public bool SavedFirstLine { get; set; }
    public bool SavedOneItemOnly { get; set; }
    public bool SavedHideDlgItems { get; set; }
    public bool SavedHideItems { get; set; }
    public bool SavedIndentItems { get; set; }
    public bool SavedExclude { get; set; }
    public bool SavedDialog { get; set; }
    public bool SavedPersonalOwner { get; set; }
    public bool SavedBoilerPlate { get; set; }
    public bool SavedItemIENs { get; set; }
    public bool SavedDescription { get; set; }
    public bool SavedReminderDialog { get; set; }
    public bool SavedLock { get; set; }
    public bool SavedCOMObject { get; set; }
    public bool SavedCOMParam { get; set; }
    public bool SavedFileLink { get; set; }
  }

  /// <summary>
  /// Looks up dialog entries by ID in this list, where each new entry registers itself, and
  /// numbers new template fields.
  /// </summary>
  public class TemplateDialogEntries : List<TemplateDialogEntry>
  {
    private List<TemplateDialogEntry> FEntries { get; set; }

    private Int32 FNextFieldID { get; set; }

    public TemplateDialogEntries()
    {
      FEntries = new List<TemplateDialogEntry>();
    }

    public TemplateDialogEntry Find(string anID)
    {
      // An empty ID never matches and gives null; otherwise the first entry with the same FID is
      // returned.
      if (anID != "")
        return this.FirstOrDefault(entry => entry.FID == anID);
      return null;
    }

    public TemplateDialogEntry GetDialogEntry(Control aParent, string anID, string aText)
    {
      TemplateDialogEntry templateDialogEntry = Find(anID);
      // Returns the found entry or builds a new one from the trimmed text; an empty ID gives null.
      if (templateDialogEntry == null && anID != "")
        templateDialogEntry = new TemplateDialogEntry(aParent, anID, aText.Trim().ToList());
      return templateDialogEntry;
    }

    public string GetNewFieldID()
    {
      // IDs start at 1 and count up for the life of this collection.
      int num = ++FNextFieldID;
      string str2 = num.ToString();
      string s2 = new string('0', 4);
      // Four zeros are prefixed and five characters are kept after the backtick, so 1 becomes
      // `00001 and 12 becomes `00012.
      return  "`" + (s2 + str2).Substring(str2.Length - 1, 5);
    }
  }
}
