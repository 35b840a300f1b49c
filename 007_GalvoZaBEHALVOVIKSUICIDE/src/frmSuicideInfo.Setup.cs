/*
 * Builds and fills a Windows Forms suicide-report form in ADD or EDIT mode. The constructor checks
 * the mode and stores the library and case number, then InitForm gets session, user and site
 * context. InitForm also sets up the choosers and list views, clears the controls, fills the combo
 * boxes from the code sets held by SuiLib and, in EDIT mode, calls DisplayIncident to map the
 * stored record onto the controls. Shared fields such as strOp, IEN, SuiLib, CRLF, blDisplaying
 * and blDataChanged carry state from one step to the next. Each method catches its own exceptions
 * and reports them through Utility.ShowError; the constructor and InitForm also close the form.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Forms;
using MSC.VC.Common;
using GalvoZa.BEH.MDAO.FORMS;

using CIA_CSS;
using CSS_User;
using CSS_Patient;
using CSS_Site;

using IHS_BEH_MDAO_FORMS;
using BEHSpellCheck;

namespace GalvoZa.BEH.ALVOVIK.SUICIDE
{
	/// <summary>
	/// Summary description for frmSuicideInfo.
	/// </summary>
	public partial class frmSuicideInfo : System.Windows.Forms.Form
	{
		#region Local/private variables
		private System.ComponentModel.IContainer components = null;
		private readonly MDAOFunctions _mdaoLib = new MDAOFunctions();
		/// <summary>
		/// Its Enabled value decides in InitForm whether the narrative spell-check button is shown.
		/// </summary>
		private BEHSpellCheck.SpellCheckClass SpellChecker = new BEHSpellCheck.SpellCheckClass(); 
		#endregion

		#region Constructor/destructor

		/// <summary>
		/// InitializeComponent runs first so every control exists before InitForm touches it. The
		/// mode is matched case-insensitively, so "add" or "Edit" also work, but strOp is always
		/// stored as upper-case "ADD" or "EDIT" because InitForm compares it exactly.
		/// </summary>
		public frmSuicideInfo(string operationAddEdit, string strIEN,ref SuicideLibrary sLib)
		{

			InitializeComponent();

			try
			{
				// Stored before InitForm because LoadCBOs and DisplayIncident read every code set
				// and code constant through SuiLib.
				this.SuiLib = sLib;
				switch(operationAddEdit.ToUpper())
				{
					case"ADD":
					{
						this.strOp = "ADD";
						this.Text = "Suicide Reporting Form - ADD";
						// A new report has no record number yet; DisplayIncident is only reached
						// in EDIT mode, where IEN must be set.
						this.IEN = null;
						break;
					}
					case"EDIT":
					{
						this.strOp = "EDIT";
						// EDIT needs a case number to load, so a null or empty strIEN throws here
						// and the form shows the message and closes.
						if (String.IsNullOrEmpty(strIEN))
						{
							throw new Exception("No case number passed");
						}
						this.Text = "Suicide Reporting Form - VIEW/EDIT";
						this.IEN = strIEN;
						break;
					}
					default:
					{
						// Any other mode string, for example "VIEW", is rejected the same way.
						throw new Exception("Invalid operation '" + operationAddEdit + "'.  Please pass 'ADD', or 'EDIT'.");
					}
				}

				this.InitForm();

			}
			catch(Exception exc)
			{
				Utility.ShowError(exc.Message);
				this.Close();
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Fetches the session from a new CSS_ServerClass and requires a positive SessionID. It
		/// then looks up the patient, user and site services by ProgID. User and site must come
		/// back with a positive Handle, but the patient service is not checked. Errors are shown
		/// here and are not rethrown, so InitForm carries on after a failure.
		/// </summary>
		private void SetContext()
		{
			try
			{
				this.eSession = new CSS_ServerClass().Session;
				if ((this.eSession == null) || (this.eSession.SessionID <= 0))
				{
					throw new Exception("Session not set!");
				}
				this.ePatient = this.eSession.FindServiceByProgID("CSS_Patient.Patient") as ICSS_Patient;

				this.eUser = this.eSession.FindServiceByProgID("CSS_User.User") as ICSS_User;
				if ((this.eUser == null) || (this.eUser.Handle <= 0))
				{
					throw new Exception("No user context");
				}
				this.eSite = this.eSession.FindServiceByProgID("CSS_Site.Site") as ICSS_Site;
				if ((this.eSite == null) || (this.eSite.Handle <= 0))
				{
					throw new Exception("No site context");
				}
			}
			catch(Exception exc)
			{
				Utility.ShowError(exc.Message);
			}
		}

		/// <summary>
		/// The order matters here. The context must exist before eUser is read. The list view
		/// columns must exist before any rows are added, and the combo boxes must be filled before
		/// DisplayIncident sets their Text. Save is first disabled and then enabled only for ADD
		/// through SetDataChanged, so an EDIT form opens with Save off.
		/// </summary>
		private void InitForm()
		{
			try
			{
				this.SetContext();
				// Carriage return plus line feed; GetCodes passes it to Utility.ParseData when
				// splitting records.
				this.CRLF = (Utility.ChrString(13) + Utility.ChrString(10));
				// The result of the security-key check decides whether the delete button is
				// enabled, both here and again after a record is displayed.
				this.UserHasDeleteKey = this.eUser.HasKey("APCDZ SUICIDE FORM DELETE");
				this.btnSpellCheckNarrative.Visible = SpellChecker.Enabled;

				this.SetDataSelectors();
				// MaxDate of today keeps the date of the act from being set in the future. The
				// control is given a valid value and then cleared, so it starts out blank.
				this.mdpDateOfAct.MaxDate = DateTime.Today.Date;
				this.mdpDateOfAct.DateValue = DateTime.Today.Date;
				this.mdpDateOfAct.ClearDate();
				this.InitStructs();
				this.isProviderIEN = false;
				this.isCommunityIEN = false;
				this.isDispositionIEN = false;
				// The patient footer is created with this form as its argument and added to the
				// form's controls.
				this._pf = new ctlALVOVIKPatientFooter(this);
				this.Controls.Add(this._pf);
				this.FormatLVs();
				ClearForm();
				this.LoadCBOs();
				if (this.strOp == "ADD")
				{
					// In ADD mode the provider defaults to the logged-in user, storing the user's
					// Handle as the provider IEN and today as the date of the act.
					this.cdsProvider.Text = this.eUser.Name;
					this.FormIENs.ProviderIEN = this.eUser.Handle.ToString();
					this.mdpDateOfAct.DateValue = DateTime.Today.Date;
				}

				if (this.strOp == "EDIT")
				{
					this.DisplayIncident();
				}

				this.btnSave.Enabled = false;

				if (this.UserHasDeleteKey)
				{
					this.EnableDeleteButton();
				}
				else
				{
					this.DisableDeleteButton();
				}

				// True only for ADD, so a new report can be saved at once while an edited one
				// starts unchanged.
				this.SetDataChanged(this.strOp == "ADD");
				this.blSaved = false;
			}
			catch(Exception exc)
			{
				Utility.ShowError(exc.Message);
				this.Close();
			}
		}

		/// <summary>
		/// Sets the community and provider choosers to their built-in lookup types and builds a
		/// generic lookup for dispositions. That lookup searches the "MHSS SUICIDE DISPOSITION
		/// TYPES" file through cross-reference "B" and returns two fields.
		/// </summary>
		private void SetDataSelectors()
		{
			try
			{
				//Set the MDAO searches
				this.cdsCommunity.dataDataType = MDAOFunctions.ChooserDataType.Community;
				this.cdsProvider.dataDataType = MDAOFunctions.ChooserDataType.Provider;

				frmMChooser.frmMChooserGenericChooserProperties_Structure searchInfo, dispInfo;
				dispInfo = new frmMChooser.frmMChooserGenericChooserProperties_Structure();
				dispInfo.FormTitle = "Dispositions";
				dispInfo.FilterText = "Enter Disposition";
				dispInfo.LabelTitle = "Disposition";
				dispInfo.FileInfo.FileName = "MHSS SUICIDE DISPOSITION TYPES";
				dispInfo.FileInfo.XRef = new string[1];
				// The remaining settings are written through searchInfo, which is the value handed
				// to the disposition chooser at the end.
				searchInfo = dispInfo;
				searchInfo.FileInfo.XRef[0] = "B";
				searchInfo.FileInfo.Screen = null;
				searchInfo.FileInfo.FieldCount = 2;
				// Every per-field array is sized from FieldCount, so indexes 0 and 1 are valid;
				// adding a field means raising FieldCount first.
				searchInfo.FileInfo.FieldIndex = new string[searchInfo.FileInfo.FieldCount];
				searchInfo.FileInfo.FieldLength = new int[searchInfo.FileInfo.FieldCount];
				searchInfo.FileInfo.FieldName = new string[searchInfo.FileInfo.FieldCount];
				searchInfo.FileInfo.ColumnTitle = new string[searchInfo.FileInfo.FieldCount];
				searchInfo.FileInfo.ColumnWidth = new int[searchInfo.FileInfo.FieldCount];
				searchInfo.FileInfo.FieldName[0] = "IEN";
				searchInfo.FileInfo.FieldIndex[0] = "IEN";
				searchInfo.FileInfo.FieldLength[0] = 6;
				searchInfo.FileInfo.ColumnTitle[0] = "IEN";
				// A width of 0 keeps the IEN column hidden while still carrying the record number;
				// only the .01 field is shown, 500 wide.
				searchInfo.FileInfo.ColumnWidth[0] = 0;
				searchInfo.FileInfo.FieldName[1] = "DISP";
				searchInfo.FileInfo.FieldIndex[1] = ".01";
				searchInfo.FileInfo.FieldLength[1] = 49;
				searchInfo.FileInfo.ColumnTitle[1] = "Disposition";
				searchInfo.FileInfo.ColumnWidth[1] = 500;
				this.cdsDisposition.dataGenericChooserInfo = searchInfo;
			}
			catch(Exception exc)
			{
				Utility.ShowError(exc.Message);
			}
		}

		/// <summary>
		/// Resets every text box, chooser, list view, check box, combo selection and the date to
		/// empty. DisplayIncident calls it before loading so no values are left over from an
		/// earlier record.
		/// </summary>
		private void ClearForm()
		{
			try
			{
				this.txtCaseNumber.Clear();
				this.txtCFOther.Clear();
				this.cdsCommunity.Clear();
				this.txtEduOther.Clear();
				this.txtMethodOther.Clear();
				this.txtNarrative.Clear();
				this.cdsProvider.Clear();
				this.txtActLocation.Clear();
				this.cdsDisposition.Clear();
				this.txtDisposition2.Clear();
				this.lvSASubstances.Items.Clear();
				this.lvODUsing.Items.Clear();

				// Passing true also clears the Unknown boxes, giving a fully blank state.
				this.UncheckAllCF(true);
				this.UncheckAllMethods(true);

				// An index of -1 leaves the combo with no item selected but keeps the loaded
				// items.
				this.cboEmploymentStatus.SelectedIndex = -1;
				this.cboEducation.SelectedIndex = -1;
				this.cboLocationOfAct.SelectedIndex = -1;
				this.cboPreviousAttempts.SelectedIndex = -1;
				this.cboRelationshipStatus.SelectedIndex = -1;
				this.cboSelfDestructiveAct.SelectedIndex = -1;
				this.cboLethality.SelectedIndex = -1;

				this.mdpDateOfAct.ClearDate();
			}
			catch(Exception exc)
			{
				Utility.ShowError(exc.Message);
			}
		}

		/// <summary>
		/// Clears every specific contributing-factor box. With uncheckUnknown false, the Unknown
		/// box keeps its current state.
		/// </summary>
		private void UncheckAllCF(bool uncheckUnknown)
		{
			try
			{
				if (uncheckUnknown)
				{
					this.chkCFUnknown.Checked = false;
				}

				this.chkCFDeathOfFriendOrRelative.Checked = false;
				this.chkCFDivorce.Checked = false;
				this.chkCFFinancial.Checked = false;
				this.chkCFLegal.Checked= false;
				this.chkCFMental.Checked = false;
				this.chkCFOccEduProblem.Checked = false;
				this.chkCFOther.Checked = false;
				this.chkCFPhysical.Checked = false;
				this.chkCFSubstanceAbuse.Checked = false;
				this.chkCFSuicideFriendOrRelative.Checked = false;
				this.chkCFVictimCurrent.Checked = false;
				this.chkCFVictimPast.Checked = false;
			}
			catch(Exception exc)
			{
				Utility.ShowError(exc.Message);
			}
		}
		
		/// <summary>
		/// Clears every specific method box. With uncheckUnknown false, the Unknown box keeps its
		/// current state.
		/// </summary>
		private void UncheckAllMethods(bool uncheckUnknown)
		{
			try
			{
				if (uncheckUnknown)
				{
					this.chkMethodUnknown.Checked = false;
				}

				this.chkMethodCarbonMonoxide.Checked = false;
				this.chkMethodGunshot.Checked = false;
				this.chkMethodHanging.Checked = false;
				this.chkMethodJumping.Checked = false;
				this.chkMethodMotorVehicle.Checked = false;
				this.chkMethodOther.Checked = false;
				this.chkMethodOverdose.Checked = false;
				this.chkMethodStabbing.Checked = false;
			}
			catch(Exception exc)
			{
				Utility.ShowError(exc.Message);
			}
		}

		/// <summary>
		/// Fills each combo box with the display values that Utility.GetCodeValueList returns for
		/// the matching SuiLib code set. A null list leaves that combo empty. Items are appended
		/// without clearing first, so a second call would add duplicate entries.
		/// </summary>
		private void LoadCBOs()
		{
			string sCode;

			try
			{
				//Load the code sets of the CBOs
				StringCollection cboValues = Utility.GetCodeValueList(this.SuiLib.SuicideCodeSets.EducationLevelCodes);
				if (cboValues != null)
				{
					foreach(string sValue in cboValues)
					{
						this.cboEducation.Items.Add(sValue);
					}
				}

				cboValues = Utility.GetCodeValueList(this.SuiLib.SuicideCodeSets.ActLocationCodes);
				if (cboValues != null)
				{
					foreach(string sValue in cboValues)
					{
						this.cboLocationOfAct.Items.Add(sValue);
					}
				}

				cboValues = Utility.GetCodeValueList(this.SuiLib.SuicideCodeSets.PreviousAttemptsCodes);
				if (cboValues != null)
				{
					foreach(string sValue in cboValues)
					{
						this.cboPreviousAttempts.Items.Add(sValue);
					}
				}

				cboValues = Utility.GetCodeValueList(this.SuiLib.SuicideCodeSets.RelationshipStatusCodes);
				if (cboValues != null)
				{
					foreach(string sValue in cboValues)
					{
						this.cboRelationshipStatus.Items.Add(sValue);
					}

				}

				cboValues = Utility.GetCodeValueList(this.SuiLib.SuicideCodeSets.ActCodes);
				if (cboValues != null)
				{
					foreach(string sValue in cboValues)
					{
						sCode = sValue;
						// Leaves out the display values that the act code set maps to codes "ASH"
						// and "CSH"; every other act value is added.
						if ((sCode != Utility.GetCodeValue(this.SuiLib.SuicideCodeSets.ActCodes, "ASH")) && (sCode != Utility.GetCodeValue(this.SuiLib.SuicideCodeSets.ActCodes, "CSH")))
						{
							this.cboSelfDestructiveAct.Items.Add(sValue);
						}
					}
				}

				cboValues = Utility.GetCodeValueList(this.SuiLib.SuicideCodeSets.EmploymentStatusCodes);
				if (cboValues != null)
				{
					foreach(string sValue in cboValues)
					{
						this.cboEmploymentStatus.Items.Add(sValue);
					}
				}

				cboValues = Utility.GetCodeValueList(this.SuiLib.SuicideCodeSets.LethalityCodes);
				if (cboValues != null)
				{
					foreach(string sValue in cboValues)
					{
						this.cboLethality.Items.Add(sValue);
					}
				}
			}
			catch(Exception exc)
			{
				Utility.ShowError(exc.Message);
			}
		}
		#region GetCode
		/// <summary>
		/// Splits rawData into records on recordDelimiter, splits each record on fieldDelimiter and
		/// returns the second field of each. For example, the records "1^A" and "2^B" split on "^"
		/// give { "A", "B" }. A record with fewer than two fields throws on fieldList[1]; the error
		/// is shown and null is returned, so callers must handle null.
		/// </summary>
		private string[] GetCodes(string rawData, string recordDelimiter, string fieldDelimiter) 
		{
			try
			{
				StringCollection recordList;
				StringCollection fieldList;
				string[] codeArray;

				//Split the string up into its values
				recordList = Utility.ParseData(rawData, recordDelimiter, this.CRLF, false);

				//Allocate an array for the code values
				codeArray = new string[recordList.Count];

				// Runs once per record, so an empty record list yields an empty array rather than
				// null.
				for(int i=0; i<=recordList.Count-1; i++)
				{
					//Again, split up the string into its data parts
					fieldList = Utility.ParseData(recordList[i], fieldDelimiter, this.CRLF, false);

					//Assign the 2nd data element (ie the code) to the output
					codeArray[i] = fieldList[1];
				}

				return codeArray;
			}
			catch(Exception exc)
			{
				Utility.ShowError(exc.Message);
				return null;
			}
		}
		#endregion
		/// <summary>
		/// ListView.Clear removes both the columns and the items, then each list gets the same
		/// six-column layout. That layout is a hidden array index, a hidden IEN, a visible 200-wide
		/// name, a hidden AED, a hidden method or drug IEN, and a visible other-text column with a
		/// blank header. DisplayIncident adds sub-items in exactly this order.
		/// </summary>
		private void FormatLVs()
		{
			try
			{
				this.lvODUsing.Clear();
				this.lvODUsing.Columns.Add("ArrayIndex", 0, HorizontalAlignment.Left);
				this.lvODUsing.Columns.Add("IEN", 0, HorizontalAlignment.Left);
				this.lvODUsing.Columns.Add("Substance Name", 200, HorizontalAlignment.Left);
				this.lvODUsing.Columns.Add("AED", 0, HorizontalAlignment.Left);
				this.lvODUsing.Columns.Add("MethodIEN", 0, HorizontalAlignment.Left);
				this.lvODUsing.Columns.Add("", 200, HorizontalAlignment.Left);

				this.lvSASubstances.Clear();
				this.lvSASubstances.Columns.Add("ArrayIndex", 0, HorizontalAlignment.Left);
				this.lvSASubstances.Columns.Add("IEN", 0, HorizontalAlignment.Left);
				this.lvSASubstances.Columns.Add("Substance Name", 200, HorizontalAlignment.Left);
				this.lvSASubstances.Columns.Add("AED", 0, HorizontalAlignment.Left);
				this.lvSASubstances.Columns.Add("DrugIEN", 0, HorizontalAlignment.Left);
				this.lvSASubstances.Columns.Add("", 200, HorizontalAlignment.Left);
			}
			catch(Exception exc)
			{
				Utility.ShowError(exc.Message);
			}
		}

		/// <summary>
		/// Loads the record for IEN through GetExistingRecord into _mhssSuicideFormsRecord and
		/// copies it onto the form. Coded fields go through Utility.GetCodeValue to become the
		/// display text set on the combos. A null field leaves the control as ClearForm left it.
		/// </summary>
		private void DisplayIncident()
		{
			try
			{
				if ((this.IEN == null) || (this.IEN.Trim() == ""))
				{
					throw new Exception("IEN is not set");
				}

				ClearForm();

				//Load the data into the global var
				if (!this.GetExistingRecord())
				{
					throw new Exception("No data returned for IEN " + this.IEN);
				}
				// blDisplaying stays true while the controls are being filled and is reset on both
				// the success and the error path.
				this.blDisplaying = true;

				//Display the data
				if (this._mhssSuicideFormsRecord.strLocalCaseNumber != null)
				{
					this.txtCaseNumber.Text = this._mhssSuicideFormsRecord.strLocalCaseNumber;
				
				}

				if (this._mhssSuicideFormsRecord.strProvider != null)
				{
					this.cdsProvider.Text = this._mhssSuicideFormsRecord.strProvider;
				}

				if (this._mhssSuicideFormsRecord.strActCommunity != null)
				{
					this.cdsCommunity.Text = this._mhssSuicideFormsRecord.strActCommunity; 
				}

				if (this._mhssSuicideFormsRecord.strDateOfAct != null)
				{
					// The stored date string is turned into a DateTime by
					// DateFunctions.FMDateStrToDate before it is shown.
					this.mdpDateOfAct.DateValue = DateFunctions.FMDateStrToDate(this._mhssSuicideFormsRecord.strDateOfAct);
				}

				if (this._mhssSuicideFormsRecord.strRelationshipStatusCode != null)
				{
					this.cboRelationshipStatus.Text = Utility.GetCodeValue(this.SuiLib.SuicideCodeSets.RelationshipStatusCodes, this._mhssSuicideFormsRecord.strRelationshipStatusCode);
				}

				if (this._mhssSuicideFormsRecord.strEmployedCode!= null)
				{
					this.cboEmploymentStatus.Text = Utility.GetCodeValue(this.SuiLib.SuicideCodeSets.EmploymentStatusCodes, this._mhssSuicideFormsRecord.strEmployedCode);
				}

				if (this._mhssSuicideFormsRecord.strEducationCode != null)
				{
					this.cboEducation.Text = Utility.GetCodeValue(this.SuiLib.SuicideCodeSets.EducationLevelCodes, this._mhssSuicideFormsRecord.strEducationCode);
				}

				if (this._mhssSuicideFormsRecord.strHighestGradeCompleted != null)
				{
					this.txtEduOther.Text = this._mhssSuicideFormsRecord.strHighestGradeCompleted;
				}

				if (this._mhssSuicideFormsRecord.strActCode != null)
				{
					this.cboSelfDestructiveAct.Text = Utility.GetCodeValue(this.SuiLib.SuicideCodeSets.ActCodes, this._mhssSuicideFormsRecord.strActCode);
				}

				if (this._mhssSuicideFormsRecord.strLocationOfActCode != null)
				{
					this.cboLocationOfAct.Text = Utility.GetCodeValue(this.SuiLib.SuicideCodeSets.ActLocationCodes, this._mhssSuicideFormsRecord.strLocationOfActCode);
				}

				if (this._mhssSuicideFormsRecord.strLocationIfOther != null)
				{
					this.txtActLocation.Text = this._mhssSuicideFormsRecord.strLocationIfOther;
				}

				if (this._mhssSuicideFormsRecord.strPreviousAttemptsCode != null)
				{
					this.cboPreviousAttempts.Text = Utility.GetCodeValue(this.SuiLib.SuicideCodeSets.PreviousAttemptsCodes, this._mhssSuicideFormsRecord.strPreviousAttemptsCode);
				}

				if (this._mhssSuicideFormsRecord.strLethalityCode!= null)
				{
					this.cboLethality.Text = Utility.GetCodeValue(this.SuiLib.SuicideCodeSets.LethalityCodes, this._mhssSuicideFormsRecord.strLethalityCode);
				}

				if (this._mhssSuicideFormsRecord.strDisposition != null)
				{
					this.cdsDisposition.Text = this._mhssSuicideFormsRecord.strDisposition;
					// The match is trimmed and case-insensitive, so " other " also shows the
					// other-disposition box. Any other value hides the box and makes it read-only.
					if (this.cdsDisposition.Text.ToUpper().Trim() == "OTHER")
					{
						this.lblOtherDisposition.Visible = true;
						this.txtDisposition2.Enabled = true;
						this.txtDisposition2.Visible = true;
						this.txtDisposition2.ReadOnly = false;
					}
					else
					{
						this.lblOtherDisposition.Visible = false;
						this.txtDisposition2.Enabled = false;
						this.txtDisposition2.Visible = false;
						this.txtDisposition2.ReadOnly = true;
					}
				}

				if (this._mhssSuicideFormsRecord.strDispositionIfOther != null)
				{
					this.txtDisposition2.Text = this._mhssSuicideFormsRecord.strDispositionIfOther;
				}
	
				if (this._mhssSuicideFormsRecord.strNarrative != null)
				{
					this.txtNarrative.Text = this._mhssSuicideFormsRecord.strNarrative;
				}

				// GetUpperBound(0) >= 0 means the array holds at least one code.
				if ((this._mhssSuicideFormsRecord.strMethodsCodes != null) && (this._mhssSuicideFormsRecord.strMethodsCodes.GetUpperBound(0) >= 0))
				{
					// Counts only the overdose rows whose text starts with "OTHER", so the nth
					// such row takes strMethodOverdosedOtherText[n]. For example, the texts {
					// "Aspirin", "Other pill", "OTHER x" } give the second and third rows other
					// texts [0] and [1].
					int iOverdoseIndex = 0;

					// Each code is tested against every method constant with no else, so a code
					// that matches none of them is ignored.
					foreach(string cCode in this._mhssSuicideFormsRecord.strMethodsCodes)
					{
						if (cCode == this.SuiLib.SuicideMethods.CarbonMonoxide)
						{
							this.chkMethodCarbonMonoxide.Checked = true;
						}
						if (cCode == this.SuiLib.SuicideMethods.Gunshot)
						{
							this.chkMethodGunshot.Checked = true;
						}
						if (cCode == this.SuiLib.SuicideMethods.Hanging)
						{
							this.chkMethodHanging.Checked = true;
						}
						if (cCode == this.SuiLib.SuicideMethods.Jumping)
						{
							this.chkMethodJumping.Checked = true;
						}
						if (cCode == this.SuiLib.SuicideMethods.MotorVehicle)
						{
							this.chkMethodMotorVehicle.Checked = true;
						}
						if (cCode == this.SuiLib.SuicideMethods.Other)
						{
							this.chkMethodOther.Checked = true;
							this.txtMethodOther.ReadOnly = false;
							this.txtMethodOther.Text = this._mhssSuicideFormsRecord.strMethodIfOther;
						}
						if (cCode == this.SuiLib.SuicideMethods.Overdose)
						{
							this.chkMethodOverdose.Checked = true;
							this.grpOD.Enabled = true;
							if ((this._mhssSuicideFormsRecord.strMethodOverdosedText != null) && (this._mhssSuicideFormsRecord.strMethodOverdosedText.GetUpperBound(0) >= 0))
							{
								for(int i=0; i<=this._mhssSuicideFormsRecord.strMethodOverdosedText.GetUpperBound(0); i++)
								{
									// Each row follows the FormatLVs column order: index, code,
									// text, blank AED, the code again and the other text.
									// strMethodOverdosedCodes is read with the same index i as the
									// text array.
									ListViewItem lvItem = this.lvODUsing.Items.Add(i.ToString());
									lvItem.SubItems.Add(this._mhssSuicideFormsRecord.strMethodOverdosedCodes[i]);
									lvItem.SubItems.Add(this._mhssSuicideFormsRecord.strMethodOverdosedText[i]);
									lvItem.SubItems.Add("");
									lvItem.SubItems.Add(this._mhssSuicideFormsRecord.strMethodOverdosedCodes[i]);
									// The length check keeps Substring(0, 5) from throwing on
									// texts shorter than five characters.
									if ((this._mhssSuicideFormsRecord.strMethodOverdosedText[i].Length >= 5) && (this._mhssSuicideFormsRecord.strMethodOverdosedText[i].Substring(0, 5).ToUpper() == "OTHER"))
									{
										lvItem.SubItems.Add(this._mhssSuicideFormsRecord.strMethodOverdosedOtherText[iOverdoseIndex]);
										iOverdoseIndex++;
									}
									else
									{
										lvItem.SubItems.Add("");
									}


								}
							}
						}
						if (cCode == this.SuiLib.SuicideMethods.StabbingLaceration)
						{
							this.chkMethodStabbing.Checked = true;
						}
						if (cCode == this.SuiLib.SuicideMethods.Unknown)
						{
							this.chkMethodUnknown.Checked = true;
						}
					}

				}

				if (this._mhssSuicideFormsRecord.strSubstanceUse != null)
				{
					// "1" checks None, and "U" checks Unknown. "2" checks alcohol and drugs and
					// lists the substances only when at least one drug code exists; otherwise
					// nothing is checked. Any other value leaves every substance box unchecked.
					switch(this._mhssSuicideFormsRecord.strSubstanceUse)
					{
						case "1":
						{
							this.chkSANone.Checked = true;
							break;
						}
						case "2":
						{
							if ((this._mhssSuicideFormsRecord.strDrugsAbusedCodes != null) && (this._mhssSuicideFormsRecord.strDrugsAbusedCodes.GetUpperBound(0) >= 0))
							{
								// Counts only the "OTHER" rows, pairing them in order with
								// strDrugsAbusedOtherText, just as the overdose list does.
								int iOtherIndex = 0;
								this.grpSubstanceUse.Enabled = true;
								this.chkSAAlcoholAndDrugs.Checked = true;
								for (int i=0; i<=this._mhssSuicideFormsRecord.strDrugsAbusedCodes.GetUpperBound(0); i++)
								{
									ListViewItem lvItem = this.lvSASubstances.Items.Add(i.ToString());
									lvItem.SubItems.Add(this._mhssSuicideFormsRecord.strDrugsAbusedCodes[i]);
									lvItem.SubItems.Add(this._mhssSuicideFormsRecord.strDrugsAbusedText[i]);
									lvItem.SubItems.Add("");
									lvItem.SubItems.Add(this._mhssSuicideFormsRecord.strDrugsAbusedCodes[i]);
									if ((this._mhssSuicideFormsRecord.strDrugsAbusedText[i].Length >=5 ) && (this._mhssSuicideFormsRecord.strDrugsAbusedText[i].Substring(0, 5).ToUpper() == "OTHER"))
									{
										lvItem.SubItems.Add(this._mhssSuicideFormsRecord.strDrugsAbusedOtherText[iOtherIndex]);
										iOtherIndex++;
									}
									else
									{
										lvItem.SubItems.Add("");
									}
								}
							}
							break;
						}
						case "U":
						{	
							this.chkSAUnknown.Checked = true;
							break;
						}
					}
				}

				if ((this._mhssSuicideFormsRecord.strContributingFactorsCodes != null) && (this._mhssSuicideFormsRecord.strContributingFactorsCodes.GetUpperBound(0) >= 0))
				{
					// Each code is compared with every contributing-factor constant, so one code
					// can check only the boxes whose constant it equals.
					foreach(string cCode in this._mhssSuicideFormsRecord.strContributingFactorsCodes)
					{
						if (cCode == this.SuiLib.SuicideContributingFactors.DeathOfFriendOrRelative)
						{
							this.chkCFDeathOfFriendOrRelative.Checked = true;
						}
						if (cCode == this.SuiLib.SuicideContributingFactors.DivorceSeparationBreakupOfRelationship)
						{
							this.chkCFDivorce.Checked = true;
						}
						if (cCode == this.SuiLib.SuicideContributingFactors.FinancialStress)
						{
							this.chkCFFinancial.Checked = true;
						}
						if (cCode == this.SuiLib.SuicideContributingFactors.HistoryOfMentalIllness)
						{
							this.chkCFMental.Checked = true;
						}
						if (cCode == this.SuiLib.SuicideContributingFactors.HistoryOfPhysicalIllness)
						{
							this.chkCFPhysical.Checked = true;
						}
						if (cCode == this.SuiLib.SuicideContributingFactors.HistoryOfSubstanceAbuseDependence)
						{
							this.chkCFSubstanceAbuse.Checked = true;
						}
						if (cCode == this.SuiLib.SuicideContributingFactors.Legal)
						{
							this.chkCFLegal.Checked = true;
						}
						if (cCode == this.SuiLib.SuicideContributingFactors.OccupationalEducationalProblem)
						{
							this.chkCFOccEduProblem.Checked = true;
						}
						if (cCode == this.SuiLib.SuicideContributingFactors.Other)
						{
							this.chkCFOther.Checked = true;
							this.txtCFOther.ReadOnly = false;
							this.txtCFOther.Text= this._mhssSuicideFormsRecord.strContribFactorIfOther;
						}
						if (cCode == this.SuiLib.SuicideContributingFactors.SuicideOfFriendOrRelative)
						{
							this.chkCFSuicideFriendOrRelative.Checked = true;
						}
						if (cCode == this.SuiLib.SuicideContributingFactors.Unknown)
						{
							this.chkCFUnknown.Checked = true;
						}
						if (cCode == this.SuiLib.SuicideContributingFactors.VictimOfAbuseCurrent)
						{
							this.chkCFVictimCurrent.Checked = true;
						}
						if (cCode == this.SuiLib.SuicideContributingFactors.VictimOfAbusePast)
						{
							this.chkCFVictimPast.Checked = true;
						}
					}
				}

				// The delete button state is worked out again from the key check after the record
				// is loaded.
				if (this.UserHasDeleteKey)
				{
					this.EnableDeleteButton();
				}
				else
				{
					this.DisableDeleteButton();
				}

				// Printing is turned on only after the record has loaded without error.
				this.btnPrint.Enabled = true;

				this.blDisplaying = false;
				
			}
			catch(Exception exc)
			{
				Utility.ShowError(exc.Message);
				// Reset here as well so an error partway through loading does not leave the form
				// marked as displaying.
				this.blDisplaying = false;
			}
		}
		/// <summary>
		/// Keeps blDataChanged and the Save button in step; passing false both clears the flag and
		/// disables Save.
		/// </summary>
		private void SetDataChanged(bool dataChanged)
		{
			try
			{
				this.blDataChanged = dataChanged;
				this.btnSave.Enabled = this.blDataChanged;
			}
			catch(Exception exc)
			{
				Utility.ShowError(exc.Message);
			}

		}
		#endregion
	}
}
