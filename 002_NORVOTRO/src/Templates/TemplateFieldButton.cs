/*
 * A button whose text cycles through Items: each mouse press, or each Space key press, replaces
 * Text with the item after the current one, wrapping to the start, then invokes OnChange and takes
 * focus. A down flag set on press and cleared on mouse-up or any key-up lets a held key advance
 * the text only once. Entering or leaving the control repaints it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace NORVOTRO.Templates {
	public class TemplateFieldButton : Button
	{
		private bool _fBtnDown;
		private PictureBox pbFocus;
		private Panel pnlBtn;

		private IContainer components = null;

		public List<string> Items { get; set; }

		public EventHandler OnChange { get; set; }

		public TemplateFieldButton() {
			InitializeComponent();
			Items = new List<string>();
		}

		private void btn_MouseDown( object sender, MouseEventArgs e ) {
			if( !_fBtnDown ) {
				_fBtnDown = true;
				if( Items.Count > 0 ) {
					// FindIndex gives -1 when Text is not in Items, so the +1 starts at the first
					// item; with Items [A, B, C] and Text C, the index is 3 and wraps to 0, giving
					// A.
					var nIndex = Items.FindIndex( item => item == Text ) + 1;
					if( (nIndex >= Items.Count) ) nIndex = 0;
					Text = Items[ nIndex ];
					OnChange?.Invoke( sender, e );
				}
				Focus();
			}
		}

		private void btn_MouseUp( object sender, MouseEventArgs e ) {
			if( _fBtnDown ) _fBtnDown = false;
		}

		private void btn_Enter( object sender, EventArgs e ) => Invalidate();
		private void btn_Leave( object sender, EventArgs e ) => Invalidate();

		private void btn_KeyDown( object sender, KeyEventArgs e ) {
			if( e.KeyCode == Keys.Space ) btn_MouseDown( sender, new MouseEventArgs( MouseButtons.Left, 1, 0, 0, 0 ) );
		}

		private void btn_KeyUp( object sender, KeyEventArgs e ) => btn_MouseUp( sender, new MouseEventArgs( MouseButtons.Left, 1, 0, 0, 0 ) );
		private void pbFocus_Paint( object sender, PaintEventArgs e ) {
		}

		protected override void Dispose( bool disposing ) {
			if( disposing && components != null ) components.Dispose();
			base.Dispose( disposing );
		}

		private void InitializeComponent() {
			pbFocus = new PictureBox();
			pnlBtn = new Panel();
			( (ISupportInitialize)pbFocus ).BeginInit();
			pnlBtn.SuspendLayout();
			SuspendLayout();
			// 
			// pbFocus
			// 
			pbFocus.Location = new Point( 7, 3 );
			pbFocus.Name = "pbFocus";
			pbFocus.Size = new Size( 29, 28 );
			pbFocus.TabIndex = 1;
			pbFocus.TabStop = false;
			pbFocus.Paint += pbFocus_Paint;
			// 
			// pnlBtn
			// 
			pnlBtn.Controls.Add( pbFocus );
			pnlBtn.Dock = DockStyle.Fill;
			pnlBtn.Location = new Point( 0, 0 );
			pnlBtn.Name = "pnlBtn";
			pnlBtn.Size = new Size( 150, 50 );
			pnlBtn.TabIndex = 2;
			// 
			// TemplateFieldButton
			// 
			Size = new Size( 150, 50 );
			Enter += btn_Enter;
			KeyDown += btn_KeyDown;
			KeyUp += btn_KeyUp;
			Leave += btn_Leave;
			MouseDown += btn_MouseDown;
			MouseUp += btn_MouseUp;
			( (ISupportInitialize)pbFocus ).EndInit();
			pnlBtn.ResumeLayout( false );
			ResumeLayout( false );
		}
	}
}
