/*
 * Shows a clinical information reconciliation button that the host application loads as a COM
 * control, and keeps its color, count and tooltip in step with the selected patient. Session
 * events from the host reset the button or subscribe to a per-patient event key, and encounter
 * events carrying that key refresh the count through a remote call. Clicking the button builds a
 * reconciliation pane once and reuses it while it stays open. The pane's Closed handler clears it
 * so the next click starts fresh.
 */
using sydeLor.Util;
using sydeLor.ViewModel;
using sydeLor.Views;
using CIA_CSS;
using CSS_Encounter;
using CSS_Patient;
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using VACS.Common;

namespace sydeLor
{
    [ComVisible(true)]
    [ProgId("SYDELOR.CIRCTRL")]
    [Guid("9FE430B6-8240-4020-9EEA-C5AD5A00B5B6")]
    public class CIRCtrl : MSC.VC.ActiveForms.TvcBaseForm, ICSS_EncounterEvents, ICSS_SessionEvents
    {
        // ReSharper disable InconsistentNaming
        private const string RED_LOGO = "sydeLor.Resources.RedCir.png";
        private const string GRN_LOGO = "sydeLor.Resources.GrnCir.png";
        /// <summary>
        /// Sentinel event type that lets UpdateCIRButton refresh for the current patient without a
        /// matching per-patient event.
        /// </summary>
        private const string INTERNAL_REFRESH = "INTERNAL";
        // ReSharper restore InconsistentNaming
        private static readonly Assembly SydelorAssembly = Assembly.GetExecutingAssembly();

        // The window is kept in an object field, so the control loads where WPF cannot (Mono).
        private object _pane;
        private CIRPane _dlg { get { return (CIRPane)_pane; } set { _pane = value; } }
        public Button btnCIR;
        private ToolTip ToolTip;
        private ICSS_Patient Patient { get { return MSC.VC.Common.VCInit.VCPatient(); } }
        private ICSS_Session Session { get { return MSC.VC.Common.VCInit.VCSession(); } }
        /// <summary>
        /// Holds "CIR.&lt;patient handle&gt;" while subscribed. An empty value means there is no
        /// subscription to remove.
        /// </summary>
        private string _ccdaEventKey = string.Empty;
        private System.ComponentModel.IContainer components = null;

        public CIRCtrl()
        {
            // Must run before UpdateCIRButton, which uses btnCIR and ToolTip created here.
            InitializeComponent();
            HelpFile = "SYDELOR.chm";
            // setup btnCIR
            UpdateCIRButton(INTERNAL_REFRESH);
        }

        /// <summary>
        /// A missing resource leaves the current image in place.
        /// </summary>
        private void LoadButtonImage(string logo)
        {
            var strm = SydelorAssembly.GetManifestResourceStream(logo);
            if (strm == null) return;
            var old = btnCIR.Image;
            using (strm)
            using (var img = Image.FromStream(strm)) btnCIR.Image = new Bitmap(img);
            // The previous image is disposed only after the button points at the new one.
            if (old != null) old.Dispose();
        }

        private void btnCIR_Click(object sender, EventArgs e)
        {
            if ((Patient == null) || (Patient.Handle == 0))
            {
                MSC.VC.Common.Utility.ShowError(Keys.UserMessages.SelectPatient, "CIR Tool");
                return;
            }
            // A background STA thread runs Worker.DoWork while the pane is built or restored. Each
            // branch stops and joins it in a finally block, even if that step throws.
            var logFocus = new Worker();
            var logFocusThread = new Thread(logFocus.DoWork);
            logFocusThread.SetApartmentState(ApartmentState.STA);
            logFocusThread.IsBackground = true;
            logFocusThread.Start();
            Application.DoEvents();

            // If the dialog object is null, this must be the first time this has been executed this session
            if (_dlg == null)
            {
                try
                {
                    // CreateInstance returns null if the type is not found, which is why the view
                    // model wiring below is guarded.
                    var ViewModel = (CIRPaneViewModel)SydelorAssembly.CreateInstance("sydeLor.ViewModel.CIRPaneViewModel");
                    _dlg = new CIRPane(ViewModel);
                    if (ViewModel != null) 
                    {
                        ViewModel.CirPane = _dlg;
                        _dlg.DataContext = ViewModel;
                        _dlg.CirPaneVM = ViewModel;
                    }

                    // ReSharper disable once PossibleNullReferenceException
                    _dlg.Closed += CirPane_Closed;
                }
                finally
                {
                    logFocus.RequestStop();
                    logFocusThread.Join();
                }
                // Shown only after the worker thread has been joined.
                _dlg.ShowDialog(); 
            }
            else
            {
                try
                {
                    // A minimized pane is restored before Activate brings it forward.
                    if (_dlg.WindowState == System.Windows.WindowState.Minimized)
                    {
                        _dlg.WindowState = System.Windows.WindowState.Normal;
                    }
                }
                finally
                {
                    logFocus.RequestStop();
                    logFocusThread.Join();
                }
                _dlg.Activate();
            }
        }

        /// <summary>
        /// Detaching the handler and clearing the field makes the next click build a fresh pane.
        /// The patient's ordering lock, which the medication section's order actions keep while
        /// the pane is open, is released with it.
        /// </summary>
        private void CirPane_Closed(object sender, EventArgs e)
        {
            _dlg.Closed -= CirPane_Closed;
            _dlg = null;
            ViewModel.Medications.MedsOrderProcessor.UnlockPatient();
        }

        private RecCount NotReconciledCount()
        {
            // The reply is expected as "total^reconciled". For example, "12^9" gives Total 12 and
            // Reconciled 9.
            var ret = MSC.VC.Common.VCInit.CallRPCStr("BEHOCIR GETNUM", Patient.Handle);

            var rc = new RecCount();

            // An empty reply yields null, and the caller treats null as having no data to show.
            if (ret.IsEmpty()) return null;

            var recStat = ret.Split('^');
            rc.Total = Convert.ToInt16(recStat[0]);
            rc.Reconciled = Convert.ToInt16(recStat[1]);
            return rc;
        }


        /// <summary>
        /// BtnCIR initial setup after selecting a new patient
        /// </summary>
        private void InitBtnCIR()
        {
            // Also used when there is no patient or no count, so the button falls back to the
            // green "CIR" state.
            ToolTip.ToolTipTitle = @"Clinical Information Reconciliation (CIR)";
            ToolTip.SetToolTip(btnCIR, "When patient defined, reconciled data is reported here.\r\n\r\n" + AppVersion());

            LoadButtonImage(GRN_LOGO);
            btnCIR.Text = @"CIR";
        }

        private static string AppVersion()
        {
            var assy = Assembly.GetExecutingAssembly();
            var asmName = assy.GetName();
            var ver = asmName.Version;
            return "SYDELOR Ver: " + ver;
        }

        private void CCDAEventUnsubscribe()
        {
            if (!string.IsNullOrEmpty(_ccdaEventKey))
            {
                Session.EventUnsubscribe(_ccdaEventKey, this);
                // Clearing the key makes repeated calls do nothing.
                _ccdaEventKey = string.Empty;
            }
        }

        #region ICSS_SessionEvents

        public void Canceled()
        {
            CCDAEventUnsubscribe();
            InitBtnCIR();
        }

        public void Committed()
        {
            // Any earlier patient's key is dropped first, so only one key is subscribed at a time.
            CCDAEventUnsubscribe();
            if ((Patient == null) || (Patient.Handle == 0)) return;
            UpdateCIRButton(INTERNAL_REFRESH);

            // Subscribing to event
            _ccdaEventKey = "CIR." + Patient.Handle;
            Session.EventSubscribe(_ccdaEventKey, this);
        }

        public string Pending(bool silent)
        {
            // Resets the button the same way Canceled does and returns an empty string.
            CCDAEventUnsubscribe();
            InitBtnCIR();
            return "";
        }

        #endregion ICSS_SessionEvents

        #region ICSS_EncounterEvents

        public void EventCallback(string eventType, string eventStub)
        {
            // Filtering by patient happens in UpdateCIRButton, not here.
            UpdateCIRButton(eventType);
        }

        public void RPCCallback(int handle, string data)
        {
        }

        public void RPCCallbackError(int handle, int errorCode, string errorText)
        {
        }

        #endregion ICSS_EncounterEvents

        /// <summary>
        /// Updates the CIR button for the current patient
        /// </summary>
        private void UpdateCIRButton(string eventType)
        {
            if ((Patient == null) || (Patient.Handle == 0))
            {
                InitBtnCIR();
                return;
            }
            // Not for anybody else's patient but mine
            if (!((eventType == @"CIR." + Patient.Handle) || (eventType == INTERNAL_REFRESH))) return;

            // Calls the remote procedure on every accepted refresh.
            var stat = NotReconciledCount();

            if (stat == null)  //Didn't get anything back
            {
                InitBtnCIR();
                return;
            }

            ToolTip.ToolTipTitle = @"- Reconciled -";
            ToolTip.SetToolTip(btnCIR, string.Format("{0} Reconciled / {1} Total", stat.Reconciled,
                stat.Total));
            // some not reconciled
            if (stat.Reconciled != stat.Total)
            {
                LoadButtonImage(RED_LOGO);
                btnCIR.Text = (stat.Total - stat.Reconciled).ToString();
                return;
            }
            LoadButtonImage(GRN_LOGO);
            btnCIR.Text = $@"{stat.Total}";
        }

		private void CIRCtrl_HelpRequested(object sender, HelpEventArgs hlpevent)
		{
			Help.ShowHelp(this, HelpFile );
		}

        protected override void Dispose(bool disposing)
        {
            // The components container owns the ToolTip, so disposing it releases the tooltip too.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires the click and help handlers. The 50 by 50 button is anchored on all sides, so it
        /// resizes with the control.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CIRCtrl));
            this.ToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.btnCIR = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // ToolTip
            // 
            this.ToolTip.IsBalloon = true;
            this.ToolTip.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.ToolTip.ToolTipTitle = "Clinical Indication Reconciliation";
            // 
            // btnCIR
            // 
            this.btnCIR.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCIR.BackColor = System.Drawing.Color.Transparent;
            this.btnCIR.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnCIR.FlatAppearance.BorderSize = 0;
            this.btnCIR.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btnCIR.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btnCIR.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnCIR.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCIR.ForeColor = System.Drawing.Color.Black;
            this.btnCIR.Image = ((System.Drawing.Image)(resources.GetObject("btnCIR.Image")));
            this.btnCIR.Location = new System.Drawing.Point(0, 0);
            this.btnCIR.Margin = new System.Windows.Forms.Padding(1);
            this.btnCIR.Name = "btnCIR";
            this.btnCIR.Size = new System.Drawing.Size(50, 50);
            this.btnCIR.TabIndex = 0;
            this.btnCIR.UseVisualStyleBackColor = false;
            this.btnCIR.Click += new System.EventHandler(this.btnCIR_Click);
            // 
            // CIRCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.BackColor = System.Drawing.SystemColors.ControlLight;
            this.Controls.Add(this.btnCIR);
            this.Name = "CIRCtrl";
            this.Size = new System.Drawing.Size(50, 50);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.CIRCtrl_HelpRequested);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Parsed result of NotReconciledCount. The red count shown on the button is Total minus
        /// Reconciled.
        /// </summary>
        private class RecCount
        {
            public int Total;
            public int Reconciled;
        }
    }
}
