/*
 * Saves a suicide-event form. LoadOutputRecord copies the dialog's controls into
 * _newMhssSuicideFormsRecord. UpdateRecord then writes that record to the MHSS SUICIDE FORMS file
 * through an IHSCMDAOLib server connection, so the load step has to run first. The shared strOp
 * field picks the path: "ADD" creates an entry whose case number GenerateCaseNumber builds from
 * the site's ASUFAC code, the date of act and the patient handle, while "EDIT" reuses the stored
 * form IEN and case number and checks that the server copy still carries that number.
 * Multiple-valued answers (methods, overdose agents, contributing factors, substances) become
 * numbered sub-entries, and on EDIT the old method entries are deleted first. Each method catches
 * its own exceptions, shows the message with Utility.ShowError and reports failure through its
 * return value (false, null or an empty string).
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using DAO;
using IHSCMDAOLib;
using MSC.VC.Common;
using MSC.VC.Exceptions;
using SPT;
using SPTVB;

namespace GalvoZa.BEH.ALVOVIK.SUICIDE
{
    public partial class frmSuicideInfo : System.Windows.Forms.Form
    {
        /// <summary>
        /// Fills _newMhssSuicideFormsRecord from the current control values, replacing whatever
        /// instance the field held before. It returns true when every step completes; on any
        /// exception it shows the message and returns false, leaving the partly filled record in
        /// the field.
        /// </summary>
        private bool LoadOutputRecord()
        {
            // Scratch list for the "other" free texts of the drug and overdose lists. It is
            // cleared before each of the two uses so their entries never mix.
            StringCollection slValues = new StringCollection();

            try
            {
                _newMhssSuicideFormsRecord = new SuicideLibrary.MHSS_SUICIDE_FORMS_DataFields_Definition();

                // Only "ADD" and "EDIT" are accepted; any other value of strOp aborts the load
                // before a single control is read.
                switch(strOp)
                {
                    case "ADD":
                        // A new form has no IEN yet. Its case number is generated here, and
                        // GenerateCaseNumber returns null after showing its own message when it
                        // fails, so a failed generation shows that message and then this
                        // exception's message.
                        _newMhssSuicideFormsRecord.strSuicideFormIEN = null;
                        _newMhssSuicideFormsRecord.strCaseNumber = GenerateCaseNumber();
                        if ((_newMhssSuicideFormsRecord.strCaseNumber == null) || (_newMhssSuicideFormsRecord.strCaseNumber.Trim() == ""))
                        {
                            throw new DataException("Cannot continue due to case number not being generated");
                        }
                        break;
                    case "EDIT":
                        // An edit keeps the identity of the loaded record: the IEN and case number
                        // come from _mhssSuicideFormsRecord, never from the controls.
                        _newMhssSuicideFormsRecord.strSuicideFormIEN = _mhssSuicideFormsRecord.strSuicideFormIEN;
                        _newMhssSuicideFormsRecord.strCaseNumber     = _mhssSuicideFormsRecord.strCaseNumber;
                        break;
                    default:
                        throw new DataException("strOp (" + strOp + ") is invalid");
                }

                // Utility.GetCode maps the combo box's display text to the code of the named code
                // set; the same pattern is used for every coded field below.
                _newMhssSuicideFormsRecord.strActCode              = Utility.GetCode(SuiLib.SuicideCodeSets.ActCodes                    , cboSelfDestructiveAct.Text);
                _newMhssSuicideFormsRecord.strActCommunity         = cdsCommunity.Text;
                _newMhssSuicideFormsRecord.strContribFactorIfOther = txtCFOther.Text;
                // Only a new form gets today's date in FileMan format; an edit carries over the
                // creation date of the loaded record.
                _newMhssSuicideFormsRecord.strDateCreated           = (strOp == "ADD" ? DateFunctions.DateToFMDateStr(System.DateTime.Today) : _mhssSuicideFormsRecord.strDateCreated);
                _newMhssSuicideFormsRecord.strDateOfAct            = DateFunctions.DateToFMDateStr(mdpDateOfAct.DateValue);
                _newMhssSuicideFormsRecord.strDisposition          = cdsDisposition.Text;
                _newMhssSuicideFormsRecord.strDispositionIfOther   = txtDisposition2.Text;
                _newMhssSuicideFormsRecord.strEducationCode        = Utility.GetCode(SuiLib.SuicideCodeSets.EducationLevelCodes         , cboEducation.Text);
                _newMhssSuicideFormsRecord.strEmployedCode         = Utility.GetCode(SuiLib.SuicideCodeSets.EmploymentStatusCodes       , cboEmploymentStatus.Text);
                _newMhssSuicideFormsRecord.strHighestGradeCompleted = txtEduOther.Text;
                _newMhssSuicideFormsRecord.strLethalityCode        = Utility.GetCode(SuiLib.SuicideCodeSets.LethalityCodes              , cboLethality.Text);
                _newMhssSuicideFormsRecord.strLocalCaseNumber      = txtCaseNumber.Text;
                _newMhssSuicideFormsRecord.strLocationIfOther      = txtActLocation.Text;
                _newMhssSuicideFormsRecord.strLocationOfActCode    = Utility.GetCode(SuiLib.SuicideCodeSets.ActLocationCodes            , cboLocationOfAct.Text);
                _newMhssSuicideFormsRecord.strMethodIfOther        = txtMethodOther.Text;
                _newMhssSuicideFormsRecord.strNarrative            = txtNarrative.Text;
                // The patient name comes from the ePatient context object rather than from a
                // control on the form.
                _newMhssSuicideFormsRecord.strPatientName          = ePatient.Name;
                _newMhssSuicideFormsRecord.strPreviousAttemptsCode = Utility.GetCode(SuiLib.SuicideCodeSets.PreviousAttemptsCodes     , cboPreviousAttempts.Text);
                _newMhssSuicideFormsRecord.strProvider             = cdsProvider.Text;
                // Always null here, so UpdateRecord never sets RelationIfOther for forms saved
                // through this path.
                _newMhssSuicideFormsRecord.strRelationIfOther      = null;
                _newMhssSuicideFormsRecord.strRelationshipStatusCode = Utility.GetCode(SuiLib.SuicideCodeSets.RelationshipStatusCodes   , cboRelationshipStatus.Text);

                // The three substance-use boxes are tested in this order and each one overwrites
                // the value, so when several are checked the last one wins: Unknown ("U") over
                // alcohol and drugs ("2") over none ("1"). With none checked the field stays null
                // and UpdateRecord skips SubstanceUse.
                if (chkSANone.Checked == true)
                {
                    _newMhssSuicideFormsRecord.strSubstanceUse = "1";
                }

                if (chkSAAlcoholAndDrugs.Checked == true)
                {
                    _newMhssSuicideFormsRecord.strSubstanceUse = "2";
                }

                if (chkSAUnknown.Checked == true)
                {
                    _newMhssSuicideFormsRecord.strSubstanceUse = "U";
                }

                // The array is sized by GetMethodCount, and each checked box below fills the next
                // slot in this fixed order. That count has to equal the number of boxes checked
                // here, or the index runs past the end or leaves null slots. With no method
                // counted, strMethodsCodes stays null.
                int intMethodCount = GetMethodCount();
                if (intMethodCount > 0)
                {
                    int intIndex = 0;
                    // Example: with Gunshot and Overdose checked the count is 2 and the array ends
                    // as { Gunshot, Overdose }, since Gunshot is tested first.
                    _newMhssSuicideFormsRecord.strMethodsCodes = new string[intMethodCount];

                    if (chkMethodCarbonMonoxide.Checked == true)
                    {
                        _newMhssSuicideFormsRecord.strMethodsCodes[intIndex] = SuiLib.SuicideMethods.CarbonMonoxide;
                        intIndex++;
                    }

                    if (chkMethodGunshot.Checked == true)
                    {
                        _newMhssSuicideFormsRecord.strMethodsCodes[intIndex] = SuiLib.SuicideMethods.Gunshot;
                        intIndex++;
                    }

                    if (chkMethodHanging.Checked == true)
                    {
                        _newMhssSuicideFormsRecord.strMethodsCodes[intIndex] = SuiLib.SuicideMethods.Hanging;
                        intIndex++;
                    }

                    if (chkMethodJumping.Checked == true)
                    {
                        _newMhssSuicideFormsRecord.strMethodsCodes[intIndex] = SuiLib.SuicideMethods.Jumping;
                        intIndex++;
                    }

                    if (chkMethodMotorVehicle.Checked == true)
                    {
                        _newMhssSuicideFormsRecord.strMethodsCodes[intIndex] = SuiLib.SuicideMethods.MotorVehicle;
                        intIndex++;
                    }

                    // Checking Other also copies the free-text method, which UpdateRecord later
                    // stores on the Other sub-entry itself.
                    if (chkMethodOther.Checked == true)
                    {
                        _newMhssSuicideFormsRecord.strMethodsCodes[intIndex] = SuiLib.SuicideMethods.Other;
                        _newMhssSuicideFormsRecord.strMethodIfOther          = txtMethodOther.Text;
                        intIndex++;
                    }

                    if (chkMethodOverdose.Checked == true)
                    {
                        _newMhssSuicideFormsRecord.strMethodsCodes[intIndex] = SuiLib.SuicideMethods.Overdose;
                        intIndex++;
                    }

                    if (chkMethodStabbing.Checked == true)
                    {
                        _newMhssSuicideFormsRecord.strMethodsCodes[intIndex] = SuiLib.SuicideMethods.StabbingLaceration;
                        intIndex++;
                    }

                    if (chkMethodUnknown.Checked == true)
                    {
                        _newMhssSuicideFormsRecord.strMethodsCodes[intIndex] = SuiLib.SuicideMethods.Unknown;
                        intIndex++;
                    }
                }

                // Contributing factors follow the same pattern: GetCFCount sizes the array and the
                // checked boxes fill it in this order. With no factor counted the array stays
                // null.
                int intContributingFactors = GetCFCount();
                if (intContributingFactors > 0)
                {
                    int intIndex = 0;
                    _newMhssSuicideFormsRecord.strContributingFactorsCodes = new string[intContributingFactors];

                    if (chkCFDeathOfFriendOrRelative.Checked == true)
                    {
                        _newMhssSuicideFormsRecord.strContributingFactorsCodes[intIndex] = SuiLib.SuicideContributingFactors.DeathOfFriendOrRelative;
                        intIndex++;
                    }

                    if (chkCFDivorce.Checked == true)
                    {
                        _newMhssSuicideFormsRecord.strContributingFactorsCodes[intIndex] = SuiLib.SuicideContributingFactors.DivorceSeparationBreakupOfRelationship;
                        intIndex++;
                    }

                    if (chkCFFinancial.Checked == true)
                    {
                        _newMhssSuicideFormsRecord.strContributingFactorsCodes[intIndex] = SuiLib.SuicideContributingFactors.FinancialStress;
                        intIndex++;
                    }

                    if (chkCFLegal.Checked == true)
                    {
                        _newMhssSuicideFormsRecord.strContributingFactorsCodes[intIndex] = SuiLib.SuicideContributingFactors.Legal;
                        intIndex++;
                    }

                    if (chkCFMental.Checked == true)
                    {
                        _newMhssSuicideFormsRecord.strContributingFactorsCodes[intIndex] = SuiLib.SuicideContributingFactors.HistoryOfMentalIllness;
                        intIndex++;
                    }

                    if (chkCFOccEduProblem.Checked == true)
                    {
                        _newMhssSuicideFormsRecord.strContributingFactorsCodes[intIndex] = SuiLib.SuicideContributingFactors.OccupationalEducationalProblem;
                        intIndex++;
                    }

                    // As with methods, Other also copies its free text so UpdateRecord can store
                    // it beside the Other factor entry.
                    if (chkCFOther.Checked == true)
                    {
                        _newMhssSuicideFormsRecord.strContributingFactorsCodes[intIndex] = SuiLib.SuicideContributingFactors.Other;
                        _newMhssSuicideFormsRecord.strContribFactorIfOther = txtCFOther.Text;
                        intIndex++;
                    }

                    if (chkCFPhysical.Checked == true)
                    {
                        _newMhssSuicideFormsRecord.strContributingFactorsCodes[intIndex] = SuiLib.SuicideContributingFactors.HistoryOfPhysicalIllness;
                        intIndex++;
                    }

                    if (chkCFSubstanceAbuse.Checked == true)
                    {
                        _newMhssSuicideFormsRecord.strContributingFactorsCodes[intIndex] = SuiLib.SuicideContributingFactors.HistoryOfSubstanceAbuseDependence;
                        intIndex++;
                    }

                    if (chkCFSuicideFriendOrRelative.Checked == true)
                    {
                        _newMhssSuicideFormsRecord.strContributingFactorsCodes[intIndex] = SuiLib.SuicideContributingFactors.SuicideOfFriendOrRelative;
                        intIndex++;
                    }

                    if (chkCFUnknown.Checked == true)
                    {
                        _newMhssSuicideFormsRecord.strContributingFactorsCodes[intIndex] = SuiLib.SuicideContributingFactors.Unknown;
                        intIndex++;
                    }

                    if (chkCFVictimCurrent.Checked == true)
                    {
                        _newMhssSuicideFormsRecord.strContributingFactorsCodes[intIndex] = SuiLib.SuicideContributingFactors.VictimOfAbuseCurrent;
                        intIndex++;
                    }

                    if (chkCFVictimPast.Checked == true)
                    {
                        _newMhssSuicideFormsRecord.strContributingFactorsCodes[intIndex] = SuiLib.SuicideContributingFactors.VictimOfAbusePast;
                        intIndex++;
                    }
                }

                // Drug rows are read only when the alcohol-and-drugs box is checked and the list
                // has rows; otherwise the three drug arrays stay null. Column 1 of a row holds the
                // code and column 2 the display text.
                slValues.Clear();
                if ((chkSAAlcoholAndDrugs.Checked == true) && (lvSASubstances.Items.Count > 0))
                {
                    // Both arrays are sized to the row count, so slot i of the code array and of
                    // the text array always describe the same list row.
                    _newMhssSuicideFormsRecord.strDrugsAbusedCodes = new string[lvSASubstances.Items.Count];
                    _newMhssSuicideFormsRecord.strDrugsAbusedText = new string[lvSASubstances.Items.Count];

                    for (int i = 0; i <= (lvSASubstances.Items.Count - 1); i++)
                    {
                        _newMhssSuicideFormsRecord.strDrugsAbusedCodes[i] = lvSASubstances.Items[i].SubItems[1].Text;
                        _newMhssSuicideFormsRecord.strDrugsAbusedText[i] = lvSASubstances.Items[i].SubItems[2].Text;
                        // A row counts as "other" when its text starts with "OTHER" in any letter
                        // case, such as "Other - see note". Such a row adds its column-5 text to
                        // slValues. The length test keeps Substring from throwing on names shorter
                        // than five characters.
                        if ((_newMhssSuicideFormsRecord.strDrugsAbusedText[i].Length >= 5) && (_newMhssSuicideFormsRecord.strDrugsAbusedText[i].Substring(0, 5).ToUpper() == "OTHER"))
                        {
                            slValues.Add(lvSASubstances.Items[i].SubItems[5].Text);
                        }
                    }

                    if (slValues.Count > 0)
                    {
                        // The other-text array holds only the "other" rows, in row order. For
                        // example, rows "Alcohol", "Other", "other stim" give two entries, one for
                        // row 2 and one for row 3; UpdateRecord's running index relies on that
                        // order.
                        _newMhssSuicideFormsRecord.strDrugsAbusedOtherText = new string[slValues.Count];

                        for (int i = 0; i <= (slValues.Count - 1); i++)
                        {
                            _newMhssSuicideFormsRecord.strDrugsAbusedOtherText[i] = slValues[i];
                        }
                    }
                }

                slValues.Clear();
                // Overdose agents use the same column layout and the same "OTHER" test, read only
                // when the overdose method is checked and the list has rows.
                if ((chkMethodOverdose.Checked == true) && (lvODUsing.Items.Count > 0))
                {
                    _newMhssSuicideFormsRecord.strMethodOverdosedCodes = new string[lvODUsing.Items.Count];
                    _newMhssSuicideFormsRecord.strMethodOverdosedText = new string[lvODUsing.Items.Count];

                    for (int i = 0; i <= (lvODUsing.Items.Count - 1); i++)
                    {
                        _newMhssSuicideFormsRecord.strMethodOverdosedCodes[i] = lvODUsing.Items[i].SubItems[1].Text;
                        _newMhssSuicideFormsRecord.strMethodOverdosedText[i] = lvODUsing.Items[i].SubItems[2].Text;
                        if ((_newMhssSuicideFormsRecord.strMethodOverdosedText[i].Length >= 5) && (_newMhssSuicideFormsRecord.strMethodOverdosedText[i].Substring(0, 5).ToUpper() == "OTHER"))
                        {
                            slValues.Add(lvODUsing.Items[i].SubItems[5].Text);
                        }
                    }

                    if (slValues.Count > 0)
                    {
                        _newMhssSuicideFormsRecord.strMethodOverdosedOtherText = new string[slValues.Count];

                        for (int i = 0; i <= (slValues.Count - 1); i++)
                        {
                            _newMhssSuicideFormsRecord.strMethodOverdosedOtherText[i] = slValues[i];
                        }
                    }
                }

                // Reaching this line means every field was assigned; any exception above,
                // including one from GetCode or a list index, ends in the catch instead.
                return true;
            }

            catch (System.Exception ex)
            {
                Utility.ShowError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds the case number as site code + date of act in MMDDYYYY form + patient handle
        /// padded on the left with "0" to 10 characters. For example, code C, formatted date D and
        /// handle 4521 give C + D + "0000004521". Any failure shows its message and returns null.
        /// </summary>
        private string GenerateCaseNumber()
        {
            try
            {
                // GetASUFACCode returns "" after showing its own error, so a failed lookup stops
                // here and is followed by a second message.
                string strCode = GetASUFACCode();
                if (string.IsNullOrEmpty(strCode))
                {
                    throw new DataException("Case number generation failed because the location ID in the site context was not set");
                }

                // The date is read from the date-of-act picker at the moment of the call, so the
                // case number depends on the date entered then.
                string strDate = FormatDateMMDDYYYY(mdpDateOfAct.DateValue, false);
                if ((strDate == null) || (strDate.Trim() == ""))
                {
                    throw new Exception("Case number generation failed because the MMDDYYYY date format function failed");
                }

                // Padding gives every case number a fixed-width tail, e.g. handle 4521 becomes
                // "0000004521".
                string strIEN = Utility.PadStringLeft(ePatient.Handle.ToString().Trim(), 10, "0");
                if ((strIEN == null) || (strIEN.Trim() == ""))
                {
                    throw new DataException("Case number generation failed because the patient IEN is invalid");
                }

                string strCaseNumber = strCode + strDate + strIEN;

                return strCaseNumber;
            }

            catch (System.Exception ex)
            {
                Utility.ShowError(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Reads the ASUFAC field (requested as field ".12") of the LOCATION entry whose IEN is
        /// eSite.Handle. Exactly one record must come back, and any error is shown and turned into
        /// an empty string, which callers test with IsNullOrEmpty.
        /// </summary>
        private string GetASUFACCode()
        {
            IServer ncServer = new IHSCMDAOLib.Server();
            IMFile miFile = null;

            try
            {
                bool blnStatus = ncServer.Connect();
                if (blnStatus == false)
                {
                    throw new DataException("Unable to connect to server: " + ncServer.LastError);
                }

                miFile = (IMFile) ncServer.CreateFileObject();
                miFile.File = "LOCATION";
                miFile.IEN = eSite.Handle.ToString();
                // Max limits the read to one record; the count checks below still reject a result
                // of zero or more than one.
                miFile.Max = 1;
                miFile.FieldAttributes = true;
                miFile.set_Field("ASUFAC", ".12");

                blnStatus = miFile.OpenFile();
                if (blnStatus == false)
                {
                    throw new DataException("Unable to open the LOCATION file: " + miFile.LastError);
                }

                int intRecordCount = miFile.RecordCount;
                if (intRecordCount == 0)
                {
                    throw new DataException("No records were returned for IEN " + eSite.Handle);
                }

                if (intRecordCount > 1)
                {
                    throw new DataException("More than one record was returned for IEN " + eSite.Handle + ", unable to continue.");
                }

                // A null node argument is used for top-level fields throughout, as opposed to the
                // sub-entry paths that UpdateRecord passes.
                return miFile.get_Value("ASUFAC", null);
            }

            catch (System.Exception ex)
            {
                Utility.ShowError(ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Calls the RPC "BEHOAMH FORMIENS" with the loaded form's IEN, splits the reply into
        /// "name:value" items and returns the value whose name equals strName, such as ".03" for
        /// Provider. A later match overwrites an earlier one. If no item matches, the variable
        /// still holds the unparsed reply and that is what is returned; an exception yields ""
        /// after the error is shown.
        /// </summary>
        private string GetIEN(string strName)
        {
            try
            {
                string strResult = eSession.CallRPCStr("BEHOAMH FORMIENS", _mhssSuicideFormsRecord.strSuicideFormIEN);

                // The reply is split on "^" and on line breaks into separate items.
                StringCollection slValues = Utility.ParseData(strResult, "^", CRLF, false);

                for (int i = 0; i <= (slValues.Count - 1); i++)
                {
                    // Example: the item ".25:17" splits into ".25" and "17", so GetIEN(".25")
                    // returns "17".
                    string[] strPair = slValues[i].ToString().Split(new char[1] {':'});
                    if (strPair[0] == strName)
                        strResult = strPair[1];
                }

                return strResult;
            }

            catch (System.Exception ex)
            {
                Utility.ShowError(ex.Message);
                return "";
            }

        }

        /// <summary>
        /// Writes _newMhssSuicideFormsRecord to the MHSS SUICIDE FORMS file in one Update. ADD
        /// appends a new entry; EDIT opens entry IEN, checks its case number and replaces the
        /// multiple-valued answers. It returns true only when Update leaves LastError empty, and
        /// finally releases the COM objects on every path.
        /// </summary>
        private bool UpdateRecord()
        {
            // Line breaks in the narrative are replaced by the character with code 30, so the
            // multi-line text is sent as a single value.
            string strSep           = Utility.ChrString(30);
            // Position in the current "other" text array. It starts one before the first slot and
            // advances only on rows whose text starts with "OTHER".
            int    intOverdoseIndex = -1;

            IServer ncServer = new ServerClass();
            IMFile  miFile   = null;

            try
            {
                bool blnStatus = ncServer.Connect();
                if (blnStatus == false)
                {
                    throw new DataException("Unable to connect to the server: " + ncServer.LastError);
                }
                
                //Create a new MFile object
                miFile = (IMFile) ncServer.CreateFileObject();
                miFile.File = "MHSS SUICIDE FORMS";
                miFile.Max = 1;

                // The field map from Define_MHSS_SUICIDE_FORM_FIELDS has to be in place before the
                // file is opened and any named field is read or set.
                blnStatus = Define_MHSS_SUICIDE_FORM_FIELDS(ref miFile);
                if (blnStatus == false)
                {
                    throw new DataException("Error defining file structure, unable to continue");
                }

                // Only an edit targets an existing entry; for ADD the file is opened without an
                // IEN.
                if (strOp == "EDIT")
                {
                    miFile.IEN = IEN;
                }

                blnStatus = miFile.OpenFile();
                if (blnStatus == false)
                {
                    string strMessage = miFile.LastError;
                    throw new DataException("Error opening the MHSS SUICIDE FORMS file: " + strMessage);
                }

                if (strOp == "EDIT")
                {
                    // An edit needs exactly one record for that IEN; zero or several abort before
                    // anything is changed.
                    if ((miFile.RecordCount > 1) || (miFile.RecordCount <= 0))
                    {
                        throw new DataException("On opening MHSS SUICIDE FORMS file for edit, " + miFile.RecordCount + " records were returned for IEN " + IEN);
                    }
                    else
                    {
                        // Positions on the single record so that Edit and get_Value below act on
                        // it.
                        miFile.MoveFirst();
                    }
                }

                string strBEH01IEN;
                string strCaseNum;

                switch(strOp)
                {
                    // "+1" stands for the new top-level entry and prefixes every sub-entry path
                    // below. The case number is generated again from the same site, date and
                    // patient inputs used in LoadOutputRecord.
                    case ("ADD"):
                        miFile.AddNew();
                        strBEH01IEN = "+1";
                        strCaseNum   = GenerateCaseNumber();

                        // The ADD path sets the three flags, so provider, community and
                        // disposition are taken from FormIENs instead of being looked up with
                        // GetIEN.
                        isProviderIEN  = true;
                        isCommunityIEN = true;
                        isDispositionIEN = true;

                        break;
                    case ("EDIT"):
                        miFile.Edit();
                        strBEH01IEN = IEN;
                        // The case number stored on the server must equal the one loaded with the
                        // form; a mismatch stops the edit before any field is set.
                        strCaseNum  = miFile.get_Value("CaseNumber", null);

                        if (strCaseNum != _mhssSuicideFormsRecord.strCaseNumber)
                        {
                            throw new DataException("The case number returned does not match the case number from the original document");
                        }
     
                        break;

                    default:
                        throw new DataException("Operation '" + strOp + "' is invalid");
                }

                // Checked on both paths, so a failed generation on ADD aborts after AddNew but
                // before any value is set or Update is called.
                if (string.IsNullOrEmpty(strCaseNum))
                {
                    throw new DataException("Case number is missing");
                }

                //******************************************************
                //STEP 2:Replaces all of nodes  based on the operation.
                //******************************************************
                if (strOp == "ADD")
                {
                    // Patient and creation date are set only for a new entry; an edit never sets
                    // them.
                    miFile.set_Value("Patient"     , null, ePatient.Handle.ToString().Trim());
                    miFile.set_Value("DateCreated" , null, DateFunctions.DateToFMDateStr(System.DateTime.Today));
                }

                if (strCaseNum != null)
                {
                    miFile.set_Value("CaseNumber"                 , null, strCaseNum);
                }

                if (_newMhssSuicideFormsRecord.strLocalCaseNumber != null)
                {
                    miFile.set_Value("LocalCaseNumber"            , null, GetFieldValue(_newMhssSuicideFormsRecord.strLocalCaseNumber));
                }

                // The flag picks the source of the value: true uses FormIENs.ProviderIEN, false
                // asks GetIEN for field ".03" of the stored form. Clearing it afterwards means a
                // later save reads the stored value unless the ADD path sets the flag again.
                // ActCommunity (".07") and Disposition (".25") follow the same pattern below.
                if (FormIENs.ProviderIEN != null)
                {
                    if (!isProviderIEN)
                    {
                        miFile.set_Value("Provider"                   , null, GetIEN(".03"));
                    }

                    else
                    {
                        miFile.set_Value("Provider"                   , null, GetFieldValue(FormIENs.ProviderIEN));
                    }

                    isProviderIEN = false;
                }

                // Coded fields are set only when LoadOutputRecord produced a non-null code; a null
                // code means no value is set for that field in this update.
                if (_newMhssSuicideFormsRecord.strEmployedCode != null)
                {
                    miFile.set_Value("Employed"                   , null, _newMhssSuicideFormsRecord.strEmployedCode);
                }

                {
                    // Unlike the fields around it, the date of act is set unconditionally,
                    // whatever the picker holds.
                    miFile.set_Value("DateOfAct"                  , null, _newMhssSuicideFormsRecord.strDateOfAct);
                }

                if (FormIENs.CommunityIEN != null)
                {
                    if (!isCommunityIEN)
                    {
                        miFile.set_Value("ActCommunity"               , null, GetIEN(".07"));
                    }
                
                    else
                    {
                        miFile.set_Value("ActCommunity"               , null, GetFieldValue(FormIENs.CommunityIEN));
                    }

                    isCommunityIEN = false;
                }

                if (_newMhssSuicideFormsRecord.strRelationshipStatusCode != null)
                {
                    miFile.set_Value("RelationshipStatus"         , null, _newMhssSuicideFormsRecord.strRelationshipStatusCode);
                }

                if (_newMhssSuicideFormsRecord.strRelationIfOther != null)
                {
                    miFile.set_Value("RelationIfOther"            , null, _newMhssSuicideFormsRecord.strRelationIfOther);
                }

                if (_newMhssSuicideFormsRecord.strEducationCode != null)
                {
                    miFile.set_Value("Education"                  , null, _newMhssSuicideFormsRecord.strEducationCode);
                }

                if (_newMhssSuicideFormsRecord.strHighestGradeCompleted != null)
                {
                    miFile.set_Value("HighestGradeCompleted"      , null, GetFieldValue(_newMhssSuicideFormsRecord.strHighestGradeCompleted));
                }

                if (_newMhssSuicideFormsRecord.strActCode != null)
                {
                    miFile.set_Value("Act"                        , null, _newMhssSuicideFormsRecord.strActCode);
                }

                if (_newMhssSuicideFormsRecord.strPreviousAttemptsCode != null)
                {
                    miFile.set_Value("PreviousAttempts"           , null, _newMhssSuicideFormsRecord.strPreviousAttemptsCode);
                }

                if (_newMhssSuicideFormsRecord.strLocationOfActCode != null)
                {
                    miFile.set_Value("LocationOfAct"              , null, _newMhssSuicideFormsRecord.strLocationOfActCode);
                }

                if (_newMhssSuicideFormsRecord.strLethalityCode != null)
                {
                    miFile.set_Value("Lethality"                  , null, _newMhssSuicideFormsRecord.strLethalityCode);
                }

                if (FormIENs.DispositionIEN != null)
                {
                    if (!isDispositionIEN)
                    {
                        miFile.set_Value("Disposition"                , null, GetIEN(".25"));
                    }
                    else
                    {
                        miFile.set_Value("Disposition"                , null, GetFieldValue(FormIENs.DispositionIEN));
                    }

                    isDispositionIEN = false;
                }

                // The disposition and act-location "other" texts are read straight from their text
                // boxes and skipped when empty.
                if (string.IsNullOrEmpty(txtDisposition2.Text) == false)
                {
                    miFile.set_Value("DispositionIfOther"         , null, GetFieldValue(txtDisposition2.Text));
                }

                if (_newMhssSuicideFormsRecord.strSubstanceUse != null)
                {
                    miFile.set_Value("SubstanceUse"               , null, _newMhssSuicideFormsRecord.strSubstanceUse);
                }

                if (string.IsNullOrEmpty(txtActLocation.Text) == false)
                {
                    miFile.set_Value("ActLocationOther"           , null, GetFieldValue(txtActLocation.Text));
                }

                if (string.IsNullOrEmpty(_newMhssSuicideFormsRecord.strNarrative) == false)
                {
                    // The narrative goes to Description under the entry's own path (strBEH01IEN)
                    // rather than under the null node used for the other top-level fields.
                    string tmpString = _newMhssSuicideFormsRecord.strNarrative.Replace(CRLF, strSep);
                    miFile.set_Value("Description"                , strBEH01IEN, tmpString);
                }


                // Add Linked multiple values
                int    NodePos = 1;

                // On an edit the stored method entries are deleted first, so the methods written
                // below replace them instead of adding to them. DeleteMethods commits each
                // deletion through its own file object, so those deletions stand even if the final
                // Update reports an error.
                if (strOp == "EDIT")
                {
                    DeleteMethods(strBEH01IEN);
                }

                // Each sub-entry path is strBEH01IEN plus ",+n", and NodePos is one counter shared
                // by methods, overdose agents, factors and substances, so no "+n" repeats within
                // the single Update. Example for ADD with methods { Overdose, Other } and two
                // agents: Overdose at "+1,+2", agents at "+1,+2,+3" and "+1,+2,+4", Other at
                // "+1,+5", and the first contributing factor at "+1,+6".
                if (_newMhssSuicideFormsRecord.strMethodsCodes != null && _newMhssSuicideFormsRecord.strMethodsCodes.GetUpperBound(0) >= 0)
                {
                    for (int i = 0; i <= _newMhssSuicideFormsRecord.strMethodsCodes.GetUpperBound(0); i++)
                    {
                        NodePos++;
                        string NodeText = strBEH01IEN + ",+" + NodePos.ToString().Trim();

                        miFile.set_Value("Method"                     , NodeText, _newMhssSuicideFormsRecord.strMethodsCodes[i]);

                        if (_newMhssSuicideFormsRecord.strMethodsCodes[i] == SuiLib.SuicideMethods.Overdose)
                        {
                            // Overdose agents sit one level below their method entry but draw
                            // numbers from the same counter, and NodePos resumes after the last
                            // agent.
                            int intNodePos = NodePos;
                            for (int j = 0; j <= (_newMhssSuicideFormsRecord.strMethodOverdosedCodes.GetUpperBound(0)); j++)
                            {
                                intNodePos++;
                                string strNodeText = NodeText + ",+" + intNodePos.ToString().Trim();
                                miFile.set_Value("MethodOverdosed"            , strNodeText, _newMhssSuicideFormsRecord.strMethodOverdosedCodes[j]);
                                // For an "Other" agent, the free text saved from list column 5 is
                                // stored in place of the display text. intOverdoseIndex walks
                                // strMethodOverdosedOtherText in step, because LoadOutputRecord
                                // filled that array using the same prefix test and the same row
                                // order.
                                if ((_newMhssSuicideFormsRecord.strMethodOverdosedText[j].Length >= 5) && (_newMhssSuicideFormsRecord.strMethodOverdosedText[j].Substring(0, 5).ToUpper() == "OTHER"))
                                {
                                    intOverdoseIndex = intOverdoseIndex + 1;
                                    miFile.set_Value("MethodOverdosedText", strNodeText, _newMhssSuicideFormsRecord.strMethodOverdosedOtherText[intOverdoseIndex]);
                                }
                                else
                                {
                                    miFile.set_Value("MethodOverdosedText", strNodeText, _newMhssSuicideFormsRecord.strMethodOverdosedText[j]);
                                }
                            }
                            NodePos = intNodePos;
                        }

                        if (_newMhssSuicideFormsRecord.strMethodsCodes[i] == SuiLib.SuicideMethods.Other)
                        {
                            miFile.set_Value("MethodIfOther"              , NodeText, _newMhssSuicideFormsRecord.strMethodIfOther);
                        }
                    }
                }

                // The same replace-on-edit step for contributing factors. Their numbers continue
                // from where the methods and agents stopped.
                if (strOp == "EDIT")
                {
                    DeleteFactors(strBEH01IEN);
                }

                if (_newMhssSuicideFormsRecord.strContributingFactorsCodes != null && _newMhssSuicideFormsRecord.strContributingFactorsCodes.GetUpperBound(0) >= 0)
                {
                    for (int i = 0; i <= _newMhssSuicideFormsRecord.strContributingFactorsCodes.GetUpperBound(0); i++)
                    {
                        NodePos = NodePos + 1;
                        string NodeText = strBEH01IEN + ",+" + NodePos.ToString().Trim();

                        miFile.set_Value("ContributingFactors"           , NodeText, _newMhssSuicideFormsRecord.strContributingFactorsCodes[i]);
                        if (_newMhssSuicideFormsRecord.strContributingFactorsCodes[i] == SuiLib.SuicideContributingFactors.Other)
                        {
                            miFile.set_Value("ContributingFactorOther"       , NodeText, _newMhssSuicideFormsRecord.strContribFactorIfOther);
                        }
                    }
                }

                // Reset because substance rows index their own array, strDrugsAbusedOtherText,
                // starting from its first slot.
                intOverdoseIndex = -1;

                // Runs on every edit, before the checkbox test below decides whether any substance
                // entries are written.
                if (strOp == "EDIT")
                {
                    DeleteSubstances(strBEH01IEN);
                }

                if ((chkSAAlcoholAndDrugs.Checked == true) && (lvSASubstances.Items.Count > 0))
                {
                    if (_newMhssSuicideFormsRecord.strDrugsAbusedCodes != null && _newMhssSuicideFormsRecord.strDrugsAbusedCodes.GetUpperBound(0) >= 0)
                    {
                        for (int i = 0; i <= _newMhssSuicideFormsRecord.strDrugsAbusedCodes.GetUpperBound(0); i++)
                        {
                            NodePos = NodePos + 1;
                            string NodeText = strBEH01IEN + ",+" + NodePos.ToString().Trim();

                            miFile.set_Value("DrugsAbused"           , NodeText, _newMhssSuicideFormsRecord.strDrugsAbusedCodes[i]);

                            // Uses the same "OTHER" prefix test as LoadOutputRecord, which keeps
                            // intOverdoseIndex aligned with strDrugsAbusedOtherText.
                            if ((_newMhssSuicideFormsRecord.strDrugsAbusedText[i].Length >= 5) && (_newMhssSuicideFormsRecord.strDrugsAbusedText[i].Substring(0, 5).ToUpper() == "OTHER"))
                            {
                                intOverdoseIndex = intOverdoseIndex + 1;

                                miFile.set_Value("DrugsAbusedText"   , NodeText, _newMhssSuicideFormsRecord.strDrugsAbusedOtherText[intOverdoseIndex]);
                            }
                            else
                            {
                                miFile.set_Value("DrugsAbusedText"   , NodeText, _newMhssSuicideFormsRecord.strDrugsAbusedText[i]);
                            }
                        }
                    }
                }

                // This single call commits all the values set above for the entry and its
                // sub-entries.
                miFile.Update();

                // An error reported by Update is shown, and the save counts as failed.
                string strResult = miFile.LastError;
                if (strResult != "")
                {
                    MessageBox.Show(this, "Error adding the Substance Used nodes: " + strResult);
                    return false;
                }

                return true;
            }

            catch (System.Exception ex)
            {
                Utility.ShowError(ex.Message);
                return false;
            }

            finally
            {
                // Releasing here frees the COM objects on success, on the early return after
                // Update and on exceptions alike.
                if (miFile != null)
                {
                    if (Marshal.IsComObject(miFile)) Marshal.ReleaseComObject(miFile);
                }

                if (ncServer != null)
                {
                    if (Marshal.IsComObject(ncServer)) Marshal.ReleaseComObject(ncServer);
                }
            }

        }

        /// <summary>
        /// Opens entry strIEN of MHSS SUICIDE FORMS on a separate server connection and deletes
        /// each of its Method sub-entries. It returns true at once when there are none, and any
        /// error is shown and returns false.
        /// </summary>
        private bool DeleteMethods(string strIEN)
        {
            IServer ncServer = new IHSCMDAOLib.Server();
            IMFile miFile = null;

            try
            {
                bool blnStatus = ncServer.Connect();
                if (blnStatus == false)
                {
                    throw new DataException("Unable to connect to the server: " + ncServer.LastError);
                }

                //Create a new MFile object
                miFile = (IMFile) ncServer.CreateFileObject();
                miFile.File = "MHSS SUICIDE FORMS";

                blnStatus = Define_MHSS_SUICIDE_FORM_FIELDS(ref miFile);
                if (blnStatus == false)
                {
                    throw new DataException("Error defining file structure, unable to continue");
                }

                miFile.IEN = strIEN;

                blnStatus = miFile.OpenFile();
                if (blnStatus == false)
                {
                    string strMessage = miFile.LastError;
                    throw new DataException("Unable to open MHSS SUICIDE FORMS file to delete the methods: " + strMessage);
                }

                // The sub-entry count and the IENS list must agree before any deletion starts, so
                // a mismatch removes nothing.
                int intNodeCount = miFile.get_ValueCount("Method");
                if (intNodeCount <= 0)
                {
                    return true;
                }

                string strNodeIENs = miFile.get_IENS("Method");
                // The IENS list is split on "^" and line breaks, the same way GetIEN splits its
                // RPC reply.
                StringCollection slNodeIENs = Utility.ParseData(strNodeIENs, "^", CRLF, false);

                if (intNodeCount != slNodeIENs.Count)
                {
                    throw new DataException("File object's node (METHOD) count and the node collection count do not match");
                }

                for (int i = 0; i <= (slNodeIENs.Count - 1); i++)
                {
                    // Each deletion is committed right away, one node per Edit/Update pair.
                    miFile.Edit();
                    miFile.DeleteNode("Method", slNodeIENs[i]);
                    miFile.Update();
                }

                // CloseFile runs only after deletions; the early return for zero nodes skips it,
                // and finally releases the objects either way.
                miFile.CloseFile();

                return true;
            }

            catch (System.Exception ex)
            {
                Utility.ShowError(ex.Message);
                return false;
            }

            finally
            {
                // ncServer is created before the try block, so only miFile can still be null here.
                if (Marshal.IsComObject(ncServer)) Marshal.ReleaseComObject(ncServer);
                if (miFile != null)
                {
                    if (Marshal.IsComObject(miFile)) Marshal.ReleaseComObject(miFile);
                }
            }
        }
    }
}
