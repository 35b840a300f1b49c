/*
 * Event handlers for the suicide form window. They maintain two list views of overdose drugs and
 * substances, delete the displayed form on the server, print it, apply the 'Unknown' choice among
 * methods and contributing factors, and flag user edits. List rows whose column 2 starts with
 * "OTHER" are free-text entries whose text sits in column 5; only those rows can be edited, and
 * the delete prompt shows that text. Edit paths call SetDataChanged(true), and the print handler
 * reads blDataChanged, strOp and blSaved to warn before printing unsaved edits. COM objects used
 * for deleting and previewing are released in finally blocks.
 */
#region Using Directives

using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using GalvoZa.BEH.MDAO;
using IHSCMDAOLib;
using MSC.VC.Common;
using vcCommon;
using BEHSpellCheck;
using vcPrint;
using CSS_User;


#endregion

namespace GalvoZa.BEH.ALVOVIK.SUICIDE
{
    public partial class frmSuicideInfo : Form
    {
        /// <summary>
        /// Groups three entry numbers (provider, community, disposition), kept as strings like the
        /// IEN values compared elsewhere in this form.
        /// </summary>
        private struct FormIENsDefinition
        {
            public String ProviderIEN;
            public String CommunityIEN;
            public String DispositionIEN;
        }

        /// <summary>
        /// Deletes the selected overdose-drug row from the list only; nothing is sent to the server
        /// here.
        /// </summary>
        private void btnODUsingDelete_Click(object sender, EventArgs e)
        {
            string drugText;

            try
            {
                // Only SelectedItems[0] is acted on, so with several rows selected just the first
                // one is deleted.
                if (lvODUsing.SelectedItems.Count <= 0)
                {
                    MessageBox.Show(
                        "You must select an item to delete",
                        "Nothing selected",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation);
                    return;
                }

                // The length test keeps Substring(0, 5) from throwing on short names, and ToUpper
                // makes the match case-insensitive. Example: column 2 "Other" with column 5
                // "pills" gives "Other: pills", while column 2 "Aspirin" gives just "Aspirin".
                if (lvODUsing.SelectedItems[0].SubItems[2].Text.Length >= 5 &&
                    lvODUsing.SelectedItems[0].SubItems[2].Text.Trim().ToUpper().Substring(0, 5) == "OTHER")
                {
                    drugText = lvODUsing.SelectedItems[0].SubItems[2].Text.Trim() + ": " +
                                  lvODUsing.SelectedItems[0].SubItems[5].Text.Trim();
                }
                else
                {
                    drugText = lvODUsing.SelectedItems[0].SubItems[2].Text.Trim();
                }

                // Answering No leaves the row and the changed flag untouched.
                if (MessageBox.Show("Really delete overdose drug '" + drugText + "' ?",
                                    "Confirm Delete",
                                    MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Question) == DialogResult.No)
                {
                    return;
                }

                // The row is removed before the changed flag is set, so a cancelled prompt never
                // marks the form as changed.
                lvODUsing.SelectedItems[0].Remove();
                SetDataChanged(true);

            }
            catch (Exception exc)
            {
                Utility.ShowError(exc.Message);
            }
        }

        /// <summary>
        /// Lets the user replace the free-text name (column 5) of a selected "OTHER" substance row
        /// through a modal input box limited to 255 characters.
        /// </summary>
        private void btnSAEdit_Click(object sender, EventArgs e)
        {
            frmInputFreeText frmInput = new frmInputFreeText(
                                                lvSASubstances.SelectedItems[0].SubItems[5].Text,
                                                "Enter the name of the Substance Used:",
                                                "Enter other substance",
                                                255);
            try
            {
                if (lvSASubstances.SelectedItems.Count > 0)
                {
                    // Rows not named "OTHER" have no free text to edit, so the handler quietly
                    // returns; the input form is still disposed in finally.
                    if (lvSASubstances.SelectedItems[0].SubItems[2].Text.Length < 5 ||
                        lvSASubstances.SelectedItems[0].SubItems[2].Text.Trim().ToUpper().Substring(0, 5) != "OTHER")
                    {
                        return;
                    }


                    frmInput.ShowDialog(this);

                    // Cancel, null or whitespace-only input keeps the old text and does not mark
                    // the form as changed.
                    if (frmInput.Cancelled ||
                        frmInput.UserInput == null ||
                        frmInput.UserInput.Trim() == "")
                    {
                        return;
                    }

                    SetDataChanged(true);
                    // The text is stored as typed, untrimmed.
                    lvSASubstances.SelectedItems[0].SubItems[5].Text = frmInput.UserInput;
                    lvSASubstances.Refresh();
                }
            }
            catch (Exception exc)
            {
                Utility.ShowError(exc.Message);
            }
            finally
            {
                // The input form is disposed on every path, including the early returns above.
                frmInput.Dispose();
            }

        }

        /// <summary>
        /// Same flow as the overdose-drug delete, applied to the substance list.
        /// </summary>
        private void btnSADelete_Click(object sender, EventArgs e)
        {
            string substanceText;

            try
            {
                if (lvSASubstances.SelectedItems.Count <= 0)
                {
                    MessageBox.Show(
                        "You must select an item to delete",
                        "Nothing selected",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation);
                    return;
                }

                if (lvSASubstances.SelectedItems[0].SubItems[2].Text.Length >= 5 &&
                    lvSASubstances.SelectedItems[0].SubItems[2].Text.Trim().ToUpper().Substring(0, 5) == "OTHER")
                {
                    substanceText = lvSASubstances.SelectedItems[0].SubItems[2].Text.Trim() + ": " +
                                  lvSASubstances.SelectedItems[0].SubItems[5].Text.Trim();
                }
                else
                {
                    substanceText = lvSASubstances.SelectedItems[0].SubItems[2].Text.Trim();
                }

                if (MessageBox.Show("Really delete substance '" + substanceText + "' ?",
                                    "Confirm Delete",
                                    MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Question) == DialogResult.No)
                {
                    return;
                }

                lvSASubstances.SelectedItems[0].Remove();
                SetDataChanged(true);

            }
            catch (Exception exc)
            {
                Utility.ShowError(exc.Message);
            }

        }

        /// <summary>
        /// Delete is enabled for any selected row; Edit is enabled only when the first selected row
        /// is an "OTHER" entry, matching the check that btnODUsingDelete_Click uses to build its
        /// prompt.
        /// </summary>
        private void lvODUsing_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (lvODUsing.SelectedItems.Count > 0)
                {
                    btnODUsingDelete.Enabled = true;
                    if (lvODUsing.SelectedItems[0].SubItems[2].Text.Length >= 5 &&
                        lvODUsing.SelectedItems[0].SubItems[2].Text.Trim().ToUpper().Substring(0, 5) == "OTHER")
                    {
                        btnODUsingEdit.Enabled = true;
                    }
                    else
                    {
                        btnODUsingEdit.Enabled = false;
                    }
                }
                else
                {
                    btnODUsingEdit.Enabled = false;
                    btnODUsingDelete.Enabled = false;
                }
            }
            catch (Exception exc)
            {
                Utility.ShowError(exc.Message);
            }
        }

        /// <summary>
        /// Mirrors the overdose-list rule for the substance list, so btnSAEdit is only clickable on
        /// an "OTHER" row.
        /// </summary>
        private void lvSASubstances_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (lvSASubstances.SelectedItems.Count > 0)
                {
                    btnSADelete.Enabled = true;
                    if (lvSASubstances.SelectedItems[0].SubItems[2].Text.Length >= 5 &&
                        lvSASubstances.SelectedItems[0].SubItems[2].Text.Trim().ToUpper().Substring(0, 5) == "OTHER")
                    {
                        btnSAEdit.Enabled = true;
                    }
                    else
                    {
                        btnSAEdit.Enabled = false;
                    }
                }
                else
                {
                    btnSAEdit.Enabled = false;
                    btnSADelete.Enabled = false;
                }
            }
            catch (Exception exc)
            {
                Utility.ShowError(exc.Message);
            }
        }

        /// <summary>
        /// Deletes the suicide form with entry number IEN from the "MHSS SUICIDE FORMS" file on the
        /// server, then closes this window.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            string sLastErr;

            // The server object is created before the try so the finally block can always release
            // it.
            IServer oServer = new ServerClass();
            IMFile oFile=null;

            try
            {
                if (MessageBox.Show("Really delete the displayed suicide form?",
                                    "Confirm Delete",
                                    MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Question) == DialogResult.No)
                {
                    return;
                }

                if (!oServer.Connect())
                {
                    throw new Exception("Unable to connect to server: " + oServer.LastError);
                }

                // Fields are mapped by name to field numbers and read back by those names through
                // get_Value; only "IEN" is read in this method.
                oFile = (MFile) oServer.CreateFileObject();
                oFile.File = "MHSS SUICIDE FORMS";
                oFile.IEN = IEN;
                oFile.FieldAttributes = true;
                oFile.set_Field("IEN", "IEN");
                oFile.set_Field("LCase", ".02");
                oFile.set_Field("Date", ".06");
                oFile.set_Field("Patient", ".04");


                // Opening is done with File and IEN set, so the result is expected to be the
                // record for this form.
                if (!oFile.OpenFile())
                {
                    throw new Exception("Unable to open file MHSS SUICIDE FORMS");
                }                

                // Exactly one record must come back; zero or several stop the delete before
                // anything is changed.
                if (oFile.RecordCount <= 0)
                {
                    throw new Exception("No records returned for IEN " + IEN + ", unable to delete");
                }
                if (oFile.RecordCount > 1)
                {
                    throw new Exception("More than one (" + oFile.RecordCount + ") record was returned for IEN " + IEN);
                }
                oFile.MoveFirst();
                // get_Value is called again for each test; a null or blank IEN is rejected before
                // the equality test below.
                if (oFile.get_Value("IEN", null) == null || oFile.get_Value("IEN", null).Trim() == "")
                {
                    throw new Exception("The returned record IEN is blank or null");
                }
                // Plain string comparison: "12" and "012" count as different, and the delete is
                // refused.
                if (oFile.get_Value("IEN", null) != IEN)
                {
                    throw new Exception("The record IEN (" + oFile.get_Value("IEN", null) + ") does not match the selected item IEN (" + IEN + ")");
                }

                // LastError is checked after Delete and again after Update, so a failure in either
                // step throws before the changed flag is cleared or the window closes.
                oFile.Delete();

                sLastErr = oFile.LastError;
                if (sLastErr != "")
                {
                    throw new Exception(sLastErr);
                }

                oFile.Update();

                sLastErr = oFile.LastError;
                if (sLastErr != "")
                {
                    throw new Exception(sLastErr);
                }

                // Clears the changed flag only after the server delete succeeded, then closes the
                // form (not Hide: under Mono a dialog ended by Hide leaves its owner disabled). On
                // any failure the catch shows the error and the form stays open with its state
                // unchanged.
                SetDataChanged(false);
                oFile.CloseFile();
                this.Close();

            }
            catch (Exception exc)
            {
                Utility.ShowError(exc.Message);
            }
			finally
			{
				// Each COM object is released only when it was created and is a COM object, so a
				// failure before CreateFileObject still releases the server.
				if(!(oFile == null))
				{					
				    if (Marshal.IsComObject(oFile)) Marshal.ReleaseComObject(oFile);
				}
                if (Marshal.IsComObject(oServer)) Marshal.ReleaseComObject(oServer);                
	        }
        }

        /// <summary>
        /// Fetches the form's display text from the server, wraps it in a confidentiality banner
        /// and opens a print preview.
        /// </summary>
        private void btnPrint_Click(object sender, EventArgs e)
        {
            vcPrint.IvcPrintX x = new vcPrint.vcPrintXClass();
            // Line width in characters, used for centring the banner, for the rule line and for
            // the preview.
            int LL = 80;

            try
            {
                // The warning appears only in EDIT mode with changes that are not saved, because
                // the printout comes from the server copy, not from the controls.
                if (strOp == "EDIT" && blDataChanged && !blSaved)
                {
                    if (MessageBox.Show("You have not saved your changes.  In order for your changes to be reflected in the printed Suicide Form, you must save your changes before clicking the PRINT button.  Click YES to continue printing the Suicide Form without your changes, or click NO to cancel the print operation.", "Print Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.No)
                    {
                        return;
                    }
                }
                // The RPC returns an array of string collections; only ary[0] is used below.
                StringCollection[] ary = _mdaoLib.RPCGlobal("AMHBH SUICIDE FORM DSP", IEN, "~", CRLF);
                // GetUpperBound(0) is -1 for an empty array, so both a null and an empty result
                // throw "No data returned".
                if (ary == null || ary.GetUpperBound(0) < 0)
                {
                    throw new Exception("No data returned");
                }

                string Header = "&l &d &r &t";

                string s = "";
                // A rule of 80 underscores placed under the centred banner.
                string sRule = Utility.StrDup(LL, "_");

                s = s + Utility.CenterPrintLine("*** CONFIDENTIAL PATIENT INFORMATION ***", LL) + CRLF;
                s = s + sRule + CRLF;


                // The loop starts at index 1, so the first line of ary[0] is never printed; lines
                // that are blank after trimming are dropped, and the rest are kept untrimmed.
                for (int i = 1; i <= (ary[0].Count - 1); i++)
                {
                    if (ary[0][i].Trim() != "")
                    {
                        s = s + ary[0][i] + CRLF;
                    }
                }

                // Header is passed as given to Preview2, with LL setting the page width.
                x.Preview2(s, "IHS STANDARD SUICIDE FORM", Header, null, null, LL, true, true);
            }
            catch (Exception ex)
            {
                Utility.ShowError(ex.Message);
            }
            finally
            {
                if (Marshal.IsComObject(x)) Marshal.ReleaseComObject(x);
            }


        }

        /// <summary>
        /// When 'Unknown' is checked while more than one contributing factor is set, asks whether
        /// to clear the others.
        /// </summary>
        private void chkCFUnknown_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // The changed flag is set before the blDisplaying test, so it runs even while the
                // form is being filled; only the prompt is skipped then.
                SetDataChanged(true);
                if (blDisplaying)
                {
                    return;
                }

                if (chkCFUnknown.Checked && GetCFCount() > 1)
                {
                    if (MessageBox.Show("Selecting 'Unknown' will deselect all other contributing factors.  Are you sure you want to do this?",
                                        "Confirm 'UNKNOWN'",
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Question) == DialogResult.No)
                    {
                        // Setting Checked to false raises this handler again; that call sees
                        // Checked false and skips the prompt, so no loop occurs.
                        chkCFUnknown.Checked = false;
                    }
                    else
                    {
                        UncheckAllCF(false);
                    }
                }
            }
            catch (Exception exc)
            {
                Utility.ShowError(exc.Message);
            }

        }

        /// <summary>
        /// Same rule as the contributing-factor 'Unknown' box, applied to the method checkboxes.
        /// </summary>
        private void chkMethodUnknown_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                SetDataChanged(true);
                if (blDisplaying)
                {
                    return;
                }

                if (chkMethodUnknown.Checked && GetMethodCount() > 1)
                {
                    if (MessageBox.Show("Selecting 'Unknown' will deselect all other methods.  Are you sure you want to do this?",
                                        "Confirm 'UNKNOWN'",
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Question) == DialogResult.No)
                    {
                        chkMethodUnknown.Checked = false;
                    }
                    else
                    {
                        UncheckAllMethods(false);
                        // 'Unknown' is checked again after the bulk clear, so it ends selected
                        // even if UncheckAllMethods cleared it; if the value changes, this handler
                        // runs again.
                        chkMethodUnknown.Checked = true;
                    }
                }
            }
            catch (Exception exc)
            {
                Utility.ShowError(exc.Message);
            }        
        }

        /// <summary>
        /// Clearing and then restoring the same text raises TextChanged twice when the box holds
        /// text, so its TextChanged handler runs again each time focus leaves.
        /// </summary>
        private void txtDisposition2_Leave(object sender, EventArgs e)
        {
            try
            {
                string s;
                s = txtDisposition2.Text;
                txtDisposition2.Clear();
                txtDisposition2.Text = s;
            }
            catch (Exception exc)
            {
                Utility.ShowError(exc.Message);
            }            
        }

        /// <summary>
        /// Same clear-and-restore step as txtDisposition2_Leave, applied to the contributing-factor
        /// "other" box.
        /// </summary>
        private void txtCFOther_Leave(object sender, EventArgs e)
        {
            try
            {
                string s = txtCFOther.Text;
                txtCFOther.Clear();
                txtCFOther.Text = s;
            }
            catch (Exception exc)
            {
                Utility.ShowError(exc.Message);
            }       
        }

        /// <summary>
        /// Same clear-and-restore step; here each resulting TextChanged also calls CheckMethods
        /// through txtMethodOther_TextChanged.
        /// </summary>
        private void txtMethodOther_Leave(object sender, EventArgs e)
        {
            try
            {
                string s = txtMethodOther.Text;
                txtMethodOther.Clear();
                txtMethodOther.Text = s;
            }
            catch (Exception exc)
            {
                Utility.ShowError(exc.Message);
            }       
        }

        /// <summary>
        /// Runs the spell checker on a copy of the narrative and writes the result back; assigning
        /// txtNarrative.Text raises TextChanged when the text was corrected.
        /// </summary>
        private void btnSpellCheckNarrative_Click(object sender, EventArgs e)
        {
            try
            {
                SpellChecker.Text = txtNarrative.Text;
                SpellChecker.SpellCheck();
                txtNarrative.Text = SpellChecker.Text;
            }
            catch (Exception exc)
            {
                Utility.ShowError(exc.Message);
            }        
        }

		#region Changed Handlers
        /// <summary>
        /// These handlers only call SetDataChanged(true), so any edit, including one made by code
        /// while filling the form, goes through it.
        /// </summary>
        private void txtCaseNumber_TextChanged(object sender, EventArgs e)
		{
			SetDataChanged(true);
		}

		#region Mental Health
		private void txtProvider_TextChanged(object sender, EventArgs e)
		{
			SetDataChanged(true);
		}
		#endregion

		#region Community Setting
		private void txtCommunity_TextChanged(object sender, EventArgs e)
		{
			SetDataChanged(true);
		}
		#endregion

		#region Social History
		private void cboRelationshipStatus_SelectedIndexChanged(object sender, EventArgs e)
		{
			SetDataChanged(true);
		}

		private void cboEmploymentStatus_SelectedIndexChanged(object sender, EventArgs e)
		{
			SetDataChanged(true);
		}

		private void txtEduOther_TextChanged(object sender, EventArgs e)
		{
			SetDataChanged(true);
		}
		#endregion

		#region Act of SelfDestructive Behavior
		private void cboSelfDestructiveAct_SelectedIndexChanged(object sender, EventArgs e)
		{
			SetDataChanged(true);
		}

		private void cboPreviousAttempts_SelectedIndexChanged(object sender, EventArgs e)
		{
			SetDataChanged(true);
		}

		private void txtActLocation_TextChanged(object sender, EventArgs e)
		{
			SetDataChanged(true);
		}

		private void txtDisposition2_TextChanged(object sender, EventArgs e)
		{
			SetDataChanged(true);
		}
		#endregion


		#region Also Consider:
		/// <summary>
		/// Each method checkbox calls CheckMethods only when it becomes checked; unchecking just
		/// marks the form as changed.
		/// </summary>
		private void chkMethodGunshot_CheckedChanged(object sender, EventArgs e)
		{
			if (chkMethodGunshot.Checked)
			{
				CheckMethods();
			}
			SetDataChanged(true);
		}
		private void chkMethodHanging_CheckedChanged(object sender, EventArgs e)
		{
			if (chkMethodHanging.Checked)
			{
				CheckMethods();
			}
			SetDataChanged(true);
		}
		private void chkMethodMotorVehicle_CheckedChanged(object sender, EventArgs e)
		{
			if (chkMethodMotorVehicle.Checked)
			{
				CheckMethods();
			}
			SetDataChanged(true);
		}
		private void chkMethodJumping_CheckedChanged(object sender, EventArgs e)
		{
			if (chkMethodJumping.Checked)
			{
				CheckMethods();
			}
			SetDataChanged(true);
		}
		private void chkMethodStabbing_CheckedChanged(object sender, EventArgs e)
		{
			if (chkMethodStabbing.Checked)
			{
				CheckMethods();
			}
			SetDataChanged(true);
		}
		private void chkMethodCarbonMonoxide_CheckedChanged(object sender, EventArgs e)
		{
			if (chkMethodCarbonMonoxide.Checked)
			{
				CheckMethods();
			}
			SetDataChanged(true);
		}
		/// <summary>
		/// Unlike the checkboxes, any text change, including clearing the box, calls CheckMethods.
		/// </summary>
		private void txtMethodOther_TextChanged(object sender, EventArgs e)
		{
            CheckMethods();
			SetDataChanged(true);
		}
		#endregion

		#region  Contributing Factors:
		private void chkCFSuicideFriendOrRelative_CheckedChanged(object sender, EventArgs e)
		{
			if (chkCFSuicideFriendOrRelative.Checked)
			{
				CheckCF();
			}
			SetDataChanged(true);
		}
		private void chkCFDeathOfFriendOrRelative_CheckedChanged(object sender, EventArgs e)
		{
			if (chkCFDeathOfFriendOrRelative.Checked)
			{
				CheckCF();
			}
			SetDataChanged(true);
		}
		private void chkCFVictimCurrent_CheckedChanged(object sender, EventArgs e)
		{
			if (chkCFVictimCurrent.Checked)
			{
				CheckCF();
			}
			SetDataChanged(true);
		}
		private void chkCFVictimPast_CheckedChanged(object sender, EventArgs e)
		{
			if (chkCFVictimPast.Checked)
			{
				CheckCF();
			}
			SetDataChanged(true);
		}
		private void chkCFOccEduProblem_CheckedChanged(object sender, EventArgs e)
		{
			if (chkCFOccEduProblem.Checked)
			{
				CheckCF();
			}
			SetDataChanged(true);
		}
		private void chkCFSubstanceAbuse_CheckedChanged(object sender, EventArgs e)
		{
			if (chkCFSubstanceAbuse.Checked)
			{
				CheckCF();
			}
			SetDataChanged(true);
		}
		private void chkCFDivorce_CheckedChanged(object sender, EventArgs e)
		{
			if (chkCFDivorce.Checked)
			{
				CheckCF();
			}
			SetDataChanged(true);
		}
		private void chkCFFinancial_CheckedChanged(object sender, EventArgs e)
		{
			if (chkCFFinancial.Checked)
			{
				CheckCF();
			}
			SetDataChanged(true);
		}
		private void chkCFMental_CheckedChanged(object sender, EventArgs e)
		{
			if (chkCFMental.Checked)
			{
				CheckCF();
			}
			SetDataChanged(true);
		}
		private void chkCFPhysical_CheckedChanged(object sender, EventArgs e)
		{
			if (chkCFPhysical.Checked)
			{
				CheckCF();
			}
			SetDataChanged(true);
		}
		private void chkCFLegal_CheckedChanged(object sender, EventArgs e)
		{
			if (chkCFLegal.Checked)
			{
				CheckCF();
			}
			SetDataChanged(true);
		}
		/// <summary>
		/// Unlike txtMethodOther_TextChanged, typing in the contributing-factor "other" box does
		/// not call CheckCF.
		/// </summary>
		private void txtCFOther_TextChanged(object sender, EventArgs e)
		{
			SetDataChanged(true);
		}
		#endregion

		#region Narrative Summary
		private void txtNarrative_TextChanged(object sender, EventArgs e)
		{
			SetDataChanged(true);
		}
		#endregion

		#region Act of Self Destructive Behavior
		private void mdpDateOfAct_DateValueChanged(object sender, EventArgs e)
		{
			SetDataChanged(true);
		}
		#endregion

		#endregion

        /// <summary>
        /// Empty handler: loading the provider control triggers no work here.
        /// </summary>
        private void cdsProvider_Load(object sender, System.EventArgs e)
        {
  
        }
	}
}
