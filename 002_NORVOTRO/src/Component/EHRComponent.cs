/*
 * A COM-registered Windows Forms control that hosts the WPF MainView in an ElementHost filling the
 * whole control, with a MainViewModel as the view's data context. The constructor builds the view
 * and subscribes to NOTIFY.VPOV. That event's handler brings the control forward through
 * Context.Vim, but only once the encounter is prepared. Problems load at creation only when a
 * patient handle is set. Dispose drops the event subscription and calls VCInit.ReleaseAll.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using NORVOTRO.Util;
using NORVOTRO.ViewModel;
using MSC.VC.ActiveForms;
using MSC.VC.Common;
using CDACommon.VueCentric;
using MSC.VC.Common.VueCentric.Events;
using Application = System.Windows.Application;

namespace NORVOTRO.Component
{
    [ProgId("NORVOTRO.IPL")]
    [Guid("507CBBE5-C047-4F45-B685-D97614A63528")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class EHRComponent : TvcBaseForm
    {
        private MainViewModel _mainViewModel;
        private ElementHost elementHost;
        /// <summary>
        /// The event subscriptions are registered against this type and released in Dispose.
        /// </summary>
        private readonly VcEvents _events = new VcEvents(typeof(EHRComponent));
        private System.ComponentModel.IContainer components = null;
        
        public EHRComponent()
        {
            InitializeComponent();
            _createMainView();
            _events.Subscribe("NOTIFY.VPOV", new Action<string, string>(OnNotifyVpov));
        }

        public void OnNotifyVpov(string eventType, string eventStub)
        {
            // While the encounter is not prepared, the notification is ignored.
            if (Context.Encounter.Prepared)
                Context.Vim.BringToFront(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            _events.Dispose();
            VCInit.ReleaseAll();
            base.Dispose(disposing);
        }

        private void _createMainView()
        {
            LoadHelper.ClearFpError();
            var mainView = new View.MainView();
            _mainViewModel = new MainViewModel(this);
            mainView.DataContext = _mainViewModel;
            LoadHelper.ClearFpError();
            elementHost.Child = mainView;
            // With a patient handle of 0, no problems are loaded at this point.
            if (Context.Patient.Handle != 0)
                _mainViewModel?.LoadProblems();
        }

        private void EHRComponent_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            Help.ShowHelp(this, HelpFile);
        }

        private void elementHost_VisibleChanged(object sender, EventArgs e)
        {
            // Because of this null check, a visibility change never builds a second view: the view
            // is created only while no view model exists.
            if (_mainViewModel == null) _createMainView();
        }

        private void InitializeComponent()
        {
            elementHost = new ElementHost();
            SuspendLayout();
            // 
            // elementHost
            // 
            elementHost.Dock = DockStyle.Fill;
            elementHost.Location = new Point(0, 0);
            elementHost.Name = "elementHost";
            elementHost.Size = new Size(862, 429);
            elementHost.TabIndex = 0;
            elementHost.Text = "elementHost";
            elementHost.VisibleChanged += new EventHandler(elementHost_VisibleChanged);
            elementHost.HelpRequested += new HelpEventHandler(EHRComponent_HelpRequested);
            elementHost.Child = null;
            // 
            // EHRComponent
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(elementHost);
            HelpFile = "NORVOTRO.chm";
            Name = "EHRComponent";
            Size = new Size(862, 429);
            HelpRequested += new HelpEventHandler(EHRComponent_HelpRequested);
            ResumeLayout(false);
        }
    }
}
