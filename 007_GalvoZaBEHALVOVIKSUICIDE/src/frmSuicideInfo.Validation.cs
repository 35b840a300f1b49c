/*
 * Checks the suicide report form before it is saved, and loads one existing form record from the
 * server into `_mhssSuicideFormsRecord` and `FormIENs`. `ValidData` runs its hard checks in a
 * fixed order and stops at the first one that fails, showing a warning and moving focus to the
 * control at fault. If every hard check passes, a completeness check lets the user save an
 * unfinished form. That completeness check depends on the checkbox totals from `GetMethodCount`
 * and `GetCFCount`. `GetExistingRecord` needs `IEN` set beforehand; it connects, defines the file
 * structure, opens the file, insists on exactly one record, copies single and multi-valued fields,
 * and releases its COM objects in `finally`.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using GalvoZa.ClinicalLib;

using SuicideReportDowntime;

namespace GalvoZa.BEH.ALVOVIK.SUICIDE
{
	public partial class frmSuicideInfo : System.Windows.Forms.Form
	{
		/// <summary>
		/// Returns true when saving may go ahead and false when the user must fix something. Each
		/// hard check shows a warning, focuses the control at fault and returns false right away,
		/// so later checks do not run until that one passes. Any exception is shown and also gives
		/// false.
		/// </summary>
		private bool ValidData()
		{
			// Every warning below uses this caption, apart from the completeness prompt, which has
			// its own.
			String strErrorTitle = "Validation Error";
			int intGrade;
			try
			{
                if (cdsProvider.Text.Trim() == "")
				{
					System.Windows.Forms.MessageBox.Show("Provider is required", strErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    cdsProvider.Focus();
					return false;
				}

                // `NoDateSet` is tested instead of the picker's value, so a date control left
                // empty blocks the save even though the control always holds some value.
                if (mdpDateOfAct.NoDateSet)
				{
					System.Windows.Forms.MessageBox.Show("Date of act is required", strErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					mdpDateOfAct.Focus();
					return false;
				}

				// The grade is required only for this education choice, and the choice is compared
				// after uppercasing and trimming.
				if (cboEducation.Text.ToUpper().Trim() == "LESS THAN 12 YEARS")
				{
					// Blank text gets the first message. For non-blank text, both `IsNumeric` and
					// `int.TryParse` must succeed and the value must fall between 1 and 11. For
					// example, "7" passes, "12" parses but is out of range, and "abc" fails the
					// numeric test; the last two get the second message.
					if (txtEduOther.Text.Trim() == "")
					{
						System.Windows.Forms.MessageBox.Show("When the education level of LESS THAN 12 YEARS is selected, highest grade completed is required", strErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						txtEduOther.Focus();
						return false;
					}
					else if ((! MSC.VC.Common.Utility.IsNumeric(txtEduOther.Text)) || !int.TryParse(txtEduOther.Text, out intGrade) || intGrade < 1 || intGrade > 11)
					{
						System.Windows.Forms.MessageBox.Show("Highest grade completed must be a numeric value between 1 and 11", strErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						txtEduOther.Focus();
						return false;
					}
				}

                // The location text is uppercased but not trimmed, so only an exact "OTHER" in any
                // letter case triggers the description check.
                if (cboLocationOfAct.Text.ToUpper() == "OTHER")
				{
					if (txtActLocation.Text.Trim() == "")
					{
						System.Windows.Forms.MessageBox.Show("When the Location of OTHER is selected, you must enter a text description of the location", strErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						txtActLocation.Focus();
						return false;
					}
				}

				if (cdsDisposition.Text.ToUpper() == "OTHER")
				{
					if (txtDisposition2.Text.Trim() == "")
					{
						System.Windows.Forms.MessageBox.Show("When a disposition of OTHER is selected, you must enter a text description of the disposition", strErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						txtDisposition2.Focus();
						return false;
					}
				}

				// The count is taken here but used only in the completeness check below. A -1
				// returned on error also counts as no method selected.
				int intMethodCount = GetMethodCount();
				if (chkMethodOverdose.Checked == true)
				{
					if (lvODUsing.Items.Count == 0)
					{
						System.Windows.Forms.MessageBox.Show("You have selected 'Overdose' as a method.  When 'Overdose' is selected, you must list the Substance Used to overdose.", strErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						// The tab at index 0 is selected before `Focus` so that the empty
						// substance list is on the page being shown. The checks below select
						// indexes 1 and 2 in the same way for their controls.
						tabSuicide.SelectedIndex = 0;
						lvODUsing.Focus();
						return false;
					}
				}

				if (chkMethodOther.Checked == true)
				{
					if (txtMethodOther.Text.Trim() == "")
					{
						System.Windows.Forms.MessageBox.Show("You have selected 'Other' as a method.  When 'Other' has been selected, you must enter a description of the method.", strErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						tabSuicide.SelectedIndex = 0;
						txtMethodOther.Focus();
						return false;
					}
				}

				if (chkSAAlcoholAndDrugs.Checked == true)
				{
					if (lvSASubstances.Items.Count == 0)
					{
						System.Windows.Forms.MessageBox.Show("You have checked 'Alcohol and Other Drugs' on the substance use tab.  When 'Alcohol and Other Drugs' is selected, you must list the Substance Used.", strErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						tabSuicide.SelectedIndex = 1;
						lvSASubstances.Focus();
						return false;
					}
				}

				// The count is taken here, like the method count, and read only by the
				// completeness check.
				int intCFCount = GetCFCount();
				if (chkCFOther.Checked == true)
				{
					if (txtCFOther.Text.Trim() == "")
					{
						System.Windows.Forms.MessageBox.Show("You have selected 'Other' as a Contributing Factor.  When 'Other' has been selected, you must enter a description of the contributing factor.", strErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						tabSuicide.SelectedIndex = 2;
						txtCFOther.Focus();
						return false;
					}
				}

                // This soft check runs only after every hard check has passed. It prompts when any
                // required field is blank or unselected, or when no method or contributing factor
                // is checked. Here "OTHER" is compared exactly and case-sensitively, not
                // uppercased.
                if (cdsProvider.Text.Trim() == "" || cdsCommunity.Text.Trim() == ""
					|| cboRelationshipStatus.SelectedIndex < 0 || cboEducation.SelectedIndex < 0
					|| cboEmploymentStatus.SelectedIndex < 0 || cboSelfDestructiveAct.SelectedIndex < 0
					|| cboPreviousAttempts.SelectedIndex < 0 || cboLocationOfAct.SelectedIndex < 0
					|| (cboLocationOfAct.Text == "OTHER" && txtActLocation.Text.Trim() == "")
                    || cdsDisposition.Text.Trim() == ""
					|| (cdsDisposition.Text.Trim() == "OTHER" && txtDisposition2.Text.Trim() == "")
					|| intCFCount <= 0 || intMethodCount <= 0)
				{
					DialogResult intResponse;
					// Yes returns true, so the caller goes on with an incomplete form. No returns
					// false and leaves the user on the form.
					intResponse = System.Windows.Forms.MessageBox.Show("All of the fields on the Suicide Report Form, except Local Case Number and Narrative, are required to complete a form.\n\nWould you like to save the form as it is and complete it later?", "Required", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
					if (intResponse == DialogResult.Yes)
					{
						return true;
					}
					else
					{
						return false;
					}

				}

                return true;
			}
			catch (Exception ex)
			{
				MSC.VC.Common.Utility.ShowError(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Adds one for each of the nine method checkboxes that is checked. For example, Gunshot
		/// plus Other gives 2. Returns -1 only if reading a checkbox throws.
		/// </summary>
		private int GetMethodCount()
		{
			int intCount = 0;
			try
			{
				if (chkMethodGunshot.Checked == true) { intCount += 1; }
				if (chkMethodHanging.Checked == true) { intCount += 1; }
				if (chkMethodMotorVehicle.Checked == true) { intCount += 1; }
				if (chkMethodJumping.Checked == true) { intCount += 1; }
				if (chkMethodStabbing.Checked == true) { intCount += 1; }
				if (chkMethodCarbonMonoxide.Checked == true) { intCount += 1; }
				if (chkMethodOverdose.Checked == true) { intCount += 1; }
				if (chkMethodUnknown.Checked == true) { intCount += 1; }
				if (chkMethodOther.Checked == true) { intCount += 1; }

				return intCount;

			}
			catch (Exception ex)
			{
				MSC.VC.Common.Utility.ShowError(ex.Message);
				return -1;
			}
		}

		/// <summary>
		/// Same counting as `GetMethodCount` over thirteen contributing-factor checkboxes, so the
		/// total ranges from 0 to 13, or is -1 on an exception.
		/// </summary>
		private int GetCFCount()
		{
			int intCount = 0;
			try
			{
				if (chkCFSuicideFriendOrRelative.Checked == true) { intCount += 1; }
				if (chkCFDeathOfFriendOrRelative.Checked == true) { intCount += 1; }
				if (chkCFVictimCurrent.Checked == true) { intCount += 1; }
				if (chkCFVictimPast.Checked == true) { intCount += 1; }
				if (chkCFOccEduProblem.Checked == true) { intCount += 1; }
				if (chkCFSubstanceAbuse.Checked == true) { intCount += 1; }
				if (chkCFDivorce.Checked == true) { intCount += 1; }
				if (chkCFFinancial.Checked == true) { intCount += 1; }
				if (chkCFMental.Checked == true) { intCount += 1; }
				if (chkCFPhysical.Checked == true) { intCount += 1; }
				if (chkCFLegal.Checked == true) { intCount += 1; }
				if (chkCFUnknown.Checked == true) { intCount += 1; }
				if (chkCFOther.Checked == true) { intCount += 1; }

				return intCount;

			}
			catch (Exception ex)
			{
				MSC.VC.Common.Utility.ShowError(ex.Message);
				return -1;
			}
		}

		/// <summary>
		/// Fills `_mhssSuicideFormsRecord` and `FormIENs` from the server record named by `IEN` and
		/// returns true. Every failure is raised as an exception, caught, shown to the user and
		/// turned into false.
		/// </summary>
		private bool GetExistingRecord()
		{
			StringCollection strExtraRecords = new StringCollection();
			// The server object is created before the try, so the `finally` block always has a
			// reference it can release.
			IHSCMDAOLib.IServer objCAServer = new IHSCMDAOLib.Server();
			IHSCMDAOLib.IMFile objFile = null;

			int intRecordCount, i;
            string substringValue;

			int intVal;
			StringCollection strMethod, strContribFact;
			String strIEN;
			String strCodes;

			try
			{
				// `IEN` must be set before this call; it selects the single record to read.
				if (string.IsNullOrEmpty(IEN))
					throw new Exception("IEN is not set");
				if (!objCAServer.Connect())
					throw new Exception("Unable to connect to server: " + objCAServer.LastError);

				objFile = (IHSCMDAOLib.IMFile) objCAServer.CreateFileObject();
                // The file name is assigned before `Define_MHSS_SUICIDE_FORM_FIELDS` receives the
                // object by reference and before `OpenFile`.
                objFile.File = "MHSS SUICIDE FORMS";

				if (!Define_MHSS_SUICIDE_FORM_FIELDS(ref objFile))
				{
					throw new Exception("Error defining MHSS SUICIDE FORMS file structure");
				}

				// `IEN` and `Max` are set before `OpenFile`, which reads with them.
				objFile.IEN = IEN;
				objFile.Max = 999;

				if (!(objFile.OpenFile()))
				{
					throw new Exception("Unable to open the MHSS SUICIDE FORMS file: " + objFile.LastError);
				}

				// Exactly one record is accepted. Zero records and more than one record each throw
				// with the `IEN` in the message.
				intRecordCount = objFile.RecordCount;
				if (intRecordCount == 0)
				{
					throw new Exception("No records were returned for IEN " + IEN);
				}
				else if (intRecordCount > 1)
				{
					throw new Exception("More than one record was returned for IEN " + IEN + ", unable to continue.");
				}

				// A new record object replaces any earlier one. Top-level fields are read with a
				// null second argument. The multi-valued fields are set to null here and filled by
				// the sections below.
				_mhssSuicideFormsRecord = new SuicideLibrary.MHSS_SUICIDE_FORMS_DataFields_Definition();
				_mhssSuicideFormsRecord.strActCode = objFile.get_Value("Act", null);
				_mhssSuicideFormsRecord.strActCommunity = objFile.get_Value("ActCommunity", null);
				_mhssSuicideFormsRecord.strCaseNumber = objFile.get_Value("CaseNumber", null);
				_mhssSuicideFormsRecord.strContribFactorIfOther = objFile.get_Value("ContributingFactorOther", null);
				_mhssSuicideFormsRecord.strContributingFactorsCodes = null;
				_mhssSuicideFormsRecord.strDateCreated = objFile.get_Value("DateCreated", null);
				_mhssSuicideFormsRecord.strDateOfAct = objFile.get_Value("DateOfAct", null);
				_mhssSuicideFormsRecord.strDisposition = objFile.get_Value("Disposition", null);
				_mhssSuicideFormsRecord.strDispositionIfOther = objFile.get_Value("DispositionIfOther", null);
				_mhssSuicideFormsRecord.strDrugsAbusedCodes = null;
				_mhssSuicideFormsRecord.strDrugsAbusedText = null;
				_mhssSuicideFormsRecord.strEducationCode = objFile.get_Value("Education", null);
				_mhssSuicideFormsRecord.strEmployedCode = objFile.get_Value("Employed", null);
				_mhssSuicideFormsRecord.strHighestGradeCompleted = objFile.get_Value("HighestGradeCompleted", null);
				_mhssSuicideFormsRecord.strLethalityCode = objFile.get_Value("Lethality", null);
				_mhssSuicideFormsRecord.strLocalCaseNumber = objFile.get_Value("LocalCaseNumber", null);
				_mhssSuicideFormsRecord.strLocationIfOther = objFile.get_Value("ActLocationOther", null);
				_mhssSuicideFormsRecord.strLocationOfActCode = objFile.get_Value("LocationOfAct", null);
				_mhssSuicideFormsRecord.strMethodsCodes = null;
				_mhssSuicideFormsRecord.strMethodIfOther = objFile.get_Value("MethodIfOther", null);
				_mhssSuicideFormsRecord.strMethodOverdosedCodes = null;
				_mhssSuicideFormsRecord.strMethodOverdosedText = null;
				_mhssSuicideFormsRecord.strNarrative = null;
				_mhssSuicideFormsRecord.strPatientName = objFile.get_Value("Patient", null);
				_mhssSuicideFormsRecord.strPreviousAttemptsCode = objFile.get_Value("PreviousAttempts", null);
				_mhssSuicideFormsRecord.strProvider = objFile.get_Value("Provider", null);
				_mhssSuicideFormsRecord.strRelationIfOther = objFile.get_Value("RelationIfOther", null);
				_mhssSuicideFormsRecord.strRelationshipStatusCode = objFile.get_Value("RelationshipStatus", null);
				_mhssSuicideFormsRecord.strSubstanceUse = objFile.get_Value("SubstanceUse", null);
				_mhssSuicideFormsRecord.strSuicideFormIEN = objFile.get_Value("IEN", null);

				//Retrieve descriptive text for narrative
				if ((intVal = objFile.CreateFieldSet("Description")) > 0)
				{
					_mhssSuicideFormsRecord.strNarrative = null;

					// The field set is 1-based. Lines are joined with `CRLF` between them but not
					// after the last, so lines a, b, c give "a" CRLF "b" CRLF "c". Appending to
					// the null start gives just the first line's text.
					for (i = 1; i <= intVal; i++)
					{
						substringValue =  objFile.get_FieldSetVal(i);
						_mhssSuicideFormsRecord.strNarrative += substringValue;

						if (i < intVal)
							_mhssSuicideFormsRecord.strNarrative += CRLF;
					}	

                }

				//Methods of suicide
				_mhssSuicideFormsRecord.strMethodsCodes = null;
				// The array is sized from the value count but filled from the parsed IENS list,
				// one subentry at a time. When more than one subentry matches
				// `SuicideMethods.Other`, the last one's `MethodIfOther` text is the one kept.
				if ((intVal = objFile.get_ValueCount("Method")) > 0)
				{
					_mhssSuicideFormsRecord.strMethodsCodes = new string[intVal];
					strIEN = objFile.get_IENS("Method");
					if (strIEN != null && strIEN.Trim() != "")
					{
						strMethod = MSC.VC.Common.Utility.ParseData(strIEN, "^", CRLF, false);

						for (i = 0; i <= (strMethod.Count - 1); i++)
						{
							//Store the code's description (this is defined in the database as a pointer)
							_mhssSuicideFormsRecord.strMethodsCodes[i] = objFile.get_Value("Method", strMethod[i]);

							//If these codes are found then store the text description as well
							if (objFile.get_Value("Method", strMethod[i]) == SuiLib.SuicideMethods.Other)
							{
								_mhssSuicideFormsRecord.strMethodIfOther = objFile.get_Value("MethodIfOther", strMethod[i]);
							}
						}
					}
				}

				//Contributing factors
				if ((intVal = objFile.CreateFieldSet("ContributingFactors-P")) > 0)
				{
					// Field-set positions 1 to n are stored at array indexes 0 to n-1. For an
					// entry whose code equals "13", the `ContributingFactorOther` text is read
					// using that entry's IENS.
					_mhssSuicideFormsRecord.strContributingFactorsCodes = new string[intVal];

					for (i = 1; i <= intVal; i++)
					{
						strIEN =  objFile.get_FieldSetIENs(i);
						strCodes =  objFile.get_FieldSetVal(i);
						_mhssSuicideFormsRecord.strContributingFactorsCodes[i - 1] = strCodes;

						if (strCodes == "13")
						{
							_mhssSuicideFormsRecord.strContribFactorIfOther = objFile.get_Value("ContributingFactorOther", strIEN);
						}
					}
				}

				//Drugs used by person prior to the act

				//Other text field used when there are multiple Drug Abused selections and ...
				//   at least ONE of the selections is OTHER - this stringcollection will be used later to check the
				//   number of defined array elements
				strExtraRecords.Clear();

				// For each drug subentry, the "-P" field fills the code and the plain field fills
				// the text at the same index. Any subentry whose text begins with "OTHER" in any
				// case also has its `DrugsAbusedText` queued in `strExtraRecords`.
				_mhssSuicideFormsRecord.strDrugsAbusedCodes = null;
				_mhssSuicideFormsRecord.strDrugsAbusedText = null;
				if ((intVal = objFile.get_ValueCount("DrugsAbused")) > 0)
				{
					_mhssSuicideFormsRecord.strDrugsAbusedCodes = new string[intVal];
					_mhssSuicideFormsRecord.strDrugsAbusedText = new string[intVal];

					strIEN = objFile.get_IENS("DrugsAbused");
					if (strIEN != null && strIEN.Trim() != "")
					{
						strContribFact = MSC.VC.Common.Utility.ParseData(strIEN, "^", CRLF, false);

						for (i = 0; i <= (strContribFact.Count - 1); i++)
						{
							_mhssSuicideFormsRecord.strDrugsAbusedCodes[i] = objFile.get_Value("DrugsAbused-P", strContribFact[i]);
							_mhssSuicideFormsRecord.strDrugsAbusedText[i] = objFile.get_Value("DrugsAbused", strContribFact[i]);

							// The length check keeps `Substring(0, 5)` from throwing on texts
							// shorter than five characters. "Other opioid" is queued; "Alc" is
							// skipped.
							if (_mhssSuicideFormsRecord.strDrugsAbusedText[i].Length >= 5)
							{
								//this is an "OTHER" drug used that will have text in strDrugsAbusedText
								if (_mhssSuicideFormsRecord.strDrugsAbusedText[i].Substring(0, 5).ToUpper() == "OTHER")
								{
	                                strExtraRecords.Add(objFile.get_Value("DrugsAbusedText", strContribFact[i]));
								}
							}
						}
					}
				}

				//If there were any drugs used marked as OTHER then store the descriptive text in this array
				if (strExtraRecords.Count > 0)
				{
                    // This array holds only the OTHER descriptions, in the order they were found,
                    // so its indexes do not line up with `strDrugsAbusedCodes`. For example,
                    // entries Alcohol, Other, Other give a two-element array.
                    _mhssSuicideFormsRecord.strDrugsAbusedOtherText = new string[strExtraRecords.Count];

                    for (i = 0; i <= (strExtraRecords.Count - 1); i++)
					{
						_mhssSuicideFormsRecord.strDrugsAbusedOtherText[i] = strExtraRecords[i];
					}
				}

                // Methods of suicide, overdosed using drugs

                strExtraRecords.Clear();

                // Overdose substances follow the same code/text/OTHER pattern as the drugs
                // section. `strExtraRecords` was cleared just before this, so drug descriptions
                // are not carried over.
                _mhssSuicideFormsRecord.strMethodOverdosedCodes = null;
                _mhssSuicideFormsRecord.strMethodOverdosedText = null;

                if ((intVal = objFile.get_ValueCount("MethodOverdosed")) > 0)
                {
                    _mhssSuicideFormsRecord.strMethodOverdosedCodes = new string[intVal];
                    _mhssSuicideFormsRecord.strMethodOverdosedText = new string[intVal];

                    strIEN = objFile.get_IENS("MethodOverdosed");
                    // When the value count is positive but no IENs are returned, both overdose
                    // arrays stay allocated with every element null.
                    if (strIEN == null || strIEN.Trim() == "")
                    {
                        // An empty collection makes the loop below run zero times.
                        strContribFact = new StringCollection();
                    }
                    else
                    {
                        strContribFact = MSC.VC.Common.Utility.ParseData(strIEN, "^", CRLF, false);
                    }

                    for (i = 0; i <= (strContribFact.Count - 1); i++)
                    {
                        _mhssSuicideFormsRecord.strMethodOverdosedCodes[i] = objFile.get_Value("MethodOverdosed-P", strContribFact[i]);
                        _mhssSuicideFormsRecord.strMethodOverdosedText[i] = objFile.get_Value("MethodOverdosed", strContribFact[i]);

                        // Same five-character guard as in the drugs section before comparing the
                        // prefix.
                        if (_mhssSuicideFormsRecord.strMethodOverdosedText[i].Length >= 5)
                        {
                            if (_mhssSuicideFormsRecord.strMethodOverdosedText[i].Substring(0, 5).ToUpper() == "OTHER")
                            {
                                //store extra text for Other description
                                strExtraRecords.Add(objFile.get_Value("MethodOverdosedText", strContribFact[i]));
                            }
                        }
                    }
                }

				if(strExtraRecords.Count > 0)   
                {
                    // Sized to the number of OTHER overdose entries only, just like the drug OTHER
                    // array.
                    _mhssSuicideFormsRecord.strMethodOverdosedOtherText = new string[strExtraRecords.Count];

                    for (i = 0; i <= (strExtraRecords.Count - 1); i++)
					{
						_mhssSuicideFormsRecord.strMethodOverdosedOtherText[i] = strExtraRecords[i];
					}
				}

				// A new `FormIENs` is built on every successful load from the same top-level
				// community, disposition and provider fields read above.
				FormIENs = new FormIENsDefinition();

                FormIENs.CommunityIEN = objFile.get_Value("ActCommunity", null);
				FormIENs.DispositionIEN = objFile.get_Value("Disposition", null);
				FormIENs.ProviderIEN =  objFile.get_Value("Provider", null);

				return true;
			}
			catch (Exception ex)
			{
				MSC.VC.Common.Utility.ShowError(ex.Message);
				return false;
			}
			finally
			{
				// This runs after success and after failure. `objFile` can still be null if an
				// exception came before `CreateFileObject`. The `IsComObject` checks matter
				// because `Marshal.ReleaseComObject` throws for objects that are not COM objects.
				if (objFile != null)
					if (Marshal.IsComObject(objFile)) Marshal.ReleaseComObject(objFile);
				if (objCAServer != null)
					if (Marshal.IsComObject(objCAServer)) Marshal.ReleaseComObject(objCAServer);
			}
		}
	}
}
