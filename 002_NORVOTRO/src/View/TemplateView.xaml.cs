/*
 * Turns a template's text, in which each item ends with "^@@^" and may carry a "^@=" property
 * block, into a scrolling WinForms panel of indented check boxes and field panels inside a WPF
 * host. Execute numbers the fields, makes dialog IDs unique and records each item's offset, length
 * and properties in FIndex. BuildAllControls then walks FIndex, and BuildCB creates, moves or
 * removes each item's control depending on its parent's state. A check box click only flags a
 * rebuild, which the host's LayoutUpdated handler carries out. GetText reads the checked items
 * back in item order with their fields resolved.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using NORVOTRO.Base;
using NORVOTRO.Templates;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Util;
using MSC.VC.Common;
using MSC.VC.Controls;
using MessageBox = System.Windows.Forms.MessageBox;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace NORVOTRO.View
{
	/// <summary>
	/// Interaction logic for TemplateView.xaml
	/// </summary>
	public partial class TemplateView
	{
		/// <summary>
		/// Maps each item whose control is on the panel to its dialog ID, so BuildCB can find
		/// existing controls by ID; an entry is added when a control is created and removed when it
		/// is hidden.
		/// </summary>
		private readonly List<BuildIdxClass> _buildIdx = new List<BuildIdxClass>();
		private readonly List<TemplateDialogEntry> _fEntries = new List<TemplateDialogEntry>();
		/// <summary>
		/// Dialog IDs of items whose text is only "&lt;@&gt;", refilled on every build; children of
		/// such an item are shown without a parent control, provided the parent comes earlier in
		/// FIndex.
		/// </summary>
		private readonly List<string> _noTextID = new List<string>();
		/// <summary>
		/// Static, so the loaded template tree is shared by every instance; Execute clears it.
		/// </summary>
		private static readonly List<Template> _templates = new List<Template>();
		private List<string> _fTemplate = new List<string>();
		private int _maxPnlWidth;
		/// <summary>
		/// Scroll position captured when an item is clicked and restored by the rebuild that click
		/// triggers.
		/// </summary>
		private Point _fPosition;
		private const int INDENT_GAP = 20;
		private const int GAP = 4;

		#region Types
		/// <summary>
		/// Links an item's dialog ID (piece 3 of its properties) to the item's 1-based position in
		/// FIndex, which is also the Tag of its control.
		/// </summary>
		private class BuildIdxClass
		{
			public readonly string Text;		// locate by this
			public readonly int Index;      // find original index of CB here

			public BuildIdxClass(string text, int indx)
			{
				Text = text;
				Index = indx;
			}
		} // class BuildIdxClass
		/// <summary>
		/// Pairs a control with its zero-padded Tag so GetText can sort controls into item order.
		/// </summary>
		private class ControlsClass
		{
			public readonly string Text;
			public readonly Control Control;

			public ControlsClass(string text, Control ctrl)
			{
				Text = text;
				Control = ctrl;
			}
		} // class ControlsClass
		/// <summary>
		/// Null texts sort first, then texts compare case-insensitively by ordinal value; with
		/// GetText's padding this matches numeric item order.
		/// </summary>
		private class TmplComparer : IComparer<ControlsClass>
		{
			public int Compare(ControlsClass x, ControlsClass y)
			{
				if (x.Text == null)
				{
					if (y.Text == null)
						return 0;
					else
						return -1;
				}
				else
				{
					if (y.Text == null)
						return 1;
					else
						return String.Compare(x.Text, y.Text, StringComparison.OrdinalIgnoreCase);
				}
			}
		} // class TmplComparer : IComparer<ControlsClass>
		#endregion

		#region Properties
		List<BuildIdxClass> FBuildIdx
		{
			get
			{
				return _buildIdx;
			}
		}

		/// <summary>
		/// Guards BuildAllControls against re-entry while controls are being added and moved.
		/// </summary>
		bool FBuilding { get; set; }

		int FCount { get; set; }

		List<TemplateDialogEntry> FEntries
		{
			get
			{
				return _fEntries;
			}
		}
		/// <summary>
		/// Smallest indent among the items; BuildCB subtracts it so the outermost items start at
		/// the left margin.
		/// </summary>
		int FFirstIndent { get; set; }

		/// <summary>
		/// One "start~length~properties" piece per item, joined with "^"; start is the item's
		/// offset in the joined template text and length runs up to its "^@=" block.
		/// </summary>
		string FIndex { get; set; }

		/// <summary>
		/// When set, every item is drawn as a bare panel with no check box, and GetText keeps all
		/// tagged panels. Static, so shared between instances.
		/// </summary>
		static bool FOneOnly { get; set; }

		int FTabPos { get; set; }

		List<string> FTemplate
		{
			get { return _fTemplate; }
			set { _fTemplate = value;}
		}

		public Panel? MainPanel { get; private set; }

		public static List<Template> Templates => _templates;

		static Template? RootTemplate { get; set; }

		static Template? MyTemplate { get; set; }

		static Template? TitlesTemplate { get; set; }

		static Template? ConsultsTemplate { get; set; }

		static Template? ProceduresTemplate { get; set; }

		#endregion

		#region "C++ Templates are broke"
		/// <summary>
		/// Computed once from the panel font; a font size of 8.25 gives a width of 660.
		/// </summary>
		int FMaxPnlWidth
		{
			get
			{
				if (_maxPnlWidth == 0)
					_maxPnlWidth = (int)(MainPanel?.Font.Size * 80); // if MainPanel is null this will throw exception....
				return (_maxPnlWidth);
			}
		}

		List<string> FNoTextID
		{
			get
			{
				return _noTextID;
			}
		}

		/// <summary>
		/// Set by a check box click and cleared by the next LayoutUpdated event, which then
		/// rebuilds the controls.
		/// </summary>
		bool FRepaintBuild { get; set; }
		#endregion


		#region Constructors
		public TemplateView()
		{

			InitializeComponent();
			InitializeFlowLayoutPanel();
		}
		#endregion

		private void InitializeFlowLayoutPanel()
		{
			// Cast the Child property to a Panel
			MainPanel = FlowLayoutHost.Child as Panel;
			if (MainPanel != null) 
				MainPanel.VerticalScroll.Enabled = true;

		}

	/// <summary>
	/// Parses the template text into FIndex and builds the controls. With no items found,
	/// boilerplate is emptied; any exception is shown in a message box instead of being thrown.
	/// </summary>
	public bool Execute(List<string> boilerplate, string captionText, bool previewMode = false)
	{
		// Both lists outlive a single call, so templates and dialog entries from an earlier call
		// are dropped before new field IDs are handed out.
		Templates.Clear();
		TemplateField.UDlgEntries.Clear();
		try
		{
			List<IDCount> dlgIDCounts = new();
			if (previewMode)
				Height = 240;
			Title = captionText;
			// Field IDs are inserted before offsets are measured, because the insertions lengthen
			// the text that FIndex offsets point into.
			AssignFieldIDs(ref boilerplate);

			FTemplate = boilerplate;
			FIndex = "";
			string tStr = boilerplate.ToStr();
			FOneOnly = tStr.PieceCount("^@@^") == 1;
			FCount = 0;
			FFirstIndent = 99999;
			int IDx = 0;
			int iPos;

			do
			{
				// Each pass handles the first remaining item. For "Pain^@=p^@@^Next^@@^" the first
				// pass records "0~4~p" and IDx becomes 14; the second finds no "^@=" and records
				// "14~4~" with an empty property string.
				iPos = tStr.IndexOf("^@@^", StringComparison.OrdinalIgnoreCase);
				if (iPos >= 0)
				{
					int xPos = tStr.IndexOf("^@=", StringComparison.OrdinalIgnoreCase);
					string dlgID;
					if ((xPos > 0) && (xPos < iPos))
					{
						dlgID = tStr.Substring(xPos + 3, iPos - xPos - 3);
						CountDlgProps(ref dlgID, ref dlgIDCounts);
					}
					else
					{
						dlgID = "";
						xPos = iPos;
					}
					FCount++;
					FIndex = FIndex + IDx.ToString() + "~" + xPos.ToString() + "~" + dlgID + "^";
					// IDx holds the offset of the remaining text within the full template, so
					// recorded starts are absolute.
					IDx = IDx + iPos + 4; // "^@@^".Length
					// Piece 5 of the properties is the indent; items without properties count as
					// indent 0.
					int dlgIndent = dlgID!.Piece(";", 5).ToIntDef(0);
					if (FFirstIndent > dlgIndent)
						FFirstIndent = dlgIndent;
				}
				if (iPos >= 0)
					tStr = tStr.Remove(0, iPos + 4);  // "^@@^".Length
			} while (!(iPos < 0));
			if (FCount > 0)
			{
				BuildAllControls();
			}
			else
				boilerplate.Clear();
		}
		catch (Exception ex)
		{
			MessageBox.Show("Template Error: " + ex.Message + "\r\n\r\nStack Trace\r\n" + ex.StackTrace, "Execute()", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}
		return false;
	}

	/// <summary>
	/// Returns the template already loaded under the same ID, or creates and registers one; an
	/// empty or "0" ID always yields a new template. A new active template is also stored in the
	/// static property matching its type.
	/// </summary>
	private static Template? AddTemplate(string dataString, Template? owner = null)
	{
		string tid = dataString.Piece("^", 1);
		Template? result = null;
		if ((tid != "") && (tid != "0"))
			result = Templates.FirstOrDefault(tid1 => tid1.FID == tid);
		if (result == null)
		{
			result = new Template(dataString) { FID=tid, Parent=owner };
			Templates.Add(result);
			if (result.FActive)
			{
				switch (result.FRealType)
				{
					case TemplateType.TtRoot:
						RootTemplate = result;
						break;
					case TemplateType.TtMyRoot:
						MyTemplate = result;
						break;
					case TemplateType.TtTitles:
						TitlesTemplate = result;
						break;
					case TemplateType.TtConsults:
						ConsultsTemplate = result;
						break;
					case TemplateType.TtProcedures:
						ProceduresTemplate = result;
						break;
				}
			}
		}
		// The owner receives the child even when an existing template was reused.
		owner?.AddChild(result);
		return result;
	}

		/// <summary>
		/// Loads a template's children from the repository only once, guarded by FExpanded; a
		/// template without children skips the fetch but is still marked expanded.
		/// </summary>
		public static void ExpandTemplate(Template template)
		{
			if (template.FExpanded)
				return;
			if (template.FChildren != TemplateChildren.TcNone)
			{
				try
				{
					List<string>? children = TemplateRepo.GetTemplateChildren(template.FID);
					foreach (string? child in children)
						AddTemplate(child, template);
				}
				catch (Exception ex)
				{
					MessageBox.Show("Template Error: " + ex.Message + "\r\n\r\nStack Trace\r\n" + ex.StackTrace, "ExpandTemplate()", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return;
				}
			}
			template.FExpanded = true;
			// flag to save child names if parent is de-selected
			template.FBkup.BItemIENs = template.ItemIENs();
			template.FBkup.SavedItemIENs = true;
		}

		/// <summary>
		/// While dialog text is being gathered, replaces the item's "^@=...^@@^" block with one
		/// carrying dlgProps, or appends one if absent; otherwise list comes back unchanged. "Text"
		/// with props "p" becomes "Text^@=p^@@^", and empty text becomes "&lt;@&gt;", which BuildCB
		/// treats as an item without text.
		/// </summary>
		public static string DlgText(string list, string dlgProps)
		{
			string result = list;
			if (!TMShared.GettingDialogText)
				return (result);
			if (result == "")
				result = "<@>";
			int wPos = result.IndexOf("^@=", StringComparison.OrdinalIgnoreCase);
			int iPos = result.IndexOf("^@@^", StringComparison.OrdinalIgnoreCase);
			if ((wPos > 0) && (iPos > 0))
				result = result.Remove(wPos, iPos - wPos + 4); // "^@@^".Length
			else
				wPos = result.Length;
			result = result.Insert(wPos, "^@=" + dlgProps + "^@@^");
			return (result);
		}

		/// <summary>
		/// The first occurrence of an ID gets ".0" and a counter of 0; each repeat increments it,
		/// so "A", "A", "A" become "A.0", "A.1", "A.2".
		/// </summary>
		private static void IncDlgID(ref string id, ref List<IDCount> dlgIDCounts)
		{
			string lid = id;
			IDCount type = dlgIDCounts.Find(type => type.ID == lid);
			if (type != null)
			{
				type.Count++;
				id += "." + type.Count;
			}
			else
			{
				type = new IDCount() { ID = id };
				dlgIDCounts.Add(type);
				id += ".0";
			}
		}

		private class IDCount
		{
			public string? ID;
			public int Count;
		} // class IDCount

		/// <summary>
		/// Makes the ID (piece 3) unique and points the parent ID (piece 4) at the latest item with
		/// that ID: after "A.0" and "A.1", a child whose parent is "A" gets "A.1".
		/// </summary>
		private static void CountDlgProps(ref string dlgID, ref List<IDCount> dlgIDCounts)
		{
			string ID = dlgID.Piece(";", 3);
			string PID = dlgID.Piece(";", 4);
			if (PID != "")
			{
				string pid1 = PID;
				IDCount type = dlgIDCounts.Find(type => type.ID == pid1);
				// The parent's counter is read from the list; a parent ID not counted earlier in
				// the text keeps its ID as it is.
				if (type != null)
					PID += "." + type.Count;
			}
			if (ID != "")
				IncDlgID(ref ID, ref dlgIDCounts);
			MFunctions.SetPiece(ref dlgID, ";", ID, 3, 0);
			MFunctions.SetPiece(ref dlgID, ";", PID, 4, 0);
		}

		/// <summary>
		/// Inserts a new field ID directly after each "{FLD:" whose next character is not a
		/// backtick; text without "{FLD:" is returned untouched.
		/// </summary>
		private static string AssignFieldIDs(string txt)
		{
			if (txt.IndexOf("{FLD:", StringComparison.OrdinalIgnoreCase) == -1)
				return txt;
			int i = 0;
			// The bound keeps the five-character Substring inside the string; after an insertion i
			// moves six characters past the insertion point, plus the loop's own increment.
			while (i < txt.Length - "{FLD:".Length)
			{
				if (txt.Substring(i, "{FLD:".Length) == "{FLD:")
				{
					i += "{FLD:".Length;
					if ((i < txt.Length) && (txt.Substring(i, 1) != "`"))
					{
						txt = txt.Insert(i, TemplateField.UDlgEntries.GetNewFieldID());
						i += 6;
					}
				}
				i++;
			}
			return txt;
		}

		private static void AssignFieldIDs(ref List<string> sl)
		{
			for (int i = 0; i < sl.Count; i++)
				sl[i] = AssignFieldIDs(sl[i]);
		}

		#region Methods

		/// <summary>
		/// Only flags a rebuild and requests a redraw; the rebuild in flowLayoutHost_LayoutUpdated
		/// is what shows or hides the clicked item's children.
		/// </summary>
		private void ItemChecked(object? sender, EventArgs e)
		{
			FRepaintBuild = true;
			InvalidateVisual();
			// AutoScrollPosition reports negative offsets, which BuildAllControls makes positive
			// before restoring them.
			_fPosition = MainPanel!.AutoScrollPosition;
		}

		private void BuildAllControls()
		{
			if (FBuilding)
				return;
			FBuilding = true;
			try
			{
				// Panel is null cause build exception
				MainPanel!.SuspendLayout();
				FTabPos = 0;
				// On the first build no controls exist, so BuildCB skips searching for an existing
				// control with the item's ID.
				bool firstTime = MainPanel.Controls.Count == 0;
				FNoTextID.Clear();
				// y is the next free row top; each BuildCB call places its item at y and advances
				// it.
				int y = 4;
				MainPanel.VerticalScroll.Value = 0;
				int iCnt = FIndex.PieceCount("^");
				// Items are built in FIndex order, so FNoTextID and the parent search see parents
				// before their children.
				for (int i = 1; i <= FCount; i++)
				{
					if (i <= iCnt)
						BuildCB(FIndex.Piece("^", i), i, ref y, firstTime);
					else
						BuildCB("", i, ref y, firstTime);
				}
				// The setter expects positive offsets while the getter reports negative ones,
				// hence Math.Abs.
				_fPosition.X = Math.Abs(_fPosition.X);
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
		/// Refills dest from the checked check boxes (or, with FOneOnly, all tagged panels) in item
		/// order, resolving each item's fields. An error is shown in a message box and leaves dest
		/// with what was added so far.
		/// </summary>
		public void GetText(ref List<string> dest, bool includeEmbeddedFields)
		{
			string tStr = FTemplate.ToStr();
			List<ControlsClass> sl = new List<ControlsClass>();
			dest.Clear();
			try
			{
				Control tCtrl;
				string tStr1;
				foreach (Control ctrl in MainPanel?.Controls)
				{
					tCtrl = ctrl;
					if (tCtrl.Tag == null)
						continue;
					tStr1 = tCtrl.Tag.ToString();
					// Tags are item numbers; padding to seven digits makes the string sort
					// numeric, so "12" becomes "0000012" and sorts after "0000009".
					tStr1 = new string('0', 7 - tStr1.Length) + tStr1;
					ControlsClass item = new ControlsClass(tStr1, tCtrl);
					sl.Add(item);
				}
				TmplComparer sCompare = new TmplComparer();
				sl.Sort(sCompare);
				foreach (ControlsClass ControlItem in sl)
				{
					bool keep = false;
					// for radio buttons you have to stay with the order of creatation to handle = special text display of same type under {FLD:SLC} mode
					if (ControlItem.Control is TvcCheckBox bCtrl && bCtrl.Checked)
						keep = true;
					else if (FOneOnly && (ControlItem.Control is Panel))
						keep = true;
					if (keep)
					{
						tStr1 = FIndex.Piece("^", (int)ControlItem.Control.Tag);
						int ipos = tStr1.Piece("~", 1).ToIntDef(0);
						int ilen = tStr1.Piece("~", 2).ToIntDef(0);
						bool sigStyle = tStr1.Piece("~", 3).StartsWith("1", StringComparison.Ordinal);
						// The item's raw text is cut from the joined template using the start and
						// length recorded in FIndex.
						var spl = tStr.Substring(ipos, ilen);
						var s = TemplateField.ResolveTemplateFields(spl, false, sigStyle, includeEmbeddedFields);
						dest.Add(s);
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Template Error: " + ex.Message + "\r\n\r\nStack Trace\r\n" + ex.StackTrace, "GetText()", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		private void NextTabCtrl(ref Control? ctrl)
		{
			if (ctrl != null)
			{
				FTabPos++;
				ctrl.TabIndex = FTabPos;
			}
		}

		/// <summary>
		/// Brings one item's control in line with its parent's state: finds any existing control
		/// for the item and its parent's control, then removes the item if it must be hidden, or
		/// creates, places and indents it and advances y.
		/// </summary>
		private void BuildCB(string indexPiece, int cbIdx, ref int y, bool firstTime)
		{
			int ipos = indexPiece.Piece("~", 1).ToIntDef(0);
			int ilen = indexPiece.Piece("~", 2).ToIntDef(0);
			string tStr = indexPiece.Piece("~", 3);
			// Piece 1 of the properties is a flag string read by position: character 0 draws the
			// item as a bare panel one level further in, 1 shortens multi-line text, 2 keeps the
			// item visible whatever its parent's check state, and 4 counts leading line breaks to
			// drop.
			bool sigStyle = tStr.Length > 0 && tStr[0] == '1';
			bool dlgHide = tStr.Length > 1 && tStr[1] == '1';
			bool reverseHide = tStr.Length > 2 && tStr[2] == '1';
			int trim = 0;
			if (tStr.Length >= 5)
				trim = tStr.Substring(4, 1).ToIntDef(0);
			int dlgType = tStr.Piece(";", 2).ToIntDef(0);
			string dlgID = tStr.Piece(";", 3);
			string dlgPID = tStr.Piece(";", 4);
			// Indent levels are relative to the smallest in the template; each level is INDENT_GAP
			// pixels.
			int indent = tStr.Piece(";", 5).ToIntDef(0) - FFirstIndent;
			Control? cb = null;
			Control? Assoc = null;
			bool noTextChk;
			// A parent listed in FNoTextID has no control, so its children skip the parent search
			// and stay visible.
			if (dlgPID != "")
				noTextChk = FNoTextID.IndexOf(dlgPID) < 0;
			else
				noTextChk = true;
			// Each control's Tag is its item number; its dialog ID comes from FBuildIdx, or from
			// FIndex when not recorded there.
			for (int i = 0; i < MainPanel.Controls.Count; i++)
			{
				Control itm = MainPanel.Controls[i];
				if (itm.Tag == null)
					continue;
				int j = (int)itm.Tag;
				BuildIdxClass fItem = FBuildIdx.Find(item => item.Index == j);
				string tText = fItem != null ? fItem.Text : FIndex.Piece("^", j).Piece("~", 3).Piece(";", 3);
				if (!firstTime && (cb == null) && (tText == dlgID))
					cb = itm;
				if (noTextChk)
				{
					if (dlgPID != "" && (Assoc == null) && (tText == dlgPID))
						Assoc = itm;
				}
				// Stops once the item's own control is found and either the parent control was
				// found or none is needed.
				if ((cb != null) && ((!noTextChk || (Assoc != null)) || (dlgPID == "")))
					break; // found Assoc or found both ctrl and Assoc are not needed
			}
			// Hidden when the parent is an unchecked check box, or when a parent with text was not
			// found among the controls; shown when there is no parent, the parent is a panel, or
			// the reverse flag is set.
			bool hide;
			if (dlgPID == "")        // no assoc
				hide = false;
			else if (Assoc != null)
				if (Assoc is TvcCheckBox && !reverseHide)
					hide = !((TvcCheckBox)Assoc).Checked;
				else
					hide = false;
			else
				hide = noTextChk; // unchecked
			if (hide)   // hide if not checked
			{
				if (cb == null) 
					return;
				if (cb is TvcCheckBox && ((TvcCheckBox)cb).Associate != null)
					((TvcCheckBox)cb).Associate.Hide();
				// Only controls recorded in FBuildIdx are removed; the linked panel is just
				// hidden.
				BuildIdxClass fItem = FBuildIdx.Find(item => item.Index == (int)cb.Tag);
				if (fItem == null) 
					return;
				MainPanel.Controls.Remove(cb);
				if (cb is TvcCheckBox removedCb)
				{
					removedCb.Click -= ItemChecked;
					removedCb.Dispose();
				}
				FBuildIdx.Remove(fItem);
			}
			else
			{
				// Text ending in CRLF is trimmed at both ends, then up to trim leading CRLF pairs
				// are removed, stopping at the first non-CRLF start.
				string tText = FTemplate.ToStr().Substring(ipos, ilen);
				if(tText.EndsWith("\r\n"))
					tText = tText.Trim();
				while (trim > 0)
				{
					if (tText.Substring(0, 2) == "\r\n")
					{
						tText = tText.Remove(0, 2);
						trim--;
					}
					else
						trim = 0;
				}
				if (tText == "<@>")
				{
					if (FNoTextID.IndexOf(dlgID) < 0)
						FNoTextID.Add(dlgID);
				}
				else
				{
					// Create control if it does not exist
					if (cb is null)
					{
						// Each item number maps to one dialog entry named "DLG" plus the number;
						// an entry from an earlier build is reused instead of recreated.
						string tmpDlgID = ("DLG" + cbIdx);
						TemplateDialogEntry? tEntry;
						tEntry = TemplateField.UDlgEntries.Find(item => item.FID == tmpDlgID);
						{
							if (tEntry == null)
							{
								// Shorten really long lines
								if (dlgHide)
								{
									// Only multi-line text is shortened: the first line is kept,
									// cut back to a space when over 70 characters, and " ..."
									// appended. For a 100-character first line the search starts
									// at 71 and backs up to the nearest space; with no space the
									// cut is at 70.
									int icrlf = tText.IndexOf("\r\n", StringComparison.OrdinalIgnoreCase); // CRLF
									if (icrlf > 0)
									{
										if (icrlf > 70)          // changed for Horizontal Scroll
										{
											icrlf = 71;             // changed for Horizontal Scroll
											while ((icrlf > 0) && (tText[icrlf]) != ' ')
												icrlf--;
											if (icrlf == 0)
												icrlf = 70;  // can't break on a space

										}
										tText = tText.Substring(0, icrlf) + " ...";
									}
								}
								tEntry = TemplateField.UDlgEntries.GetDialogEntry(MainPanel, tmpDlgID, tText);
								tEntry.FOnDestroy = new EventHandler(EntryDestroyed);
								FEntries.Add(tEntry);
							}
						}
						Panel pCtrl = tEntry.GetPanel(FMaxPnlWidth, MainPanel);
						pCtrl.Show();
						// Panel-style items and FOneOnly templates use the panel itself as the
						// item control; otherwise a 15-pixel check box is created and the panel
						// linked to it.
						if (sigStyle || FOneOnly)
							cb = pCtrl;
						else
						{
							cb = new TvcCheckBox
							{
								AutoSize = false,
								MinimumSize = new Size(15, 15),
								Parent = MainPanel,
								Width = 15
							};
							((TvcCheckBox)cb).Associate = pCtrl;
						}
						cb.Tag = cbIdx;
						if (sigStyle)
							indent++;
						// For indent 2 the control sits at 44 pixels and a check box's panel at
						// 64.
						cb.Left = 4 + indent * TemplateView.INDENT_GAP;
						if (cb is TvcCheckBox checkBox)
						{
							pCtrl.Left = checkBox.Left + TemplateView.INDENT_GAP;
							checkBox.GroupIndex = dlgType;
							// A non-zero dialog type becomes the group index and switches the box
							// to radio style.
							if (checkBox.GroupIndex != 0) checkBox.RadioStyle = true;
							checkBox.Click += new System.EventHandler(ItemChecked);
							checkBox.StringData = tStr;
						}
						bool ok = FBuildIdx.Any(itm => itm.Index == cbIdx);
						if (!ok)
						{
							BuildIdxClass tItem = new BuildIdxClass(FIndex.Piece("^", cbIdx).Piece("~", 3).Piece(";", 3), cbIdx);
							FBuildIdx.Add(tItem);
						}
					}
					else
					{
						// An existing check box enables or disables every control of its entry,
						// nested ones included, to match its check state.
						if (cb is TvcCheckBox)
						{
							string tmpDlgID = ("DLG" + cbIdx);
							TemplateDialogEntry? tEntry = TemplateField.UDlgEntries.Find(ie => ie.FID == tmpDlgID);
							foreach (TemplateDialogEntry.ControlsClass tItem in tEntry.FControls)
								SetControl(tItem.Control, ((TvcCheckBox)cb).Checked);
						}
					}
					cb.Top = y;
					// Tab order follows build order: the control, then its panel.
					NextTabCtrl(ref cb);
					if (cb is TvcCheckBox)
					{
						Control? PCtrl = ((TvcCheckBox)cb).Associate;
						PCtrl.Top = cb.Top;
						NextTabCtrl(ref PCtrl);
						// The panel shares the box's top, so the panel's height sets the row
						// height.
						y = y + (PCtrl.Height + 1);
					}
					else
						y = y + (cb.Height + 1);
				}
			}
		}

		/// <summary>
		/// Recursively sets Enabled on a control and all its descendants; null is ignored.
		/// </summary>
		private void SetControl(Control? control, bool flag)
		{
			if (control is null) 
				return;
			control.Enabled = flag;
			foreach (Control? ctrl in control.Controls) 
				SetControl(ctrl, flag);
		}

		/// <summary>
		/// Drops an entry from FEntries when it reports being destroyed through FOnDestroy.
		/// </summary>
		private void EntryDestroyed(object? sender, EventArgs e)
		{
			FEntries.Remove((TemplateDialogEntry)sender);
		}

		/// <summary>
		/// Runs a rebuild requested by ItemChecked; clearing the flag first keeps layout passes
		/// caused by the rebuild from starting another.
		/// </summary>
		private void flowLayoutHost_LayoutUpdated(object sender, EventArgs e)
		{
			if (FRepaintBuild)
			{
				FRepaintBuild = false;
				BuildAllControls();
			}
		}

		private void Panel_Click(object? sender, EventArgs e)
		{

		}


		private void Panel_Validated(object? sender, EventArgs e)
		{

		}
	}

	#endregion
}
