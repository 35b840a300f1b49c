/*
 * Collects an eyeglass prescription for each eye, plus pupil distances, a use type and free-text
 * instructions, and saves it through a server call when the dialog closes. On load the four prism
 * amount combos are filled, and the fields are cleared when the caption starts with "New". Each
 * field is trimmed and reformatted by FormatValue when it loses focus, and nonblank values are
 * then checked by the "BGOVEYE1 VAL" call. Unless the dialog is cancelled, closing checks the
 * patient and encounter, confirms odd pupil distances, and sends every field as five
 * caret-delimited strings to "BGOVEYE SET".
 */
using System;
using MSC.VC.Common;
using MSC.VC.ActiveForms;
using MSC.CIA;
using System.Windows.Forms;
namespace bgoEyeExam
{
	public partial class frmEyeExam
	{
		/// <summary>
		/// Becomes the first piece of the first string sent on save.
		/// </summary>
		public string m_sIEN;
		public string m_sVisitDate;
		public string m_sFacility;
		public string m_sProviderIEN;
		public string m_sLocationIEN;
		public string m_sDateEntered;
		public string m_sVisitIEN;
		public string m_sVisitCat;
		public bool m_bIsLocked;
		/// <summary>
		/// Fields turn this color on Enter and back to NormalColor on Leave, marking where the
		/// cursor is.
		/// </summary>
		System.Drawing.Color HighLightColor = System.Drawing.Color.PapayaWhip;
		System.Drawing.Color NormalColor = System.Drawing.Color.White;
		public frmEyeExam():base()
		{
			InitializeComponent();
			m_bIsLocked = false;
		}
		private void frmEyeExam_Load(object sender, System.EventArgs e)
		{
			// Each prism amount combo gets 100 items, "0.5" through "50.0" in steps of 0.5.
			LoadPrismCombo(cboLPrismV, 0.5, 0.5, 50.0);
			LoadPrismCombo(cboLPrismH, 0.5, 0.5, 50.0);
			LoadPrismCombo(cboRPrismH, 0.5, 0.5, 50.0);
			LoadPrismCombo(cboRPrismV, 0.5, 0.5, 50.0);
			
			// Init runs only for a caption starting with "New"; with any other caption the field
			// values are left as they are.
			if (((Form)sender).Text.StartsWith("New"))
				Init();
		}
		private void LoadPrismCombo(ComboBox cbo, double start, double inc, double end)
		{
			// Clearing first means a second load does not append a duplicate list.
			cbo.Items.Clear();
			for (double d = start; d <= end; d += inc)
				cbo.Items.Add(d.ToString("0.0"));
		}
		/// <summary>
		/// Blanks both eyes' fields, the pupil distances and the instructions, and selects Full
		/// Time Use as the default.
		/// </summary>
		private void Init()
		{
			//group1
			txtLSphere.Text = "";
			txtLCylinder.Text = "";
			txtLAxis.Text = "";
			cboLPrismH.Text = "";
			cboLPrismHD.Text = "";
			cboLPrismV.Text = "";
			cboLPrismVD.Text = "";
			txtLReading.Text = "";

			//group2
			txtRSphere.Text = "";
			txtRCylinder.Text = "";
			txtRAxis.Text = "";
			cboRPrismH.Text = "";
			cboRPrismHD.Text = "";
			cboRPrismV.Text = "";
			cboRPrismVD.Text = "";
			txtRReading.Text = "";

			//group3
			rbFullTimeUse.Checked = true;
			txtPDRght.Text = "";
			txtPDLeft.Text = "";
			txtPDNear.Text = "";
			txtPDDist.Text = "";
			txtInstructions.Text = "";
		}
		private void txtInstructions_Enter(object sender, System.EventArgs e)
		{
			// With MaxLength 220 and 15 characters typed, this shows "chars left: 205 of 220".
			this.lblInstCount.Text = "chars left: " + (this.txtInstructions.MaxLength - this.txtInstructions.Text.Length).ToString() + " of " + this.txtInstructions.MaxLength.ToString();
			this.txtInstructions.BackColor = this.HighLightColor;
		}

		private void txtInstructions_TextChanged(object sender, System.EventArgs e)
		{
			this.lblInstCount.Text = "chars left: " + (this.txtInstructions.MaxLength - this.txtInstructions.Text.Length).ToString() + " of " + this.txtInstructions.MaxLength.ToString();
		}
		
		/// <summary>
		/// Runs for every close. Any failed check sets e.Cancel so the dialog stays open with its
		/// values intact.
		/// </summary>
		private void frmEyeExam_FormClosing(object sender, FormClosingEventArgs e)
		{
			// A Cancel result closes at once, with no checks and no save.
			if (((Form)sender).DialogResult == DialogResult.Cancel)
				return;
			// A patient handle of 0, or an encounter that cannot be prepared, blocks the save.
			if (MSC.VC.Common.VCInit.VCPatient().Handle == 0) {
				e.Cancel = true;
			}
			else if (MSC.VC.Common.VCInit.VCEncounter().Prepare(CSS_Encounter.TxOptionFlags.txEncNotHospReturn)==false) {
				e.Cancel = true;
			}
			else {
				// The user is asked to confirm only when exactly one of the right and left pupil
				// distances is filled.
				if (((txtPDLeft.Text == "") && (txtPDRght.Text != "")) || ((txtPDLeft.Text != "") && (txtPDRght.Text == ""))) {
					if (Utility.Confirm("PD Right and PD Left are not both be defined.\r\n\r\nDo you still wish to continue?") == false) {
						e.Cancel = true;
						return;
					}
				}
				if ((txtPDDist.Text != "") & (txtPDNear.Text != "")) {
					// For example, near 64 with distance 62 asks for confirmation before saving.
					if (Convert.ToDouble(txtPDNear.Text) > Convert.ToDouble(txtPDDist.Text)) {
						if (Utility.Confirm("PD Near is greater than PD Distance.\r\n\r\nDo you still wish to continue?") == false) {
							e.Cancel = true;
							return;
						}
					}
				}
				// Pieces: this record's IEN, patient, encounter, user, today's date in FileMan
				// form, site, an empty piece, then 0.
				string sSubString1 = m_sIEN;
				sSubString1 += "^" + VCInit.VCPatient().Handle.ToString();
				sSubString1 += "^" + VCInit.VCEncounter().Handle.ToString();
				sSubString1 += "^" + VCInit.VCUser().Handle.ToString();
				sSubString1 += "^" + MSC.VC.Common.DateFunctions.DateToFMDateStr(DateTime.Today);
				sSubString1 += "^" + VCInit.VCSite().Handle.ToString();
				sSubString1 += "^^0";
				// Left eye, in order: sphere, cylinder, axis, horizontal prism and base, vertical
				// prism and base, near add. The right eye string below uses the same order.
				string sSubString2 = txtLSphere.Text;
				sSubString2 += "^" + txtLCylinder.Text;
				sSubString2 += "^" + txtLAxis.Text;
				sSubString2 += "^" + cboLPrismH.Text;
				sSubString2 += "^" + cboLPrismHD.Text;
				sSubString2 += "^" + cboLPrismV.Text;
				sSubString2 += "^" + cboLPrismVD.Text;
				sSubString2 += "^" + txtLReading.Text;
				string sSubString3 = txtRSphere.Text;
				sSubString3 += "^" + txtRCylinder.Text;
				sSubString3 += "^" + txtRAxis.Text;
				sSubString3 += "^" + cboRPrismH.Text;
				sSubString3 += "^" + cboRPrismHD.Text;
				sSubString3 += "^" + cboRPrismV.Text;
				sSubString3 += "^" + cboRPrismVD.Text;
				sSubString3 += "^" + txtRReading.Text;
				// "Y" only for Reading Only, then near, distance, left and right pupil distances.
				string sSubString4 = rbReadingOnly.Checked ? "Y" : "N";
				sSubString4 += "^" + txtPDNear.Text;
				sSubString4 += "^" + txtPDDist.Text;
				sSubString4 += "^" + txtPDLeft.Text;
				sSubString4 += "^" + txtPDRght.Text;
				// These radio buttons share one container, so at most one label is added. The
				// label is followed by "~" and the instructions.
				string sSubString5 = "";
				if (rbReadingOnly.Checked) sSubString5 += "Reading Only";
				if (rbDistanceOnly.Checked) sSubString5 += "Distance Only";
				if (rbFullTimeUse.Checked) sSubString5 += "Full Time Use";
				sSubString5 += "~" + txtInstructions.Text;
				string[] aVA = new string[5];
				aVA.SetValue(sSubString1, 0);
				aVA.SetValue(sSubString2, 1);
				aVA.SetValue(sSubString3, 2);
				aVA.SetValue(sSubString4, 3);
				aVA.SetValue(sSubString5, 4);
				// The five-string array travels as the only parameter of the save call.
				object[] paramArray = new object[1];
				paramArray.SetValue(aVA, 0);
				string sResult = VCInit.CallRPCStr("BGOVEYE SET", paramArray);
				if (sResult != "" && sResult != null) {
					// A nonblank reply that ErrorCheck reports as an error keeps the dialog open
					// for correction.
					if (ModShared.ErrorCheck(sResult, "Invalid value")) {
						e.Cancel = true;
					}
				}
			}
		}
		/// <summary>
		/// Trims the field, then formats it with FormatValue. If formatting fails, the focus change
		/// is cancelled. Otherwise a nonblank value is sent to the server as its Tag and value
		/// joined by MFunctions.U.
		/// </summary>
		private void Control_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			Control obj = (Control)sender;
			obj.Text = obj.Text.Trim();
			string sValue = obj.Text;
			if (!FormatValue(obj, ref sValue)) {
				e.Cancel = true;
				obj.Text = sValue;
			}
			else
			{
				if (sValue =="")
					return;
				string sResult ;
				object[] paramArray = new object[1];
				paramArray.SetValue(obj.Tag + MFunctions.U + sValue, 0);
				sResult = VCInit.CallRPCStr("BGOVEYE1 VAL", paramArray);
				// A reply starting with "-" that also contains the separator is treated as a
				// rejection.
				if (sResult.StartsWith("-") && sResult.IndexOf(MFunctions.U) > -1)
				{
					if (ModShared.ErrorCheck(sResult, "Invalid Entry of " + obj.Tag + " = " + obj.Text))
						e.Cancel = true;
				}
				// The formatted value is written back even when the server rejects it, so "-1.5"
				// shows as "-1.50".
				obj.Text = sValue;
			}
		}
		/// <summary>
		/// Normalizes value in place according to the control's Tag and returns false after warning
		/// the user. A blank value is accepted for every Tag except the base combos, whose rule
		/// depends on their prism amount.
		/// </summary>
		private bool FormatValue(Control obj, ref string value)
		{
			double dVal = 0;
			int iVal = 0;
			switch (obj.Tag.ToString()) {
				case "R SPHERE":
				case "L SPHERE":
					if (value == "")
						return true;
					if (value.ToUpper() == "PLANO") {
						value = "PLANO";
						return true;
					}
					bool bIsPositive = value.StartsWith("+");
					bool bIsNegative = value.StartsWith("-");
					if (bIsPositive == false & bIsNegative == false) {
						Utility.ShowWarning("Missing + or -", "Sign Error");
						return false;
					}
					// Reads both sphere boxes as they stand, so the confirmation appears only once
					// both eyes hold opposite signs.
					if ((txtLSphere.Text.StartsWith("+") && txtRSphere.Text.StartsWith("-")) || (txtRSphere.Text.StartsWith("+") && txtLSphere.Text.StartsWith("-"))) {
						if (Utility.Confirm("Sphere values have - AND +.  Are you sure that is correct?") == false)
							return false;
					}
					try {
						dVal = Convert.ToDouble(value);
					}
					catch (Exception ex) {
						Utility.ShowWarning(ex.Message, "Value Error");
						return false;
					}
					if (IncrementInvalid(dVal, 0.25))
						return false;
					// Formatting drops a "+" but keeps a "-", so only positives get the prefix:
					// "+2.5" becomes "+2.50".
					value = (bIsPositive ? "+" : "") + dVal.ToString("0.00");
					break;
				case "R CYL":
				case "L CYL":
					if (value == "")
						return true;
					bIsPositive = value.StartsWith("+");
					bIsNegative = value.StartsWith("-");
					if (bIsPositive == false & bIsNegative == false) {
						Utility.ShowWarning("Missing + or -", "Sign Error");
						return false;
					}
					if ((txtLCylinder.Text.StartsWith("+") && txtRCylinder.Text.StartsWith("-")) || (txtRCylinder.Text.StartsWith("+") && txtLCylinder.Text.StartsWith("-"))) {
						if (Utility.Confirm("Cylinder values have - AND +.  Are you sure that is correct?") == false)
							return false;
					}
					try {
						dVal = Convert.ToDouble(value);
					}
					catch (Exception ex) {
						Utility.ShowWarning(ex.Message, "Value Error");
						return false;
					}
					if (IncrementInvalid(dVal, 0.25))
						return false;
					value = (bIsPositive ? "+" : "") + dVal.ToString("0.00");
					break;
				case "R AXIS":
				case "L AXIS":
					if (value == "")
						return true;
					try {
						// Only parsing happens here: "045" becomes "45".
						iVal = Convert.ToInt16(value);
					}
					catch (Exception ex) {
						Utility.ShowWarning(ex.Message, "Value Error");
						return false;
					}
					value = iVal.ToString("0");
					break;
				case "R PRISM H":
				case "L PRISM H":
				case "R PRISM V":
				case "L PRISM V":
					if (value == "")
						return true;
					try {
						dVal = Convert.ToDouble(value);
					}
					catch (Exception ex) {
						Utility.ShowWarning(ex.Message, "Value Error");
						return false;
					}
					if (IncrementInvalid(dVal, 0.5))
						return false;
					// For example, "2" becomes "2.0", while "2.25" fails the 0.5 step check.
					value = dVal.ToString("0.0");
					break;
				case "R BASE H":
					// A base direction is required only when the matching prism amount has a
					// value. The direction text itself is not reformatted.
					if (cboRPrismH.Text != "") {
						if (obj.Text == "") {
							Utility.ShowWarning(obj.Tag.ToString() + " must have a value.");
							return false;
						}
					}
					break;
				case "L BASE H":
					if (cboLPrismH.Text != "") {
						if (obj.Text == "") {
							Utility.ShowWarning(obj.Tag.ToString() + " must have a value.");
							return false;
						}
					}
					break;
				case "R BASE V":
					if (cboRPrismV.Text != "") {
						if (obj.Text == "") {
							Utility.ShowWarning(obj.Tag.ToString() + " must have a value.");
							return false;
						}
					}
					break;
				case "L BASE V":
					if (cboLPrismV.Text != "") {
						if (obj.Text == "") {
							Utility.ShowWarning(obj.Tag.ToString() + " must have a value.");
							return false;
						}
					}
					break;
				case "R READING":
				case "L READING":
					if (value == "")
						return true;
					try {
						dVal = Convert.ToDouble(value);
					}
					catch (Exception ex) {
						Utility.ShowWarning(ex.Message, "Value Error");
						return false;
					}
					if (IncrementInvalid(dVal, 0.25))
						return false;
					// No sign is required or added here, unlike sphere and cylinder.
					value = dVal.ToString("0.00");
					break;
				case "PD NEAR":
				case "PD FAR":
					if (value == "")
						return true;
					try {
						dVal = Convert.ToDouble(value);
					}
					catch (Exception px) {
						Utility.ShowWarning(px.Message, "Value Error");
						return false;
					}
					// For example, "62.4" is stored as "62".
					value = dVal.ToString("0");    //Chart the value in as whole number
					break;
				case "RIGHT PD":
				case "LEFT PD":
					if (value == "")
						return true;
					try {
						dVal = Convert.ToDouble(value);
					}
					catch (Exception px) {
						Utility.ShowWarning(px.Message, "Value Error");
						return false;
					}
					value = dVal.ToString("0");
					break;
			}
			return true;
		}
		/// <summary>
		/// Returns true, after a warning, when dval is not a whole multiple of incr. Both values
		/// are scaled by 100 and truncated to integers before the remainder is taken. For example,
		/// 2.75 with 0.25 gives 275 mod 25 = 0, which is valid. Abs covers negative values, whose
		/// remainder is negative.
		/// </summary>
		private bool IncrementInvalid(double dval, double incr)
		{
			int iRem;
			Math.DivRem((int)(dval * 100), (int)(incr * 100), out iRem);
			if (Math.Abs(iRem) > 0) {
				Utility.ShowWarning("Value must be in increments of " + incr.ToString(".00") + ".", "Increment Error");
				return true;
			}
			return false;
		}
		private void Control_Enter(object sender, System.EventArgs e)
		{
			((Control)sender).BackColor = HighLightColor;
		}
		private void Control_Leave(object sender, System.EventArgs e)
		{
			((Control)sender).BackColor = NormalColor;
		}
		private void cboPrismD_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			ComboBox obj = (ComboBox)sender;
			// Suppressing the key stops the letter itself from being typed over the chosen
			// direction.
			if (e.KeyCode == Keys.U || e.KeyCode == Keys.D || e.KeyCode == Keys.I || e.KeyCode == Keys.O)
				e.SuppressKeyPress = true;
			if (e.KeyCode == Keys.U)
				obj.Text = "BU";
			if (e.KeyCode == Keys.D)
				obj.Text = "BD";
			if (e.KeyCode == Keys.I)
				obj.Text = "BI";
			if (e.KeyCode == Keys.O)
				obj.Text = "BO";
		}
		/// <summary>
		/// Pressing P in a sphere box fills in "PLANO". Return moves to the next tab stop and wraps
		/// around at the end.
		/// </summary>
		private void txt_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			Control obj = (Control)sender;
			//allow the user to enter 'P' for PLANO for the Sphere values
			if ((Convert.ToString(obj.Tag) == "L_SPHERE" || Convert.ToString(obj.Tag) == "R_SPHERE" || Convert.ToString(obj.Tag) == "L SPHERE" || Convert.ToString(obj.Tag) == "R SPHERE") && e.KeyCode == Keys.P) {
				e.SuppressKeyPress = true;
				((TextBox)sender).Text = "PLANO";
			}
			else if (e.KeyCode == Keys.Return) {
				SelectNextControl(obj, true, true, false, true);
			}
		}
	}
}
