/*
 * A field label that Init sets up as a hand-cursor link holding an address; Init reads
 * Parent.Font, so the label must already have a parent.
 */
using System;
using System.Windows.Forms;


namespace NORVOTRO.Templates {
	internal class WebLabel : FieldLabel {
		/// <summary>
		/// The full URL of the address this link leads to
		/// </summary>
		private string FAddr { get; set; }

		private void Clicked( object sender, EventArgs e ) {
		}

		public void Init( string addr ) {
			FAddr = addr;
			Click += Clicked;

			Font = Parent.Font;
			UpdateBounds();
			AutoSize = false;
			Height += 1;

			Cursor = Cursors.Hand;
		}
	}
}
