/*
 * Declares the control fields and private state of a Windows Forms dialog whose controls cover
 * case details, method, substance use, contributing factors and a narrative. It also owns the
 * dispose path that cleans up the form. The fields are held on the class so that every member of
 * the partial form can share them. Dispose lets go of the spell checker, session, user, patient
 * and site objects first, releasing any that are COM objects. Only after that does it dispose the
 * designer components and the base form, and then it forces a garbage collection.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using ListViewSorter;
using GalvoZa.BEH;
using GalvoZa.BEH.DataAccess;
using GalvoZa.BEH.Functions;
using GalvoZa.BEH.ALVOVIK.SUICIDE;

namespace GalvoZa.BEH.ALVOVIK.SUICIDE {
    public partial class frmSuicideInfo : System.Windows.Forms.Form {
        private const string ModuleName = "frmSuicideInfo";

        #region "Controls"
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TabControl tabSuicide;
        private System.Windows.Forms.TabPage tabMethod;
        private System.Windows.Forms.TabPage tabSubstanceUse;
        private System.Windows.Forms.TabPage tabContrib;
        private System.Windows.Forms.TabPage tabNarrative;
        private System.Windows.Forms.GroupBox grpOD;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.TextBox txtCaseNumber;
        private System.Windows.Forms.ComboBox cboRelationshipStatus;
        private System.Windows.Forms.ComboBox cboPreviousAttempts;
        private System.Windows.Forms.ComboBox cboLocationOfAct;
        private System.Windows.Forms.ComboBox cboSelfDestructiveAct;
        private System.Windows.Forms.CheckBox chkMethodGunshot;
        private System.Windows.Forms.CheckBox chkMethodHanging;
        private System.Windows.Forms.CheckBox chkMethodMotorVehicle;
        private System.Windows.Forms.CheckBox chkMethodJumping;
        private System.Windows.Forms.CheckBox chkMethodStabbing;
        private System.Windows.Forms.CheckBox chkMethodCarbonMonoxide;
        private System.Windows.Forms.CheckBox chkMethodOverdose;
        private System.Windows.Forms.CheckBox chkMethodOther;
        private System.Windows.Forms.TextBox txtMethodOther;
        private System.Windows.Forms.ListView lvODUsing;
        private System.Windows.Forms.Button btnODUsingAdd;
        private System.Windows.Forms.Button btnODUsingDelete;
        private System.Windows.Forms.Button btnODUsingClear;
        private System.Windows.Forms.CheckBox chkSANone;
        private System.Windows.Forms.Button btnSAClear;
        private System.Windows.Forms.Button btnSADelete;
        private System.Windows.Forms.Button btnSAAdd;
        private System.Windows.Forms.ListView lvSASubstances;
        private System.Windows.Forms.CheckBox chkCFOccEduProblem;
        private System.Windows.Forms.CheckBox chkCFVictimPast;
        private System.Windows.Forms.CheckBox chkCFVictimCurrent;
        private System.Windows.Forms.CheckBox chkCFDeathOfFriendOrRelative;
        private System.Windows.Forms.CheckBox chkCFSuicideFriendOrRelative;
        private System.Windows.Forms.CheckBox chkCFPhysical;
        private System.Windows.Forms.CheckBox chkCFMental;
        private System.Windows.Forms.CheckBox chkCFFinancial;
        private System.Windows.Forms.CheckBox chkCFDivorce;
        private System.Windows.Forms.CheckBox chkCFSubstanceAbuse;
        private System.Windows.Forms.TextBox txtCFOther;
        private System.Windows.Forms.CheckBox chkCFOther;
        private System.Windows.Forms.CheckBox chkCFUnknown;
        private System.Windows.Forms.CheckBox chkCFLegal;
        private System.Windows.Forms.TextBox txtNarrative;
        private System.Windows.Forms.CheckBox chkMethodUnknown;
        private System.Windows.Forms.Button btnODUsingEdit;
        private System.Windows.Forms.Button btnSAEdit;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox txtEduOther;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ComboBox cboEducation;
        private System.Windows.Forms.ComboBox cboEmploymentStatus;
        private System.Windows.Forms.TextBox txtActLocation;
        private System.Windows.Forms.GroupBox grpSubstanceUse;
        private System.Windows.Forms.CheckBox chkSAAlcoholAndDrugs;
        private System.Windows.Forms.CheckBox chkSAUnknown;
        private System.Windows.Forms.Label lblHighestGrade;
        private System.Windows.Forms.Button btnExit;
        private System.Windows.Forms.Button btnPrint;
        private System.Windows.Forms.Button btnDelete;
        private System.Windows.Forms.Label lblOtherLocation;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox txtDisposition2;
        private System.Windows.Forms.Label lblLethality;
        private System.Windows.Forms.ComboBox cboLethality;
        private System.Windows.Forms.Label lblOtherDisposition;
        private System.Windows.Forms.Button btnSpellCheckNarrative;
        private MSC.VC.Common.CtlMaskedDatePicker mdpDateOfAct;
        private ctlDataSelector cdsProvider;
        private ctlDataSelector cdsCommunity;
        private ctlDataSelector cdsDisposition;
        #endregion

        #region "Private Members"
        /// <summary>
        /// Dispose releases this reference and the user, patient and site references below with
        /// Marshal.ReleaseComObject when they are COM objects, and then sets each one to null.
        /// </summary>
        private CIA_CSS.ICSS_Session eSession;
        private CSS_User.ICSS_User eUser;
        /// <summary>
        /// Dispose starts with a null check, so when this field is still null from its initializer
        /// the release step is skipped.
        /// </summary>
        private CSS_Patient.ICSS_Patient ePatient = null;
        private CSS_Site.ICSS_Site eSite;
        /// <summary>
        /// Both flags start out false. blSaved gets no initializer, so it takes the language
        /// default of false.
        /// </summary>
        private bool blDataChanged = false;
        private bool blSaved;
        private string strOp;
        private string IEN;
        private string CRLF;
        /// <summary>
        /// The provider, community and disposition selectors are declared above, next to these
        /// three flags with matching names. Nothing in the shown code links a flag to its selector,
        /// though.
        /// </summary>
        private bool blDisplaying = false; //to distinguish somewhere whether or not data is being dispayed
        private bool isProviderIEN = false;
        private bool isCommunityIEN = false;
        private bool isDispositionIEN = false;
        /// <summary>
        /// blCancelled is the only public field in this block. Code holding a reference to the form
        /// can read it or set it directly.
        /// </summary>
        public  bool blCancelled = false;
        private SuicideLibrary.MHSS_SUICIDE_FORMS_DataFields_Definition _mhssSuicideFormsRecord;
        private SuicideLibrary.MHSS_SUICIDE_FORMS_DataFields_Definition _newMhssSuicideFormsRecord;
        private FormIENsDefinition FormIENs;
        private GalvoZa.BEH.MDAO.FORMS.ctlALVOVIKPatientFooter _pf;
        /// <summary>
        /// Starts out false, so the form treats the user as having no delete key until something
        /// sets this field to true.
        /// </summary>
        private bool UserHasDeleteKey = false;
        private SuicideLibrary SuiLib;
        #endregion

        #region Class Constructor Members

        /// <summary>
        /// Releases the form's external objects before the designer components and the base form.
        /// It runs both when disposing is true and when it is false. The COM release calls
        /// therefore happen on both paths, while the components are disposed only on the explicit
        /// path.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // SuiLib is set to null and nothing more; it is not released or disposed here.
            SuiLib = null;
            // Marshal.ReleaseComObject throws ArgumentException when its argument is not a COM
            // object, so IsComObject guards each call. Setting each field to null after release
            // means a second Dispose call finds null and skips it. It also keeps the released
            // wrapper from being used again.
            if (SpellChecker != null) {if (Marshal.IsComObject(SpellChecker)) Marshal.ReleaseComObject(SpellChecker); SpellChecker = null;}
            if (eSession != null) {if (Marshal.IsComObject(eSession)) Marshal.ReleaseComObject(eSession); eSession = null;}
            if (eUser != null) { if (Marshal.IsComObject(eUser)) Marshal.ReleaseComObject(eUser); eUser = null; }
            if (ePatient != null) { if (Marshal.IsComObject(ePatient)) Marshal.ReleaseComObject(ePatient); ePatient = null; }
            if (eSite != null) { if (Marshal.IsComObject(eSite)) Marshal.ReleaseComObject(eSite); eSite = null; }
            // When disposing is false the call comes from the finalizer. Other managed objects may
            // already have been finalized at that point, so the components container is disposed
            // only when disposing is true.
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            // The base Form.Dispose runs after the form's own cleanup, so the fields above are
            // already released or nulled by the time the form's handle and controls are torn down.
            base.Dispose(disposing);
            // Forces a full garbage collection on every dispose. Any unreachable wrappers and
            // controls left over from the steps above are then collected at once, rather than at
            // the runtime's next scheduled collection.
            GC.Collect();
        }
        #endregion
    }
}
