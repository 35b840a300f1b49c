using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Specialized;
using vcAPIForms;
using MSC.VC.Common;
using MSC.CIA;
using System.Runtime.InteropServices;

namespace GalvoZa.BEH.ALVOVIK.SUICIDE
{
	/// <summary>
	/// Summary description for frmSuicideInfo.
	/// </summary>
	public partial class frmSuicideInfo : System.Windows.Forms.Form
	{
        /// <summary>
        /// DeleteFactors()
        /// </summary>
        /// <returns>bool</returns>
        ///
        private bool DeleteFactors(string strIEN)
        {
            // open a connection using the vcCOM object
            IHSCMDAOLib.Server  mServer = new IHSCMDAOLib.ServerClass();
            // DeleteFactors returns true when the deletes finish or when there is nothing to
            // delete, and false after showing an error. mFile starts as null so the finally block
            // releases it only if CreateFileObject was reached. mServer is created before the try,
            // so the finally block can always release it.
            IHSCMDAOLib.IMFile mFile = null;
            string strError = null;
            int numCFs = 0;
            string strCFS = null;
            StringCollection mCollection;
            int index = 0;
            bool blRetVal;

            try
            {
                // A failed Connect becomes an exception, so the single catch below reports it with
                // the server's LastError text and the method returns false.
                blRetVal = mServer.Connect();
                if (blRetVal == false)
                {
                    throw new Exception("Unable to connect to the server: " + mServer.LastError) ;
                }

                // retrieve a file object to MHSS SUICIDE FORMS file
                mFile = (IHSCMDAOLib.MFile)mServer.CreateFileObject();

                // The file name must be set before the field definitions and before OpenFile,
                // because the field numbers defined next belong to this file.
                mFile.File = "MHSS SUICIDE FORMS";

                // define the fields
                blRetVal = this.Define_MHSS_SUICIDE_FORM_FIELDS(ref mFile);
                // The names passed below to get_ValueCount, get_IENS and DeleteNode, such as
                // "ContributingFactors", are the ones set in Define_MHSS_SUICIDE_FORM_FIELDS, so
                // that call must come first.
                if (blRetVal == false)
                {
                    throw new Exception("Error defining file structure, unable to continue");
                }

                // set the con to the IEN of the patient
                mFile.IEN = strIEN;

                // OpenFile runs after IEN is set, so the open targets the record chosen by strIEN.
                // On failure, LastError is copied into the message.
                blRetVal = mFile.OpenFile();
                if (blRetVal == false)
                {
                    strError = mFile.LastError;
                    throw new Exception("Unable to open MHSS SUICIDE FORMS file to delete the methods: " + strError);
                }

                // there is no need to edit the record here
                // get the ValueCount of the CF methods
                numCFs = mFile.get_ValueCount("ContributingFactors");
                // A count of zero or less means there is nothing to delete. The return inside the
                // try still runs the finally block, so both COM objects are released.
                if (numCFs <= 0)
                {
                    return true;
                }

                // get the IENS of the CF multiple
                strCFS = mFile.get_IENS("ContributingFactors");

                // parse it
                mCollection = Utility.ParseData(strCFS, "^", this.CRLF, false);

                // check to see that the counts are equal
                if (numCFs != mCollection.Count)
                {
                    throw new Exception("File object's node (CF) count and the node collection count do not match");
                }

                // loop through and delete the factors
                // Each entry in mCollection is the subentry identifier parsed from the
                // "^"-delimited IENS string, so the loop runs once per contributing factor. Each
                // delete gets its own Edit/Update pair.
                for (index = 0; index <= (mCollection.Count - 1); index++)
                {
                    mFile.Edit();
                    mFile.DeleteNode("ContributingFactors", mCollection[index]);
                    mFile.Update();
                }

                // CloseFile is reached only when the loop has finished without an exception.
                mFile.CloseFile();

                return true;

            }
            catch (Exception theException)
            {
                // Failures in connecting, defining, opening, the count check or any single delete
                // all end here. Deletes already applied by the loop are not undone by this method.
                Utility.ShowError(theException.Message);
                return false;
            }
            finally
            {
                // Releasing both COM objects in finally frees them on the success path, on the
                // early return and on the error path.
                if (System.Runtime.InteropServices.Marshal.IsComObject(mServer)) System.Runtime.InteropServices.Marshal.ReleaseComObject(mServer);
                if (mFile != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(mFile)) System.Runtime.InteropServices.Marshal.ReleaseComObject(mFile);
                }
            }
        }
        //----------------------------------------------------------



        /// <summary>
        /// DeleteSubstances()
        /// </summary>
        /// <returns>bool</returns>
        ///
        private bool DeleteSubstances(string strIEN)
        {
            // DeleteSubstances uses the same connect, define, open, count-check and per-entry
            // delete sequence as DeleteFactors, but for the DrugsAbused multiple. It also removes
            // the matching DrugsAbusedText node for each subentry.
            IHSCMDAOLib.Server  mServer = new IHSCMDAOLib.ServerClass();
            IHSCMDAOLib.IMFile mFile = null;
            string strError = null;
            int numCFs = 0;
            string strCFS = null;
            StringCollection mCollection;
            int index = 0;
            bool blRetVal;

            try
            {
                // open a connection using the vcCOM object
                blRetVal = mServer.Connect();
                if (blRetVal == false)
                {
                    throw new Exception("Unable to connect to the server: " + mServer.LastError);
                }

                // retrieve a file object to MHSS SUICIDE FORMS file
                mFile = (IHSCMDAOLib.MFile)mServer.CreateFileObject();

                mFile.File = "MHSS SUICIDE FORMS";

                // define the fields
                blRetVal = this.Define_MHSS_SUICIDE_FORM_FIELDS(ref mFile);
                if (blRetVal == false)
                {
                    throw new Exception("Error defining file structure, unable to continue");
                }

                // set the con to the IEN of the patient
                mFile.IEN = strIEN;

                blRetVal = mFile.OpenFile();
                if (blRetVal == false)
                {
                    strError = mFile.LastError;
                    throw new Exception("Unable to open MHSS SUICIDE FORMS file to delete the methods: " + strError);
                }

                // get the ValueCount of the CF methods
                numCFs = mFile.get_ValueCount("DrugsAbused");
                // No DrugsAbused subentries means nothing to delete. The method returns true, and
                // the finally block still releases the COM objects.
                if (numCFs <= 0)
                {
                    return true;
                }

                // get the IENS of the CF multiple
                strCFS = mFile.get_IENS("DrugsAbused");

                // parse it
                mCollection = Utility.ParseData(strCFS, "^", this.CRLF, false);

                // check to see that the counts are equal
                if (numCFs != mCollection.Count)
                {
                    // The same guard as in DeleteFactors applies: if the count and the parsed list
                    // differ, the method stops before any drug or text node is removed.
                    throw new Exception("File object's node (SA) count and the node collection count do not match");
                }

                // loop through and delete the substances
                for (index = 0; index <= (mCollection.Count - 1); index++)
                {
                    // As in DeleteFactors, each delete here gets its own Edit/Update pair. The
                    // pair is run twice per subentry, once for the code field and once for the
                    // matching text field.
                    mFile.Edit();
                    mFile.DeleteNode("DrugsAbused", mCollection[index]);
                    mFile.Update();
                    

                    // ALSO DELETE THE DRUGS ABUSED TEXT
                    mFile.Edit();
                    // DrugsAbused and DrugsAbusedText are both defined under the 1501 prefix
                    // ("1501!.01" and "1501!.02"), which is why the identifier taken from the
                    // DrugsAbused IENS list is reused here for the text field.
                    mFile.DeleteNode("DrugsAbusedText", mCollection[index]);
                    mFile.Update();

                }

                mFile.CloseFile();

                return true;

            }
            catch (Exception theException)
            {
                Utility.ShowError(theException.Message);
                return false;
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(mServer)) System.Runtime.InteropServices.Marshal.ReleaseComObject(mServer);
                if (mFile != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(mFile)) System.Runtime.InteropServices.Marshal.ReleaseComObject(mFile);
                }
            }
        }
        //----------------------------------------------------------
  

        #region UTILITY FUNCTIONS

        /// <summary>
        /// GetFieldValue()
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns>string</returns>
        private string GetFieldValue(string strValue)
        {
            // gets a field value from a data entry field.  If the
            // the value is blank, this function will return "@" which
            // is the VIstA 'unedit' method of getting rid of a value

            try
            {
                // For example, null, "" and "   " all return "@". " abc " is returned unchanged
                // and untrimmed, so a caller gets either the marker or its exact input.
                if (strValue == null || strValue.Trim() == "")
                {
                    return "@";
                }
                else
                {
                    return strValue;
                }
            }
            catch (Exception theException)
            {
                Utility.ShowError(theException.Message);
                return null;
            }

        }
        //----------------------------------------------------------


        /// <summary>
        /// Define_MHSS_SUICIDE_FORM_FIELDS()
        /// </summary>
        /// <param name="mFile"></param>
        /// <returns>bool</returns>
        private bool Define_MHSS_SUICIDE_FORM_FIELDS(ref IHSCMDAOLib.IMFile mFile)
        {

            // defines the Adult SP Assessment file in the VIstA mFile object;  this is a standard
            // define routine used by all SP forms

            try
            {
                // note:  there are two CF (contributing factors) multiples in the
                // top/parent level of the record and they won't use the subscript
                // of the defined field value "xxx!.01"

                mFile.FieldAttributes = true;
                // FieldAttributes is set before any field is defined. Each set_Field call pairs a
                // name used elsewhere in this class with a field number. Plain numbers such as
                // ".01" are top-level fields, while entries with a "!" prefix such as "1101!.01"
                // address a field inside a multiple.
                mFile.set_Field("IEN", "IEN");
                mFile.set_Field("CaseNumber", ".01");
                mFile.set_Field("LocalCaseNumber", ".02");
                mFile.set_Field("Provider", ".03");
                mFile.set_Field("ProviderInitials", ".031");
                mFile.set_Field("ProviderDiscipline", ".032");
                mFile.set_Field("ProviderDisciplinecode", ".033");
                mFile.set_Field("Patient", ".04");
                mFile.set_Field("PatientSex", ".041");
                mFile.set_Field("PatientDOB", ".042");
                mFile.set_Field("PatientAge", ".043");
                mFile.set_Field("Tribe", ".044");
                mFile.set_Field("CommunityOfResidence", ".045");
                mFile.set_Field("Employed", ".05");
                mFile.set_Field("DateOfAct", ".06");
                mFile.set_Field("ActCommunity", ".07");
                mFile.set_Field("RelationshipStatus", ".08");
                mFile.set_Field("RelationIfOther", ".09");
                mFile.set_Field("Education", ".11");
                mFile.set_Field("HighestGradeCompleted", ".12");
                mFile.set_Field("Act", ".13");
                mFile.set_Field("PreviousAttempts", ".14");
                mFile.set_Field("LocationOfAct", ".15");
                mFile.set_Field("DateCreated", ".18");
                mFile.set_Field("CreatedBy", ".19");
                mFile.set_Field("LastModified", ".21");
                mFile.set_Field("ModifiedBy", ".22");
                mFile.set_Field("DateExported", ".23");
                mFile.set_Field("Lethality", ".24");
                mFile.set_Field("Disposition", ".25");
                mFile.set_Field("SubstanceUse", ".26");
                mFile.set_Field("Method", "1101!.01");
                mFile.set_Field("MethodIfOther", "1101!.02");
                // "MethodOverdosed" and "MethodOverdosedText" repeat the "1101!" prefix, putting
                // them one level deeper than "Method" and "MethodIfOther".
                mFile.set_Field("MethodOverdosed", "1101!1101!.01");
                mFile.set_Field("MethodOverdosedText", "1101!1101!.02");
                mFile.set_Field("DrugsAbused", "1501!.01");
                mFile.set_Field("DrugsAbusedText", "1501!.02");
                mFile.set_Field("ContributingFactors", "1301!.01");
                mFile.set_Field("ContributingFactorOther", "1301!.02");
                // "ActLocationOther" and "DispositionIfOther" have no "!" part, unlike the other
                // entries numbered in the thousands.
                mFile.set_Field("ActLocationOther", "1401");
                mFile.set_Field("DispositionIfOther", "1402");
                mFile.set_Field("Description", "4100!.01");

                // The method returns true once every set_Field call completes. A throw from any of
                // them returns false, which makes DeleteFactors and DeleteSubstances abort before
                // opening the file.
                return true;
            }
            catch (Exception theException)
            {
                Utility.ShowError(theException.Message);
                return false;
            }
        }
        //----------------------------------------------------------



        private void InitStructs()
        {
            try
            {
                // Codes are stored as strings on SuiLib's method members. Unknown is the letter
                // "U" while the others are digits, and Other is "8" even though it is assigned
                // last, so code reading these values must go by member and not by position.
                this.SuiLib.SuicideMethods.Gunshot = "1";
                this.SuiLib.SuicideMethods.Hanging = "2";
                this.SuiLib.SuicideMethods.MotorVehicle = "3";
                this.SuiLib.SuicideMethods.Jumping = "4";
                this.SuiLib.SuicideMethods.StabbingLaceration = "5";
                this.SuiLib.SuicideMethods.CarbonMonoxide = "6";
                this.SuiLib.SuicideMethods.Overdose = "7";
                this.SuiLib.SuicideMethods.Unknown = "U";
                this.SuiLib.SuicideMethods.Other = "8";

                // The thirteen factor members get the codes "1" through "13", each used once, in
                // an order that differs from their numeric values.
                this.SuiLib.SuicideContributingFactors.DeathOfFriendOrRelative = "2";
                this.SuiLib.SuicideContributingFactors.DivorceSeparationBreakupOfRelationship = "7";
                this.SuiLib.SuicideContributingFactors.FinancialStress = "8";
                this.SuiLib.SuicideContributingFactors.HistoryOfMentalIllness = "9";
                this.SuiLib.SuicideContributingFactors.HistoryOfPhysicalIllness = "10";
                this.SuiLib.SuicideContributingFactors.HistoryOfSubstanceAbuseDependence = "6";
                this.SuiLib.SuicideContributingFactors.Legal = "11";
                this.SuiLib.SuicideContributingFactors.OccupationalEducationalProblem = "5";
                this.SuiLib.SuicideContributingFactors.Other = "13";
                this.SuiLib.SuicideContributingFactors.SuicideOfFriendOrRelative = "1";
                this.SuiLib.SuicideContributingFactors.Unknown = "12";
                this.SuiLib.SuicideContributingFactors.VictimOfAbuseCurrent = "3";
                this.SuiLib.SuicideContributingFactors.VictimOfAbusePast = "4";
            }
            catch (Exception theException)
            {
                Utility.ShowError(theException.Message);
            }

        }

        private void DisableDeleteButton()
        {
            try
            {
                // Hiding and disabling together means the button cannot be clicked even if its
                // visibility is turned back on elsewhere, because Enabled stays false.
                this.btnDelete.Visible = false;
                this.btnDelete.Enabled = false;
            }
            catch (Exception theException)
            {
                Utility.ShowError(theException.Message);
            }
        }

        private void EnableDeleteButton()
        {
            try
            {
                // Both properties are restored together, mirroring DisableDeleteButton.
                // btnSave_Click chooses between the two methods based on UserHasDeleteKey.
                this.btnDelete.Visible = true;
                this.btnDelete.Enabled = true;
            }
            catch (Exception theException)
            {
                Utility.ShowError(theException.Message);
            }
        }


        private void CheckMethods()
        {
            // routine checks to see if the unknown method box is checked
            // and if so, it unchecks it

            try
            {
                // In this file, chkMethodOverdose_CheckedChanged and chkMethodOther_CheckedChanged
                // call this when a specific method is checked, so Unknown does not stay checked
                // beside it. Setting Checked to false raises chkMethodUnknown's CheckedChanged
                // event.
                if (this.chkMethodUnknown.Checked == true)
                {
                    this.chkMethodUnknown.Checked = false;
                }
            }
            catch (Exception theException)
            {
                Utility.ShowError(theException.Message);
            }
        }


        private void CheckCF()
        {
            // routine checks to see if the unknown factor box is checked
            // and if so, it unchecks it

            try
            {
                // chkCFOther_CheckedChanged calls this when the Other factor is checked, so the
                // Unknown factor box is unchecked. Assigning false only when it is true avoids
                // raising a change event for nothing.
                if (this.chkCFUnknown.Checked == true)
                {
                    this.chkCFUnknown.Checked = false;
                }
            }
            catch (Exception theException)
            {
                Utility.ShowError(theException.Message);
            }
        }


        public string FormatDateMMDDYYYY(System.DateTime inDate, bool blIncludeSlashes)
        {
            // this subroutine formate a DateTime object inDate to MMDDYYYY or MM/DD/YYYY
            try
            {
                // Day and month are padded to two digits by prefixing "0". With Month 3 and Day 7,
                // the parts become "03" and "07", giving "0307" plus the year, or "03/07/" plus
                // the year when slashes are asked for.
                string strDay = System.Convert.ToString(inDate.Day).Trim();
                if(strDay.Length < 2)
                    strDay = "0" + strDay;
                string strMonth = System.Convert.ToString(inDate.Month).Trim();
                if(strMonth.Length < 2)
                    strMonth = "0" + strMonth;
                // The year is not padded, so years below 1000 produce a result shorter than eight
                // digits.
                string strYear = System.Convert.ToString(inDate.Year).Trim();

                if(!blIncludeSlashes)
                    return (strMonth + strDay + strYear);
                else
                    return (strMonth + "/" + strDay + "/" + strYear);
            }
            catch (Exception theException)
            {

                Utility.ShowError(theException.Message);
                return null;
            }
        }

        #endregion



        private void frmSuicideInfo_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // need to check for data change here
            try {
                // The prompt appears only when the changed flag is set and no save has happened.
                // btnSave_Click sets blSaved before calling Close, so a successful save closes
                // without asking.
                if (blDataChanged == true && blSaved == false) {
                    DialogResult myResponse;
                    myResponse =  MessageBox.Show("Are you sure you want to lose the data by closing the form?", "Close Dialog", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    switch (myResponse) {
                        case DialogResult.No: 
                            // Setting e.Cancel keeps the form open with the unsaved edits still in
                            // place.
                            e.Cancel = true;
                            break;
                        case DialogResult.Yes:
                            // Answering Yes lets the close go ahead and records that the data was
                            // abandoned in blCancelled.
                            this.blCancelled = true;
                            break;
                    }
                }
            }catch (Exception theException) {
                MSC.VC.Common.Utility.ShowError(theException.Message);
            }
        }

        private void tabSuicide_SelectedIndexChanged(object sender, System.EventArgs e) {
            try {
                for(int intIndex = 0 ; intIndex <= (this.tabSuicide.TabCount -1) ; intIndex++) 	{
                    FontStyle fStyle;
                    if (this.tabSuicide.SelectedIndex == intIndex) {
                        fStyle = FontStyle.Bold;
                    }else {
                        fStyle = FontStyle.Regular;
                    }
                    Font ff = new Font(this.tabSuicide.TabPages[intIndex].Font.FontFamily.Name, 
                        this.tabSuicide.TabPages[intIndex].Font.Size, fStyle);
                }
                // SelectedIndex is used directly as an index into TabPages. If no page is
                // selected, the indexer throws and the catch reports it.
                this.tabSuicide.TabPages[this.tabSuicide.SelectedIndex].Refresh();

            }catch (Exception theException) {
                MSC.VC.Common.Utility.ShowError(theException.Message);
            }

        }


        private void btnExit_Click(object sender, System.EventArgs e) {
            try {			
                // Close raises the form's Closing event, so the unsaved-changes prompt in
                // frmSuicideInfo_Closing can still cancel this exit.
                this.Close();

            }catch (Exception theException) {

                MSC.VC.Common.Utility.ShowError(theException.Message);
            }

        }

        private void btnSave_Click(object sender, System.EventArgs e) {
            try {			
                // LoadOutputRecord must run before UpdateRecord. A false from ValidData or
                // UpdateRecord returns before any flag changes, so the form stays open and still
                // counts as changed.
                bool blRetVal = this.ValidData();
                if(blRetVal == false) {
                    return;
                }

                this.LoadOutputRecord();
                blRetVal = this.UpdateRecord();
                if(blRetVal == false) {
                    return;
                }

                // Clearing the changed flag and setting blSaved before the Close below keeps the
                // Closing handler from asking about lost data.
                this.SetDataChanged(false);
                this.blSaved = true;
                this.btnPrint.Enabled = true;

                if (this.UserHasDeleteKey == true) {
                    this.EnableDeleteButton();
                }else {
                    this.DisableDeleteButton();
                }

                this.Close();
            }catch (Exception theException) {

                MSC.VC.Common.Utility.ShowError(theException.Message);
            }
        }

        private void cdsProvider_SelectedItemChanged(object sender, System.EventArgs e) {
            try {			
                // A cancelled lookup leaves the stored provider and the changed flag untouched.
                if (this.cdsProvider.retCancelled == true) {
                    return;
                }

                if (this.cdsProvider.retCleared == true) {
                    // Clearing sets ProviderIEN to null and marks the form changed, but leaves
                    // isProviderIEN as it was.
                    this.FormIENs.ProviderIEN = null;
                    this.SetDataChanged(true);
                    return;
                }

                // Only the first returned IEN is kept, so if the lookup returns several, just
                // retIENs[0] is stored.
                this.FormIENs.ProviderIEN = this.cdsProvider.retIENs[0];
                this.isProviderIEN = true;

                // changed data
                this.SetDataChanged(true);

            }catch (Exception theException) {

                MSC.VC.Common.Utility.ShowError(theException.Message);
            }

        }

        private void cdsCommunity_SelectedItemChanged(object sender, System.EventArgs e) {
            try {			
                // This follows the same cancel, clear and pick pattern as the provider lookup,
                // applied to CommunityIEN and isCommunityIEN.
                if (this.cdsCommunity.retCancelled == true) {
                    return;
                }

                if (this.cdsCommunity.retCleared == true) {
                    this.FormIENs.CommunityIEN = null;
                    this.SetDataChanged(true);
                    return;
                }

                this.FormIENs.CommunityIEN = this.cdsCommunity.retIENs[0];
                this.isCommunityIEN = true;

                // changed data
                this.SetDataChanged(true);

            }catch (Exception theException) {

                MSC.VC.Common.Utility.ShowError(theException.Message);
            }

        }

        private void cdsDisposition_SelectedItemChanged(object sender, System.EventArgs e) {
            try {			
                // This follows the same cancel, clear and pick pattern, for DispositionIEN. Only a
                // real pick goes on to the Other check below, so a clear leaves txtDisposition2 as
                // it was.
                if (this.cdsDisposition.retCancelled == true) {
                    return;
                }

                if (this.cdsDisposition.retCleared == true) {
                    this.FormIENs.DispositionIEN = null;
                    this.SetDataChanged(true);
                    return;
                }

                this.FormIENs.DispositionIEN = this.cdsDisposition.retIENs[0];
                this.isDispositionIEN = true;

                // changed data
                this.SetDataChanged(true);

                // show other text field
                if (this.cdsDisposition.Text.ToUpper().Trim() == "OTHER")
                {
                    this.lblOtherDisposition.Visible = true;
                    this.txtDisposition2.Enabled = true;
                    this.txtDisposition2.ReadOnly = false;
                    this.txtDisposition2.Visible = true;
                    this.txtDisposition2.Focus();
                }
                else
                {
                    this.lblOtherDisposition.Visible = false;
                    this.txtDisposition2.Enabled = false;
                    this.txtDisposition2.ReadOnly = true;
                    this.txtDisposition2.Visible = false;
                }

            }catch (Exception theException) {

                MSC.VC.Common.Utility.ShowError(theException.Message);
            }

        }

        private void cboLocationOfAct_SelectedIndexChanged(object sender, System.EventArgs e) {
            try {			
                // set the changed flag
                this.SetDataChanged(true);

                // Unlike the disposition check, this comparison does not trim, so only the text
                // "OTHER" with no surrounding spaces matches, in any case. Leaving Other clears
                // txtActLocation, so no hidden location text is kept.
                if (this.cboLocationOfAct.Text.ToUpper() == "OTHER")
                {
                    this.lblOtherLocation.Visible = true;
                    this.txtActLocation.Enabled = true;
                    this.txtActLocation.ReadOnly = false;
                    this.txtActLocation.Focus();
                    this.txtActLocation.Visible = true;
                }
                else
                {
                    this.lblOtherLocation.Visible = false;
                    this.txtActLocation.Clear();
                    this.txtActLocation.ReadOnly = true;
                    this.txtActLocation.Visible = false;
                    this.txtActLocation.Enabled = false;
                }
            }catch (Exception theException) {

                MSC.VC.Common.Utility.ShowError(theException.Message);
            }

        }



        private void txtDisposition_TextChanged(object sender, System.EventArgs e) {
            try {			
                // set the changed flag
                this.SetDataChanged(true);

                // The check reads cdsDisposition's text on each change. An "OTHER" disposition
                // keeps txtDisposition2 open; anything else clears, locks and hides it.
                if(this.cdsDisposition.Text.ToUpper().Trim() == "OTHER")
                {
                    this.txtDisposition2.ReadOnly = false;
                    this.txtDisposition2.Enabled = true;
                    this.txtDisposition2.Visible = true;
                    this.txtDisposition2.Focus();
                }
                else
                {
                    this.txtDisposition2.Clear();
                    this.txtDisposition2.ReadOnly = true;
                    this.txtDisposition2.Visible = false;
                    this.txtDisposition2.Enabled = false;
                }
            }catch (Exception theException) {
                MSC.VC.Common.Utility.ShowError(theException.Message);
            }
        }

        private void cboEducation_SelectedIndexChanged(object sender, System.EventArgs e) {
            try {			
                this.SetDataChanged(true);

                // Only the choice "LESS THAN 12 YEARS" (trimmed, any case) opens txtEduOther for
                // the highest grade. Any other choice clears it, so no grade is kept for those
                // choices.
                if(this.cboEducation.Text.Trim().ToUpper() == "LESS THAN 12 YEARS")
                {
                    this.lblHighestGrade.Visible = true;
                    this.txtEduOther.ReadOnly = false;
                    this.txtEduOther.Enabled = true;
                    this.txtEduOther.Visible = true;
                    this.txtEduOther.Focus();
                }
                else
                {
                    this.lblHighestGrade.Visible = false;
                    this.txtEduOther.Clear();
                    this.txtEduOther.Enabled = false;
                    this.txtEduOther.ReadOnly = true;
                    this.txtEduOther.Visible = false;
                }
            }catch (Exception theException) {
                MSC.VC.Common.Utility.ShowError(theException.Message);
            }
        }


        private void btnODUsingAdd_Click(object sender, System.EventArgs e) {

            // Both dialogs are created before the try and disposed in the finally, so the returns
            // and the break below still dispose them. The same theOther instance is shown again
            // for each Other item in one selection.
            frmMChooser objMchooser = new frmMChooser(MDAOFunctions.ChooserDataType.MHSSNamedDrugs, true);
            MSC.VC.Common.frmInputFreeText theOther = new MSC.VC.Common.frmInputFreeText("" , "Enter the substance name", 
                "Enter other substances", 80);

            try {			
                objMchooser.ShowClearButton = false;
                objMchooser.ShowDialog(this);
                if(objMchooser.blCancelled == true) {
                    return;
                }

                if(objMchooser.blClear == true) {
                    // A clear result from the chooser empties lvODUsing without calling
                    // SetDataChanged, unlike btnODUsingClear_Click.
                    this.lvODUsing.Items.Clear();
                    return;
                }


                // set the changed flag
                if(objMchooser.SelectedItems == null || objMchooser.SelectedItems.GetUpperBound(0) < 0) {
                    return;
                }

                this.SetDataChanged(true);


                for(int index = 0; index <= objMchooser.SelectedItems.GetUpperBound(0) ; index++) {
                    // add the item to the list.
                    // if it's an Other, pop a dialog and ask for user input

                    // setup some vars here
                    bool blValid = true;

                    bool blOtherItem = false;
                    // An item counts as Other when its first five characters read "OTHER" in any
                    // case, for example "Other opioid". The length check keeps Substring from
                    // throwing on names shorter than five characters.
                    if(objMchooser.SelectedItems[index].Length >= 5) {
                        if ( objMchooser.SelectedItems[index].Substring(0,5).ToUpper() == "OTHER")
                            blOtherItem = true;
                    }

                    string strOther = "";

                    if (blOtherItem == true) {
                        theOther.ShowDialog(this);

                        if(theOther.UserInput == null || theOther.UserInput.Trim() == "") {
                            MessageBox.Show("You didn't enter anything, so the drug will NOT be added.  You must " + 
                                "enter a drug name or description for all OTHER type drugs", "Cancelled", 
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            // The break ends the whole loop. Items selected after a blank Other
                            // entry are not added, while items added before it stay in the list.
                            break;
                        }else {
                            strOther = theOther.UserInput;
                        }
                    }


                    // Each row has six cells: the text is the selection index, [1] and [4] hold
                    // the chosen IEN, [2] the display name, [3] is empty and [5] holds the Other
                    // text. A non-Other pick is a duplicate when its IEN matches a row. An Other
                    // pick is a duplicate only when both the IEN and the Other text match exactly,
                    // so "Pills" and "pills" under one IEN are both kept.
                    for (int iIndex = 0; iIndex <= (this.lvODUsing.Items.Count - 1); iIndex++) {
                        string strDrugName1 = this.lvODUsing.Items[iIndex].SubItems[1].Text; 
                        string strDrugName2 = this.lvODUsing.Items[iIndex].SubItems[2].Text;
                        string strOtherText = this.lvODUsing.Items[iIndex].SubItems[5].Text;
                        if (blOtherItem == true) {
                            if (strDrugName1 == objMchooser.SelectedIENs[index] && strOther == strOtherText) {
                                MessageBox.Show("The '" + strDrugName2 + "' substance '" + strOther + "' is already on the " +
                                    "overdose drugs list and will not be duplicated.", "Duplicate item", MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);
                                blValid = false;
                            }
                        } else {
                            // The scan does not stop at the first match, so when several rows
                            // share the IEN, one warning appears for each row.
                            if (objMchooser.SelectedIENs[index] == strDrugName1) {
                                MessageBox.Show("The substance '" + strDrugName2 + "' is already on the overdose drugs list " + 
                                    "and will not be duplicated.", "Duplicate item", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                blValid = false;
                            }
                        }
                    }


                    if (blValid == true) {
                        // Rows are appended inside the loop, so later picks in the same batch are
                        // checked against earlier ones. The row text is the index within this
                        // batch only, so it repeats across separate adds and is not a key.
                        ListViewItem theItem = this.lvODUsing.Items.Add(index.ToString());
                        theItem.SubItems.Add(objMchooser.SelectedIENs[index]);
                        theItem.SubItems.Add(objMchooser.SelectedItems[index]);
                        theItem.SubItems.Add("");
                        theItem.SubItems.Add(objMchooser.SelectedIENs[index]);
                        theItem.SubItems.Add(strOther);
                    }

                }
            }catch (Exception theException) {

                MSC.VC.Common.Utility.ShowError(theException.Message);
            } finally {
                objMchooser.Dispose();
                theOther.Dispose();
            }

        }


        private void btnSAAdd_Click(object sender, System.EventArgs e) {
            // This follows the same flow as btnODUsingAdd_Click, but for lvSASubstances. Here the
            // changed flag is set before the empty-selection check, and strOther starts as null
            // rather than "".
            frmMChooser objMchooser = new frmMChooser(MDAOFunctions.ChooserDataType.MHSSDrugsofAbuse, true);
            MSC.VC.Common.frmInputFreeText theOther = new MSC.VC.Common.frmInputFreeText("" , "Enter the drug name", 
                "Enter other drug types", 80);

            // var to hold the Other values
            string strOther = null;

            try {			
                objMchooser.ShowClearButton = false;
                objMchooser.ShowDialog(this);
                if(objMchooser.blCancelled == true) {
                    return;
                }

                if(objMchooser.blClear == true) {
                    this.lvSASubstances.Items.Clear();
                    return;
                }


                // set the changed flag
                this.SetDataChanged(true);

                // only do the below if OK was entered
                if(objMchooser.SelectedItems == null || objMchooser.SelectedItems.GetUpperBound(0) < 0) {
                    return;
                }


                for(int index = 0; index <= objMchooser.SelectedItems.GetUpperBound(0) ; index++) {
                    // add the item to the list.
                    // if it's an Other, pop a dialog and ask for user input


                    // setup some vars here
                    strOther = null;
                    bool blOtherItem = false;
                    if(objMchooser.SelectedItems[index].Length >= 5) {
                        if ( objMchooser.SelectedItems[index].Substring(0,5).ToUpper() == "OTHER")
                            blOtherItem = true;
                    }

                    if (blOtherItem == true) {
                        theOther.ShowDialog(this);

                        if(theOther.UserInput == null || theOther.UserInput.Trim() == "") {
                            MessageBox.Show("You didn't enter anything, so the drug will NOT be added.  You must " + 
                                "enter a drug name or description for all OTHER type drugs", "Cancelled", 
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            // As in the overdose list, the break abandons the remaining selected
                            // items, not just this blank Other entry.
                            break;
                        }else {
                            strOther = theOther.UserInput;
                        }
                    }


                    bool blValid = true;
                    for (int iIndex = 0; iIndex <= (this.lvSASubstances.Items.Count - 1); iIndex++) {
                        string strDrugName1 = this.lvSASubstances.Items[iIndex].SubItems[1].Text; 
                        string strDrugName2 = this.lvSASubstances.Items[iIndex].SubItems[2].Text;
                        string strOtherText = this.lvSASubstances.Items[iIndex].SubItems[5].Text;
                        if (blOtherItem == true) {
                            // The nested checks give the same rule as the overdose list: an Other
                            // pick is refused only when both the IEN and the exact Other text
                            // already appear in one row.
                            if (objMchooser.SelectedIENs[index] == strDrugName1) {
                                if (strOther == strOtherText) {
                                    MessageBox.Show("The '" + strDrugName2 + "' substance '" + strOther + "' is already on the " +
                                        "substances list and will not be duplicated.", "Duplicate item", MessageBoxButtons.OK,
                                        MessageBoxIcon.Warning);
                                    blValid = false;
                                }
                            }
                        } else {
                            if (objMchooser.SelectedIENs[index] == strDrugName1) {
                                MessageBox.Show("The substance '" + strDrugName2 + "' is already on the substances list " + 
                                    "and will not be duplicated.", "Duplicate item", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                blValid = false;
                            }
                        }
                    }


                    if (blValid == true) {
                        ListViewItem theItem = this.lvSASubstances.Items.Add(index.ToString());
                        theItem.SubItems.Add(objMchooser.SelectedIENs[index]);
                        theItem.SubItems.Add(objMchooser.SelectedItems[index]);
                        theItem.SubItems.Add("");
                        theItem.SubItems.Add(objMchooser.SelectedIENs[index]);
                        theItem.SubItems.Add(strOther);
                    }
                }
            }catch (Exception theException) {

                MSC.VC.Common.Utility.ShowError(theException.Message);
            } finally {
                objMchooser.Dispose();
                theOther.Dispose();
            }

        }


        private void chkMethodOverdose_CheckedChanged(object sender, System.EventArgs e) {
            try {			
                this.SetDataChanged(true);
                // Checking overdose shows and enables grpOD and unchecks Unknown. Unchecking only
                // hides and disables the group, so the rows already in lvODUsing stay.
                if (this.chkMethodOverdose.Checked == true) {
                    this.grpOD.Visible = true;
                    this.grpOD.Enabled = true;
                    this.CheckMethods();
                }else {
                    this.grpOD.Visible = false;
                    this.grpOD.Enabled = false;
                }
            }catch (Exception theException) {
                MSC.VC.Common.Utility.ShowError(theException.Message);
            }
        }

        private void chkMethodOther_CheckedChanged(object sender, System.EventArgs e) {
            // CHECK FOR OTHER ENTRIES HERE 
            try {			
                // set the changed flag
                this.SetDataChanged(true);
                // Checking opens txtMethodOther, gives it focus and unchecks Unknown. Unchecking
                // clears its text, so no hidden description is kept.
                if (this.chkMethodOther.Checked == true) {
                    this.txtMethodOther.ReadOnly = false;
                    this.txtMethodOther.Enabled = true;
                    this.txtMethodOther.Visible = true;
                    this.txtMethodOther.Focus();
                    this.CheckMethods();
                }else {
                    this.txtMethodOther.Clear();
                    this.txtMethodOther.ReadOnly = true;
                    this.txtMethodOther.Enabled = false;
                    this.txtMethodOther.Visible = false;
                }
            }catch (Exception theException) {
                MSC.VC.Common.Utility.ShowError(theException.Message);
            }
        }

        private void chkSAAlcoholAndDrugs_CheckedChanged(object sender, System.EventArgs e) {
            try {			
                // set the changed flag
                this.SetDataChanged(true);
                // Checking alcohol-and-drugs unchecks None and Unknown, so only one of the three
                // substance answers stays checked. Unchecking hides grpSubstanceUse but leaves
                // lvSASubstances untouched.
                if (this.chkSAAlcoholAndDrugs.Checked == true) {
                    this.grpSubstanceUse.Enabled = true;
                    this.grpSubstanceUse.Visible = true;
                    this.chkSANone.Checked = false;
                    this.chkSAUnknown.Checked = false;
                }else {
                    this.grpSubstanceUse.Enabled = false;
                    this.grpSubstanceUse.Visible = false;
                }
            }catch (Exception theException) {
                MSC.VC.Common.Utility.ShowError(theException.Message);
            }
        }

        private void chkSANone_CheckedChanged(object sender, System.EventArgs e) {
            try {			
                // set the changed flag
                this.SetDataChanged(true);
                // Only the checked state does anything, so unchecking None can leave all three
                // boxes unchecked. Setting the other boxes to false raises their CheckedChanged
                // events; because they then read false, chkSAAlcoholAndDrugs_CheckedChanged takes
                // its else branch and hides grpSubstanceUse without changing any other box, so no
                // loop results.
                if (this.chkSANone.Checked == true) {
                    this.chkSAUnknown.Checked = false;
                    this.chkSAAlcoholAndDrugs.Checked = false;
                }
            }catch (Exception theException) {
                MSC.VC.Common.Utility.ShowError(theException.Message);
            }
        }

        private void chkSAUnknown_CheckedChanged(object sender, System.EventArgs e) {
            try {			
                // set the changed flag
                this.SetDataChanged(true);
                // This mirrors chkSANone_CheckedChanged: checking Unknown clears None and
                // alcohol-and-drugs, and their handlers run with a false state and set nothing
                // further.
                if (this.chkSAUnknown.Checked == true) {
                    this.chkSANone.Checked = false;
                    this.chkSAAlcoholAndDrugs.Checked = false;
                }
            }catch (Exception theException) {
                MSC.VC.Common.Utility.ShowError(theException.Message);
            }
        }

        private void chkCFOther_CheckedChanged(object sender, System.EventArgs e) {
            // CHECK FOR OTHER ENTRIES HERE
            try {			
                // set the changed flag
                this.SetDataChanged(true);
                // Checking Other opens txtCFOther and unchecks the Unknown factor through CheckCF.
                // Unchecking clears the text so it is not kept while hidden.
                if (this.chkCFOther.Checked == true) {
                    this.txtCFOther.ReadOnly = false;
                    this.txtCFOther.Visible = true;
                    this.txtCFOther.Enabled = true;
                    this.CheckCF();
                }else {
                    this.txtCFOther.Clear();
                    this.txtCFOther.ReadOnly = true;
                    this.txtCFOther.Visible = false;
                    this.txtCFOther.Enabled = false;
                }
            }catch (Exception theException) {
                MSC.VC.Common.Utility.ShowError(theException.Message);
            }

        }

        private void btnODUsingClear_Click(object sender, System.EventArgs e) {
            try {			
                DialogResult response = MessageBox.Show("Really clear the Overdosed Using list?", "Confirm Clear", 
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                // With a Yes/No box, any answer other than No clears lvODUsing and marks the form
                // changed.
                if (response == DialogResult.No)
                    return;

                this.SetDataChanged(true);
                this.lvODUsing.Items.Clear();
            }catch (Exception theException) {
                MSC.VC.Common.Utility.ShowError(theException.Message);
            }
        }

        private void btnSAClear_Click(object sender, System.EventArgs e) {
            try {			
                // get confirmation to clear
                DialogResult response = MessageBox.Show("Really clear the Substance Used list?", "Confirm Clear", 
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                // This uses the same confirmation as the overdose list. A Yes clears
                // lvSASubstances and sets the changed flag.
                if (response == DialogResult.No)
                    return;

                this.SetDataChanged(true);
                this.lvSASubstances.Items.Clear();
            }catch (Exception theException) {
                MSC.VC.Common.Utility.ShowError(theException.Message);
            }
        }

        private void btnODUsingEdit_Click(object sender, System.EventArgs e) {
            // The selection check comes before the dialog is built, because the constructor reads
            // cell [5] of the first selected row as its starting text.
            if (this.lvODUsing.SelectedItems.Count <= 0)
                return;

            MSC.VC.Common.frmInputFreeText theOther = new MSC.VC.Common.frmInputFreeText(this.lvODUsing.SelectedItems[0].SubItems[5].Text, "Enter the name of the overdose drug:", 
                "Enter other overdose drug", 255);
            try {                        

                if(this.lvODUsing.SelectedItems.Count > 0) {
                    // Only rows whose display name starts with "OTHER" open the dialog; other rows
                    // are ignored without a message. A cancel or blank input leaves the cell as it
                    // was. Otherwise cell [5] is replaced and the form is marked changed, and the
                    // new text is not checked against other rows for duplicates.
                    if(this.lvODUsing.SelectedItems[0].SubItems[2].Text.Length >= 5) {
                        if ( this.lvODUsing.SelectedItems[0].SubItems[2].Text.Trim().ToUpper().Substring(0,5) == "OTHER") {
                            theOther.ShowDialog(this);

                            if(theOther.Cancelled == true || theOther.UserInput == null || theOther.UserInput.Trim() == "") {
                                return;
                            }else {
                                this.SetDataChanged(true);
                                this.lvODUsing.SelectedItems[0].SubItems[5].Text = theOther.UserInput;
                                this.lvODUsing.Refresh();
                            }											
                        }
                    }

                }



            }catch (Exception theException) {
                MSC.VC.Common.Utility.ShowError(theException.Message);
            } finally {
                // The dialog is disposed whether the edit was applied, cancelled or failed.
                theOther.Dispose();
            }
        }
    }
}
