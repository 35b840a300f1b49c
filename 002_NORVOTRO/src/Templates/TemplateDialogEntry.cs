/*
 * Turns a list of template text lines into a panel of labels and input controls, and reads entered
 * values back out by control tag. The constructor scans each line for a {FLD:...} marker. It lets
 * the matching TemplateField add its controls, then inserts the text after the marker as a new
 * entry, which a later pass scans again. GetPanel lays out FControls in wrapped rows using the
 * shared _x/_y cursor fields. GetControlText walks the same list to build a field's text. FIndents
 * supplies per-control indent numbers to both.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using NORVOTRO.Model;
using NORVOTRO.Util;
using CDACommon.Service.Message;

#endregion

namespace NORVOTRO.Templates
{
	public class TemplateDialogEntry
	{
		/// <summary>
		/// Ordered entries of literal text and field controls; layout and value lookup both follow
		/// this order, and entries with a null Control are plain text.
		/// </summary>
		public readonly List<ControlsClass> FControls;
		private bool FFirstBuild { get; set; }
		public Font FFont { get; set; }
		public string FID { get; private set; }
		public List<IndentClass> FIndents { get; set; }
		private EventHandler OnChange { get; set; }
		public EventHandler FOnDestroy { get; set; }
		public FieldPanel FPanel { get; set; }
		private bool FUpdating { get; set; }
		/// <summary>
		/// Layout cursor: _x/_y hold the next position, _maxX the widest row seen, _yinc the
		/// current row height and _ybase the default row height; only GetPanel and its helpers use
		/// them.
		/// </summary>
		private int _x;
		private int _y;
		private int _maxX;
		private int _yinc;
		private int _ybase;
		private readonly List<Label> _labels = new List<Label>();

		public TemplateDialogEntry( Control parent, string aid, List<string> textList )
		{
			// Registers this entry in the shared TemplateField.UDlgEntries list before any field
			// controls are created.
			TemplateField.UDlgEntries.Add(this);
			FID = aid;
			FControls = new List<ControlsClass>();
			FIndents = new List<IndentClass>();
			FFont = parent.Font;
			foreach( var e in textList )
			{
				var c = new ControlsClass( e, null );
				FControls.Add( c );
			}
			// With more than one line, each line gets a leading ¶ so GetPanel starts it on a new
			// row; a single line stays unmarked.
			if (FControls.Count > 1)
			{
				foreach (var ctl in FControls)
					ctl.Text = "¶" + ctl.Text;
			}
			FFirstBuild = true;
			FPanel = new FieldPanel{AutoSize = true, FEntry = this, Parent = parent, Font = FFont};
			// The bound is re-read each pass because the text after a marker is inserted as a new
			// entry, which this loop then scans for further markers.
			for( int i = 0; i < FControls.Count; i++ )
			{
				var index = FControls[i].Text;
				int idx = index.IndexOf( "{FLD:", StringComparison.OrdinalIgnoreCase );
				if( idx >= 0 )
				{
					int numTabs = 0;
					// A backtick right after the prefix introduces a five-character tab count,
					// read with ToIntDef(0); those six characters are removed before the closing
					// brace is searched.
					if (index.Substring(idx + "{FLD:".Length, 1) == "`")
					{
						numTabs = index.Substring(idx + "{FLD:".Length+1, 5).ToIntDef(0);
						index = index.Remove(idx + "{FLD:".Length, 6);
					}
					int cidx = index.Substring( idx + "{FLD:".Length ).IndexOf( "}", StringComparison.OrdinalIgnoreCase );
					if( cidx > 1 )
					{
						// Turns the brace offset into absolute positions; e.g. with idx 0 and
						// "{FLD:AB}", the relative cidx 2 becomes 6, count becomes 2, and fld
						// becomes "AB".
						cidx = cidx + idx + "{FLD:".Length - 1;
						int count = cidx - idx - "{FLD:".Length + 1;
						var fld = index.Substring( idx + "{FLD:".Length, count );

						TemplateField t = TemplateField.GetTemplateField(fld, false);
						// Removes the whole marker including both braces, so index holds the text
						// before and after it joined.
						index = index.Remove( idx, count + "{FLD:".Length + 1 );
						if( t != null )
						{
							// The entry keeps only the text before the marker, plus "*" for a
							// required field; the text after the marker becomes a new entry.
							FControls[i].Text = index.Substring( 0, idx );
							if( t.Required )
								FControls[i].Text += "*";
							try
							{
								// i is passed by ref, so Insert(i + 1) uses the index as
								// CreateDialogControls leaves it.
								t.CreateDialogControls( this, ref i, numTabs );
								var c = new ControlsClass( index.Substring( idx ), null );
								FControls.Insert( i + 1, c );
							}
							catch(Exception e)
							{
								// On failure the error is reported and the text after the marker
								// is not added back.
								MessageService.ErrorMessage(e, null);
							}
						}
						else
						{
							// For an unknown field name the marker is dropped, and i-- makes the
							// loop rescan this same entry for another marker.
							FControls[i].Text = index;
							i--;
						}
					}
					else
					{
						// Only the prefix is removed, so the rescan at this index cannot match
						// this marker again.
						index = index.Remove( idx, "{FLD:".Length );
						FControls[i].Text = index;
						i--;
					}
				}
			}
		}

		public class ControlsClass
		{
			public string Text;
			public readonly Control Control;

			public ControlsClass( string text, Control ctrl )
			{
				Text = text;
				Control = ctrl;
			}
		}

		public void DoChange( object sender, EventArgs e )
		{
			// Change notifications are suppressed while FUpdating is true.
			if( ( !FUpdating ) && ( OnChange != null ) )
				OnChange( this, e );
		}

		/// <summary>
		/// Maps a displayed item back to its raw item by matching istr among the StripEmbedded
		/// versions of Items. For example, with Items [A, B] the list becomes [A', B', A, B], and a
		/// match at 1 returns org[2 + 1], which is B. Returns "" for an empty emField, an unknown
		/// field, no match or an exception.
		/// </summary>
		private static string GetOriginalItem( string istr, string emField )
		{
			if( emField == "" )
				return "";
			TemplateField tf = TemplateField.GetTemplateField( emField, false );
			if( tf == null )
				return "";
			try
			{
				var org = new List<string>(tf.Items.Select(TemplateField.StripEmbedded));
				var idx = org.IndexOf(istr);
				if(idx >= 0)
				{
					var strippedCount = org.Count;
					org.AddRange(tf.Items);
					return org[strippedCount + idx];
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Template Error: " + ex.Message + "\r\n\r\nStack Trace\r\n" + ex.StackTrace, "GetOriginalItem()", MessageBoxButtons.OK,
					MessageBoxIcon.Warning);
			}
			return "";
		}

		/// <summary>
		/// Uses the first entry whose control Tag equals ctrlID and builds its text by control
		/// type. foundEntry is only ever set true, never cleared. Checkboxes clear found so the
		/// search goes on, joining every checked box with that tag using ", " or "|" when noCommas.
		/// </summary>
		public string GetControlText( int ctrlID, bool noCommas, ref bool foundEntry, bool autoWrap, string emField = "" )
		{
			string str = "";
			bool found = false;
			int numTabs = -1;
			foreach( ControlsClass entry in FControls )
			{
				if( ( entry.Control != null ) && ( entry.Control.Tag != null ) && ( ( int )entry.Control.Tag == ctrlID ) )
				{
					foundEntry = true;
					found = true;
					if( numTabs < 0 )
					{
						string num = "";
						var control1 = entry;
						var foo = FIndents.FirstOrDefault(ct=>ct.Control == control1.Control);
						if (foo != null)
						{
							num = foo.Num;
						}
						// Without an indent entry this gives 0; otherwise it is Piece("^", 2) of
						// Num, with a ToIntDef default of 5.
						numTabs = (num == "") ? 0 : num.Piece( "^", 2 ).ToIntDef( 5 );
					}
					if( entry.Control is FieldLabel )
					{
						if( !(( FieldLabel ) entry.Control).Exclude )
						{
							// For a label tied to a field, hyperlink fields return EditDefault or
							// else URL, and text fields return their Items as a string, trimmed
							// when it ends with a line break.
							if( emField != "" )
							{
								TemplateField tf = TemplateField.GetTemplateField( emField, false );
								if( tf != null )
								{
									switch( tf.FldType )
									{
										case TemplateFieldType.DftHyperlink:
											str = ( tf.EditDefault != "" ) ? tf.EditDefault : tf.URL;
											break;
										case TemplateFieldType.DftText:
											string x = tf.Items.ToStr();
											if (x.EndsWith("\r\n"))
												x = x.Trim();
											str = x;
											break;
										default:
											str = entry.Control.Text;
											break;
									}
								}
								else
								{
									MessageService.ErrorMessage("GetControlText: Unknown TemplateField - " + emField, null);
								}
							}
							else
								str = entry.Control.Text;
						}
					}
					else if( entry.Control is TextBox )
					{
						str = entry.Control.Text;
					}
					else if( entry.Control is MSC.VC.Controls.TvcComboBox )
					{
						str = entry.Control.Text;
						var orig = GetOriginalItem(str, emField);
						if (orig != "")
							str = orig;
					}
					else if( entry.Control is MSC.VC.Controls.TvcDateCombo )
						str = ( ( MSC.VC.Controls.TvcDateCombo ) entry.Control ).DateText() + ":"
							  + ( ( MSC.VC.Controls.TvcDateCombo ) entry.Control ).FMDate;
					else if( entry.Control is MSC.VC.Controls.TvcDateBox )
						str = ( ( MSC.VC.Controls.TvcDateBox ) entry.Control ).Text;
					else if( entry.Control is RichTextBox )
					{

						// Without indent or wrap the text is returned as is. With autoWrap, lines
						// are joined with spaces. Otherwise each line is indented by numTabs
						// spaces and joined with CRLF. numTabs is then zeroed so the final indent
						// is not added again.
						if( numTabs == 0 && !autoWrap )
							str = entry.Control.Text;
						else
						{
							foreach( var line in (( RichTextBox ) entry.Control).Lines )
							{
								if (autoWrap)
								{
									if (str != "")
										str += " ";
									str += line;
								}
								else
								{
									if (str != "")
										str += "\r\n";
									str += new string(' ', numTabs) + line;
								}
							}
							numTabs = 0;
						}
					}
					else if( entry.Control is MSC.VC.Controls.TvcCheckBox )
					{
						found = false;
						if( ( ( MSC.VC.Controls.TvcCheckBox ) entry.Control ).Checked )
						{
							if( str != "" )
							{
								str += noCommas ? "|" : ", ";
							}
							var orig = GetOriginalItem(entry.Control.Text, emField);
							if (orig != "")
								str += orig;
							else
								str += entry.Control.Text;
						}
					}
					else if( entry.Control is TemplateFieldButton )
					{
						str = entry.Control.Text;
						var orig = GetOriginalItem(str, emField);
						if (orig != "")
							str = orig;
					}
					else if( entry.Control is Panel )
					{
						// A Panel entry returns the value of its first NumericUpDown, formatted
						// with the invariant culture so the decimal separator does not depend on
						// the user's locale.
						foreach( Control control in entry.Control.Controls )
							if( control is NumericUpDown )
							{
								str = ( ( NumericUpDown ) control ).Value.ToString(CultureInfo.InvariantCulture);
								break;
							}
					}
				}
				if (found)
				{
					break;
				}
			}
			// The indent is prefixed only when noCommas is false; e.g. numTabs 2 turns "x" into "
			// x".
			if( ( numTabs > 0 ) && ( !noCommas ) )
				str = new string( ' ', numTabs ) + str;
			return str;
		}

		private void DoLabel( string text )
		{
			// Places a label at the cursor and advances _x by its width.
			var j = new Label { AutoSize = true, Parent = FPanel, Text = text, Left = _x, Top = _y };
			_labels.Add( j );
			_x += j.Width;
		}

		public class IndentClass
		{
			public string Num;
			public Control Control;
		}

		/// <summary>
		/// Records the row width in _maxX, returns to column 0, moves down by the row's tallest
		/// item and resets the row height.
		/// </summary>
		private void NextLine()
		{
			if( _maxX < _x )
				_maxX = _x;
			_x = 0;
			_y += _yinc;
			_yinc = _ybase;
		}

		/// <summary>
		/// Lays out the panel only on the first call or when its width differs from maxLen;
		/// otherwise it returns the existing panel. Text becomes word-wrapped labels. Each control
		/// is placed after its indent, taken from Piece("^", 1) of its FIndents Num, and moves to a
		/// new row if it would overflow.
		/// </summary>
		public Panel GetPanel( int maxLen, Control parent )
		{
			if( ( FFirstBuild ) || ( FPanel.Width != maxLen ) )
			{
				if( FFirstBuild )
					FFirstBuild = false;
				foreach( var l in _labels )
					l.Dispose();
				_labels.Clear();
				_y = 0;
				_x = 0;
				_maxX = 0;
				_ybase = (int)FFont.GetHeight() + 5;
				_yinc = _ybase;
				var checkedSet = false;
				foreach (ControlsClass entry in FControls)
				{
					string text = entry.Text;
					if (text.StartsWith('¶'.ToString()))
					{
						// A ¶ starts a new row if the row has content or the previous marked line
						// was empty, so consecutive blank lines each advance a row.
						if (_x > 0 | checkedSet)
							NextLine();
						text = text.Remove(0, 1);
						checkedSet = text == "";
					}
					if( text != "" )
					{
						while( text != "" )
						{
							int w = NumCharsFitInWidth( FFont, text, maxLen - _x );
							if( w >= text.Length )
							{
								DoLabel( text );
								text = "";
							}
							else if( w < 1 )
								NextLine();
							else
							{
								do
								{
									if( text[w] == ' ' )
									{
										DoLabel( text.Substring( 0, w ) );
										NextLine();
										text = text.Substring( w + 1 );
										break;
									}
									w--;
								} while( w > 0 );
								if( w == 0 )
								{
									if( _x == 0 )
									{
										w = NumCharsFitInWidth( FFont, text, maxLen );
										DoLabel( text.Substring( 0, w ) );
										NextLine();
										text = text.Substring( w );
									}
									else
										NextLine();
								}
							}
						}
					}
					else
					{
						if( entry.Control == null )
						{
							continue;
						}
						string num = "";
						Control control1 = entry.Control;
						IndentClass first = FIndents.FirstOrDefault( ic => ic.Control == control1 );
						if( first != null )
						{
							num = first.Num;
						}
						int iVal = ( num == "" ) ? 0 : num.Piece( "^", 1 ).ToIntDef( 5 );
						if( _x > 0 )
						{
							// A checkbox with StringData "NL" sets _x to maxLen, so the overflow
							// test below moves it to a fresh row.
							if(( _x < maxLen ) && ( entry.Control is MSC.VC.Controls.TvcCheckBox ) && (((MSC.VC.Controls.TvcCheckBox)entry.Control).StringData == "NL") )
								_x = maxLen;
							// When the parent is a checked TvcCheckBox, the entry's control is
							// checked as well.
							if((parent is MSC.VC.Controls.TvcCheckBox) && ((MSC.VC.Controls.TvcCheckBox)parent).Checked && (entry.Control is MSC.VC.Controls.TvcCheckBox))
									((MSC.VC.Controls.TvcCheckBox) (entry.Control)).Checked = true;
							if( entry.Control.Width + _x + iVal > maxLen )
								NextLine();
						}
						_x += iVal;
						// Left padded slightly so presumably it's better than left = x
						entry.Control.Left = _x + 3;
						entry.Control.Top = _y - 1;
						_x += entry.Control.Width;
						// The row height grows to fit the tallest control; NextLine resets it.
						if( _yinc <= entry.Control.Height )
							_yinc = entry.Control.Height + 1;
						// label doesn't auto size width if multiline _x .lt. maxLen
						if( ( _x < maxLen ) && ( ( entry.Control is RichTextBox )
												 ||
												 ( ( entry.Control is Label )
												   && ( entry.Control.Text.IndexOf( "\r\n", StringComparison.OrdinalIgnoreCase ) > 0 ) )
											   ) )
						_x = maxLen;
					}
				}
				// Closes the last row so _maxX and _y include it before the panel is sized.
				NextLine();
				FPanel.Height = _y - 1;
				FPanel.Width = _maxX;
			}
			return FPanel;
		}

		private static int NumCharsFitInWidth( Font font, string txt, int width )
		{
			// Measures leading parts of txt with TextRenderer and returns how many characters fit
			// within width.
			int n = 0;
			while( ( n < txt.Length ) && ( TextRenderer.MeasureText( txt.Substring( 0, n + 1 ), font ).Width <= width ) )
				n++;
			return n;
		}

		public void UpDownChange( object sender, EventArgs e )
		{
			// Routes NumericUpDown changes through DoChange so the FUpdating check applies.
			DoChange( sender, e );
		}
	}

}
