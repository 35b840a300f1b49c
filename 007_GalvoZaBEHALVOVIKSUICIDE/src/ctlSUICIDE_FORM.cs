/*
 * Shows a list of suicide form records in a read-only grid, either for the patient in the current
 * context or for every patient within a chosen date range. On load, InitControl gets the session,
 * patient and user services, reads the coded-field definitions from the MHSS SUICIDE FORMS file,
 * and then applies the mode. SetMode rebuilds the grid styles through InitGrid, which fills a
 * fresh GRIDDATA table through InitGridDS, which in turn reads server records through
 * GetSuicideLVRecords. The Add and Edit buttons open frmSuicideInfo as a modal dialog and reload
 * the grid once it closes. Committed reloads the grid when the patient context changes, and the
 * RowSwitching flag keeps programmatic row selection from re-entering the current-cell handler.
 */
using System;
using System.Windows.Forms;
using MSC.VC.Common;
using MSC.VC.ActiveForms;
using IHS_BEH_MRU_FUNCTIONS;
using CIA_CSS;
using CSS_Patient;
using CSS_User;
using IHSCMDAOLib;

using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Runtime.InteropServices;


namespace GalvoZa.BEH.ALVOVIK.SUICIDE
{
	/// <summary>
	/// Lists suicide forms for the current patient or for a date range.
	/// </summary>
	[Guid("A47DFD65-4878-4635-A4F3-E9122CFCC453")]
	public class ctlSUICIDE_FORM : TvcBaseForm, ICSS_PatientEvents
	{
		#region Designer Constants

		/// <summary>
		/// Passed as the source name to every Utility.ShowError call in this control.
		/// </summary>
		private const string ModuleName = "IHS_BEH_SUICDE_CONTROLS_SUICIDE_FORM";

		#endregion

		#region Designer Variables

		private System.Windows.Forms.Button btnEdit;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.DataGrid grdSuicide;
		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.GroupBox grpDateRange;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.DateTimePicker dtpStartDate;
		private System.Windows.Forms.DateTimePicker dtpEndDate;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button btnDisplay;
		private System.Windows.Forms.Label lblMode;
		private System.ComponentModel.IContainer components = null;

		#endregion

		/// <summary>
		/// Filled by SetContext and released in Dispose; gPatient.Handle greater than zero is how
		/// the control decides whether a patient is selected.
		/// </summary>
		private CIA_CSS.ICSS_Session gSession;
		private CSS_Patient.ICSS_Patient gPatient;
		private CSS_User.ICSS_User gUser;

		#region Default Methods

		/// <summary>
		/// If InitializeComponent throws, the error is shown and the constructor returns early, so
		/// HelpFile is left unset.
		/// </summary>
		public ctlSUICIDE_FORM()
		{
			try
			{
				//   This call is required by the Windows.Forms Designer.
				InitializeComponent();
			}
			catch(System.Exception x){
				Utility.ShowError(x.Message, ModuleName);
				return;
			}

			HelpFile = "Suicide_Form.chm";
		}		


		/// <summary>
		/// Releases the COM wrappers for the session, patient and user services before disposing
		/// the designer components, then forces a garbage collection; any error is shown in a
		/// message box rather than rethrown.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			try
			{
				SuiLib = null;
				SPTLib = null;

				if(gSession != null)
				{
					if (System.Runtime.InteropServices.Marshal.IsComObject(gSession)) System.Runtime.InteropServices.Marshal.ReleaseComObject(gSession);
					gSession = null;
				}

				if(gPatient != null)
				{
					if (System.Runtime.InteropServices.Marshal.IsComObject(gPatient)) System.Runtime.InteropServices.Marshal.ReleaseComObject(gPatient);
					gPatient = null;
				}

				if(gUser != null)
				{
					if (System.Runtime.InteropServices.Marshal.IsComObject(gUser)) System.Runtime.InteropServices.Marshal.ReleaseComObject(gUser);
					gUser = null;
				}

				if( disposing )
				{
					if(components != null)
					{
						components.Dispose();
					}
				}
				base.Dispose( disposing );

				System.GC.Collect();
			}
			catch(Exception x)
			{
				MessageBox.Show(this, x.Message);
			}
		}

		#endregion

		#region Windows Designer Generated Code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblTitle = new System.Windows.Forms.Label();
			this.btnEdit = new System.Windows.Forms.Button();
			this.btnAdd = new System.Windows.Forms.Button();
			this.grdSuicide = new System.Windows.Forms.DataGrid();
			this.grpDateRange = new System.Windows.Forms.GroupBox();
			this.btnDisplay = new System.Windows.Forms.Button();
			this.dtpEndDate = new System.Windows.Forms.DateTimePicker();
			this.label2 = new System.Windows.Forms.Label();
			this.dtpStartDate = new System.Windows.Forms.DateTimePicker();
			this.label1 = new System.Windows.Forms.Label();
			this.lblMode = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.grdSuicide)).BeginInit();
			this.grpDateRange.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblTitle
			// 
			this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblTitle.ForeColor = System.Drawing.Color.Black;
			this.lblTitle.Location = new System.Drawing.Point(0, 0);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size(144, 24);
			this.lblTitle.TabIndex = 3;
			this.lblTitle.Text = "Suicide Entry";
			this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnEdit
			// 
			this.btnEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnEdit.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnEdit.Location = new System.Drawing.Point(636, 288);
			this.btnEdit.Name = "btnEdit";
			this.btnEdit.Size = new System.Drawing.Size(90, 30);
			this.btnEdit.TabIndex = 2;
			this.btnEdit.Text = "&Edit/View";
			this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
			// 
			// btnAdd
			// 
			this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnAdd.Location = new System.Drawing.Point(738, 288);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(90, 30);
			this.btnAdd.TabIndex = 3;
			this.btnAdd.Text = "&New Form";
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// grdSuicide
			// 
			this.grdSuicide.AllowNavigation = false;
			this.grdSuicide.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.grdSuicide.BackgroundColor = System.Drawing.Color.White;
			this.grdSuicide.CaptionVisible = false;
			this.grdSuicide.DataMember = "";
			this.grdSuicide.HeaderBackColor = System.Drawing.SystemColors.ActiveCaption;
			this.grdSuicide.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.grdSuicide.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.grdSuicide.Location = new System.Drawing.Point(4, 48);
			this.grdSuicide.Name = "grdSuicide";
			this.grdSuicide.ReadOnly = true;
			this.grdSuicide.Size = new System.Drawing.Size(835, 236);
			this.grdSuicide.TabIndex = 1;
			this.grdSuicide.CurrentCellChanged += new System.EventHandler(this.grdSuicide_CurrentCellChanged);
			this.grdSuicide.Click += new System.EventHandler(this.grdSuicide_Click);
			this.grdSuicide.DoubleClick += new System.EventHandler(this.grdSuicide_DoubleClick);
			// 
			// grpDateRange
			// 
			this.grpDateRange.Controls.Add(this.btnDisplay);
			this.grpDateRange.Controls.Add(this.dtpEndDate);
			this.grpDateRange.Controls.Add(this.label2);
			this.grpDateRange.Controls.Add(this.dtpStartDate);
			this.grpDateRange.Controls.Add(this.label1);
			this.grpDateRange.ForeColor = System.Drawing.Color.Firebrick;
			this.grpDateRange.Location = new System.Drawing.Point(144, 0);
			this.grpDateRange.Name = "grpDateRange";
			this.grpDateRange.Size = new System.Drawing.Size(424, 48);
			this.grpDateRange.TabIndex = 0;
			this.grpDateRange.TabStop = false;
			this.grpDateRange.Text = "Data View";
			// 
			// btnDisplay
			// 
			this.btnDisplay.ForeColor = System.Drawing.Color.Black;
			this.btnDisplay.Location = new System.Drawing.Point(360, 16);
			this.btnDisplay.Name = "btnDisplay";
			this.btnDisplay.Size = new System.Drawing.Size(56, 23);
			this.btnDisplay.TabIndex = 2;
			this.btnDisplay.Text = "Display";
			this.btnDisplay.Click += new System.EventHandler(this.btnDisplay_Click);
			// 
			// dtpEndDate
			// 
			this.dtpEndDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dtpEndDate.Location = new System.Drawing.Point(256, 16);
			this.dtpEndDate.Name = "dtpEndDate";
			this.dtpEndDate.Size = new System.Drawing.Size(96, 20);
			this.dtpEndDate.TabIndex = 1;
			this.dtpEndDate.ValueChanged += new System.EventHandler(this.dtpEndDate_ValueChanged);
			// 
			// label2
			// 
			this.label2.ForeColor = System.Drawing.Color.Black;
			this.label2.Location = new System.Drawing.Point(184, 16);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(72, 23);
			this.label2.TabIndex = 2;
			this.label2.Text = "&Ending Date";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// dtpStartDate
			// 
			this.dtpStartDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dtpStartDate.Location = new System.Drawing.Point(80, 16);
			this.dtpStartDate.Name = "dtpStartDate";
			this.dtpStartDate.Size = new System.Drawing.Size(96, 20);
            this.dtpStartDate.TabIndex = 0;
            this.dtpStartDate.ValueChanged += new System.EventHandler(this.dtpStartDate_ValueChanged);
			// 
			// label1
			// 
			this.label1.ForeColor = System.Drawing.Color.Black;
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "&Starting Date";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblMode
			// 
			this.lblMode.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblMode.ForeColor = System.Drawing.Color.Blue;
			this.lblMode.Location = new System.Drawing.Point(0, 24);
			this.lblMode.Name = "lblMode";
			this.lblMode.Size = new System.Drawing.Size(144, 16);
			this.lblMode.TabIndex = 4;
			this.lblMode.Text = "Mode";
			this.lblMode.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// ctlSUICIDE_FORM
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.lblMode);
			this.Controls.Add(this.grpDateRange);
			this.Controls.Add(this.grdSuicide);
			this.Controls.Add(this.btnEdit);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.lblTitle);
			this.Name = "ctlSUICIDE_FORM";
			this.Size = new System.Drawing.Size(847, 322);
			this.Load += new System.EventHandler(this.ctlSUICIDE_FORM_Load);
			this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.ctlSUICIDE_FORM_HelpRequested);
			((System.ComponentModel.ISupportInitialize)(this.grdSuicide)).EndInit();
			this.grpDateRange.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Default sort for patient mode. InitGridDS changes it to date ascending in date mode, and
		/// OnSuicideListChanged overwrites it with whatever sort the view ends up with, so the next
		/// reload keeps a header-click sort.
		/// </summary>
		private string GridSortColumn = "DATEOFACT DESC, IEN DESC";
		/// <summary>
		/// True means the grid shows only the selected patient; false means all patients within
		/// StartDate..EndDate.
		/// </summary>
		private bool IsPatientCentric = true;

		/// <summary>
		/// Setting this calls SetMode at once, which rebuilds the grid and, in patient mode with a
		/// patient selected, queries the server.
		/// </summary>
		public bool	PatientCentric
		{
			get { return IsPatientCentric; }
			set
			{
				IsPatientCentric = value;
				SetMode();
			}
		}

		/// <summary>
		/// Backing fields for the date range. SetMode sets it to one year before today through
		/// today, and the picker handlers keep it in step with the pickers.
		/// </summary>
		private System.DateTime _dtStartDate;
		private System.DateTime _dtEndDate;

		private System.DateTime StartDate

		{
			get
			{
				return _dtStartDate;
			}
		
			set
			{
				_dtStartDate = value;
			}
		}

		private System.DateTime EndDate

		{
			get
			{
				return _dtEndDate;
			}
		
			set
			{
				_dtEndDate = value;
			}
		}

		/// <summary>
		/// Both objects are replaced on every InitGrid call, so any reference held to an earlier
		/// view stops reflecting the grid.
		/// </summary>
		private System.Data.DataSet _dsGridData = new DataSet();
		private System.Data.DataView _dvGridData = new DataView();
		private SPTFunctions SPTLib = new SPTFunctions();
		private SuicideLibrary SuiLib = new SuicideLibrary();
		/// <summary>
		/// Set only while SelectRow runs, so grdSuicide_CurrentCellChanged ignores the cell change
		/// that SelectRow itself causes.
		/// </summary>
		private bool RowSwitching;

		private void InitControl()
		{
			try
			{
				// Context must come first, because SetMode reads gPatient to decide whether Add is
				// offered and whether rows are loaded.
				SetContext();

				// Code sets must be loaded before any grid fill, because GetSuicideLVRecords
				// translates each Act value through SuiLib.SuicideCodeSets.ActCodes.
				if(!DefineCodeSets())
				{
					throw new Exception("Unable to define codesets");
				}

				SetMode();

				_dvGridData.ListChanged += new ListChangedEventHandler(this.OnSuicideListChanged);
			}
			catch(Exception x)
			{
				Utility.ShowError(x.Message, ModuleName);
			}
		}

		private void SetContext()
		{
			try
			{
                CIA_CSS.ICSS_Server gServer = new CSS_ServerClass();
				gSession = gServer.Session;
				// The as casts leave a field null if the service that is found does not implement
				// the interface; SetMode and btnAdd_Click check for null, but the edit and fetch
				// paths use gPatient and gUser directly.
				gPatient = gSession.FindServiceByProgID("CSS_Patient.Patient") as ICSS_Patient;
                gUser = gSession.FindServiceByProgID("CSS_User.User") as ICSS_User;
            }
			catch(Exception x)
			{
				Utility.ShowError(x.Message, ModuleName);
			}
		}

		/// <summary>
		/// Shows or hides the date-range box and Add button for the current mode, then rebuilds the
		/// grid. Rows are loaded at once only in patient mode; date mode starts with an empty grid
		/// until Display is clicked.
		/// </summary>
		private void SetMode()
		{
			try
			{
				if(IsPatientCentric)
				{
					grpDateRange.Enabled = false;
					grpDateRange.Visible = false;

					if(gPatient != null && gPatient.Handle > 0)
						lblMode.Text = "";
					else
						lblMode.Text = "(No patient selected)";
				}
				else
				{

					// Capping the pickers at today stops a future end date; the range is also
					// reset to the last year each time date mode is entered.
					dtpStartDate.MaxDate = DateTime.Today;
					dtpEndDate.MaxDate = DateTime.Today;

					this.StartDate = DateTime.Today.AddYears(-1);
					this.EndDate = DateTime.Today;

					grpDateRange.Enabled = true;
					grpDateRange.Visible = true;

					dtpStartDate.Value = StartDate;
					dtpEndDate.Value = EndDate;
					btnDisplay.Enabled = true;

					lblMode.Text = "(All entries by date)";
				}

				// Passing IsPatientCentric as displayGridData is what leaves the date-mode grid
				// empty at first.
				InitGrid(IsPatientCentric);
			
				if(IsPatientCentric)
				{
					if(gPatient == null || gPatient.Handle <= 0)
					{
						btnAdd.Enabled = false;
						btnAdd.Visible = false;
					}
					else
					{
						btnAdd.Enabled = true;
						btnAdd.Visible = true;
					}
				}
				else
				{
					btnAdd.Enabled = true;
					btnAdd.Visible = true;
				}
				
				SetEditButton();

				this.Refresh();
			}
			catch(Exception x)
			{
				Utility.ShowError(x.Message, ModuleName);
			}
		}

		/// <summary>
		/// Builds the GRIDDATA table with the seven columns that InitGrid's column styles map to,
		/// fills it from GetSuicideLVRecords, sorts it, and binds it to the grid. In patient mode
		/// with no patient, it returns the empty table's view without binding it, so
		/// grdSuicide.DataSource stays null.
		/// </summary>
		private bool InitGridDS()
		{
			try
			{
				if(_dsGridData == null)
					_dsGridData = new DataSet();

				if(_dvGridData == null)
					_dvGridData = new DataView();

				_dsGridData.Tables.Add("GRIDDATA");

				_dsGridData.Tables["GRIDDATA"].Columns.Add("IEN", System.Type.GetType("System.String"));
				_dsGridData.Tables["GRIDDATA"].Columns.Add("PATIENT", System.Type.GetType("System.String"));
				_dsGridData.Tables["GRIDDATA"].Columns.Add("PATIENTIEN", System.Type.GetType("System.String"));
				_dsGridData.Tables["GRIDDATA"].Columns.Add("DATEOFACT", System.Type.GetType("System.DateTime"));
				_dsGridData.Tables["GRIDDATA"].Columns.Add("PROVIDER", System.Type.GetType("System.String"));
				_dsGridData.Tables["GRIDDATA"].Columns.Add("DATEENTERED", System.Type.GetType("System.DateTime"));
				_dsGridData.Tables["GRIDDATA"].Columns.Add("ACT", System.Type.GetType("System.String"));

				if(IsPatientCentric)
				{
					if(gPatient == null || gPatient.Handle <= 0)
					{
						_dvGridData = _dsGridData.Tables["GRIDDATA"].DefaultView;
						return true;
					}
				}

				int i;

				// An empty array here, from no records or from an error that was already shown,
				// still produces a bound, empty grid.
				SuicideLibrary.SuicideListView_Record_Definition[] SuicideRecords = GetSuicideLVRecords();

				if(SuicideRecords.GetUpperBound(0) >= 0)
				{
					for(i = 0;i<=SuicideRecords.GetUpperBound(0);i++)
					{
						DataRow NewRow = _dsGridData.Tables["GRIDDATA"].NewRow();

						NewRow["IEN"] = SuicideRecords[i].IEN;
						NewRow["PATIENT"] = SuicideRecords[i].Patient;
						NewRow["PATIENTIEN"] = SuicideRecords[i].PatientIEN;
						// DateOfAct arrives as a short date string from GetSuicideLVRecords and is
						// parsed back to DateTime so that the column sorts by date rather than by
						// text.
						NewRow["DATEOFACT"] = Convert.ToDateTime(SuicideRecords[i].DateOfAct);
						NewRow["PROVIDER"] = SuicideRecords[i].Provider;
						NewRow["DATEENTERED"] = SuicideRecords[i].DateCreated;
						NewRow["ACT"] = SuicideRecords[i].Act;

						_dsGridData.Tables["GRIDDATA"].Rows.Add(NewRow);
					}
				}

				_dvGridData = _dsGridData.Tables["GRIDDATA"].DefaultView;

				// The date-mode sort is ascending by date of act.
				if(!IsPatientCentric) GridSortColumn = "DATEOFACT ASC";

				_dvGridData.Sort = GridSortColumn;
				
				// Keeps only the first five rows in sort order. For example, with 8 rows it
				// deletes view indices 7, 6 and 5; working from the end keeps the lower indices
				// valid while rows are removed.
				if(IsPatientCentric && _dvGridData.Count > 5)
				{
					for(i = _dvGridData.Count-1;i > 4;i--)
					{
						_dvGridData[i].Row.Delete();
					}
				}

				grdSuicide.DataSource = _dvGridData;
				grdSuicide.Refresh();
				SetEditButton();
			
				return true;
			}
			catch(Exception x)
			{
				Utility.ShowError(x.Message, ModuleName);
				return false;
			}
		}

		/// <summary>
		/// Clears the binding, replaces the data set and view, and defines one table style for
		/// GRIDDATA. The column order here matters: column 0 is IEN and column 1 is the patient
		/// IEN, which IENRowIndex, btnEdit_Click and the current-cell handler read by position.
		/// </summary>
		private void InitGrid(bool displayGridData)
		{
			DataGridTableStyle TableStyle = new DataGridTableStyle();

			try
			{
				grdSuicide.DataSource = null;
				grdSuicide.DataMember = null;

				_dsGridData = new DataSet();
				_dvGridData = new DataView();

				System.Drawing.Font gridFont = new Font("Microsoft Sans Serif",10,FontStyle.Bold);

				grdSuicide.TableStyles.Clear();

				TableStyle.AllowSorting = true;
				TableStyle.ColumnHeadersVisible = true;
				TableStyle.DataGrid = grdSuicide;
				TableStyle.GridLineStyle = DataGridLineStyle.Solid;
				TableStyle.GridLineColor = Color.Gray;
				TableStyle.ReadOnly = true;
				TableStyle.RowHeadersVisible = false; 
				TableStyle.RowHeaderWidth = 10;
				TableStyle.MappingName = "GRIDDATA";
				TableStyle.HeaderFont = gridFont;
				TableStyle.ForeColor = Color.Blue;

				// A width of 0 hides this column, but it still holds cell index 0, which the grid
				// indexer reads.
				DataGridTextBoxColumn IEN = new DataGridTextBoxColumn();
				{
					IEN.Alignment = HorizontalAlignment.Left;
					IEN.HeaderText = "IEN";
					IEN.NullText = "";
					IEN.ReadOnly = true;
					IEN.Width = 0; 
					IEN.MappingName = "IEN";
				}

				TableStyle.GridColumnStyles.Add(IEN);

				DataGridTextBoxColumn PatientIEN = new DataGridTextBoxColumn();
				{
					PatientIEN.Alignment = HorizontalAlignment.Left;
					PatientIEN.HeaderText = "PatientIEN";
					PatientIEN.NullText = "";
					PatientIEN.ReadOnly = true;
					PatientIEN.Width = 0; 
					PatientIEN.MappingName = "PATIENTIEN";
				}

				TableStyle.GridColumnStyles.Add(PatientIEN);

				DataGridTextBoxColumn Date_of_Attempt = new DataGridTextBoxColumn();
				{
					Date_of_Attempt.Alignment = HorizontalAlignment.Left;
					Date_of_Attempt.HeaderText = "Date of Act";
					Date_of_Attempt.NullText = "";
					Date_of_Attempt.ReadOnly = true;
					Date_of_Attempt.Width = 95; 
					Date_of_Attempt.MappingName = "DATEOFACT";
				}

				TableStyle.GridColumnStyles.Add(Date_of_Attempt);

				DataGridTextBoxColumn Patient = new DataGridTextBoxColumn();
				{
					Patient.Alignment = HorizontalAlignment.Left;
					Patient.HeaderText = "Patient";
					Patient.NullText = "";
					Patient.ReadOnly = true;
					// The patient name column is hidden in patient mode because every row belongs
					// to the same patient.
					Patient.Width = (IsPatientCentric?0:130); 
					Patient.MappingName = "PATIENT";
				}

				TableStyle.GridColumnStyles.Add(Patient);

				DataGridTextBoxColumn Provider = new DataGridTextBoxColumn();
				{
					Provider.Alignment = HorizontalAlignment.Left;
					Provider.HeaderText = "Provider";
					Provider.NullText = "";
					Provider.ReadOnly = true;
					Provider.Width = 150; 
					Provider.MappingName = "PROVIDER";
				}

				TableStyle.GridColumnStyles.Add(Provider);

				DataGridTextBoxColumn DateCreated = new DataGridTextBoxColumn();
				{
					DateCreated.Alignment = HorizontalAlignment.Left;
					DateCreated.HeaderText = "Date Entered";
					DateCreated.NullText = "";
					DateCreated.ReadOnly = true;
					DateCreated.Width = 95; 
					DateCreated.MappingName = "DATEENTERED";
				}

				TableStyle.GridColumnStyles.Add(DateCreated);

				DataGridTextBoxColumn Act = new DataGridTextBoxColumn();
				{
					Act.Alignment = HorizontalAlignment.Left;
					Act.HeaderText = "Self-Destructive Act";
					Act.NullText = "";
					Act.ReadOnly = true;
					Act.Width = 500; 
					Act.MappingName = "ACT";
				}

				TableStyle.GridColumnStyles.Add(Act);

				grdSuicide.TableStyles.Add(TableStyle);
				grdSuicide.AllowSorting = true;

				if(displayGridData)
					InitGridDS();

			}
			catch(Exception x)
			{
				Utility.ShowError(x.Message, ModuleName);
			}
		}

		/// <summary>
		/// Reads suicide form records from the server through an MFile cursor, using the AC
		/// cross-reference for one patient or AD for a date range. In date mode it leaves out
		/// records of sensitive patients unless the user holds one of the three security keys. It
		/// returns an empty array when nothing matches or on any error, and the finally block
		/// always releases the file and server COM objects.
		/// </summary>
		private SuicideLibrary.SuicideListView_Record_Definition[] GetSuicideLVRecords()
		{
			MFile f = null;
			IServer s = new ServerClass();
			int RecordsToDisplay = 0;
			int TotalRecords = 0;
			int GridPosition = -1;
			int i;
			string strError;
			bool DisplaySensitive = false;

			try 
			{
				if(!s.Connect())
				{
					throw new Exception("Unable to connect to server: " + s.LastError);
				}

				// Create a new MFile object.
				f = (MFile)s.CreateFileObject();
				f.Max = 999;
				f.File = "MHSS SUICIDE FORMS";
				f.FieldAttributes = true;
				f.set_Field("IEN", "IEN");
				f.set_Field("Provider", ".03");
				f.set_Field("Patient", ".04");
				f.set_Field("DateOfAct", ".06");
				f.set_Field("Act", ".13");
				f.set_Field("DateCreated", ".18");

				// Start and Finish are both the patient handle, so the AC lookup is limited to
				// that one patient.
				if(IsPatientCentric)
				{
					f.XRef = "AC";
					f.Start = gPatient.Handle.ToString();
					f.Finish = gPatient.Handle.ToString();
				}
				else
				{
					f.XRef = "AD";
					// The date bounds are converted with DateFunctions.DateToFMDateStr before
					// being passed as the AD range.
					f.Start = DateFunctions.DateToFMDateStr(StartDate);
					f.Finish = DateFunctions.DateToFMDateStr(EndDate);
				}

				// Open the MFile object.
				if(!f.OpenFile())
				{
					strError = f.LastError;

					// An open failure with an empty LastError is treated as "no matching records"
					// and returns an empty array instead of raising an error.
					if(strError == "")
					{
						return new SuicideLibrary.SuicideListView_Record_Definition[0];
					}
					else
					{
						throw new Exception("Unable to open file MHSS SUICIDE FORMS: " + strError);
					}
				}

				if(f.RecordCount <= 0)
				{
					return new SuicideLibrary.SuicideListView_Record_Definition[0];
				}

                // Patient mode always shows every record. In date mode the three HasKey results
                // are combined with a non-short-circuit |, so all three keys are checked.
                if (IsPatientCentric) DisplaySensitive = true; else DisplaySensitive = (gUser.HasKey("DG SECURITY OFFICER")) | (gUser.HasKey("DG RECORD ACCESS")) | (gUser.HasKey("DG SENSITIVITY"));

				if(!IsPatientCentric)
				{
					f.MoveFirst();

					// This counting pass only decides how large the array is. The fill loop
					// further down skips the same hidden records, so it copies exactly
					// RecordsToDisplay records.
					for(int RecordLoop = 1;RecordLoop <= f.RecordCount;RecordLoop++)
					{
						if(SPTLib.PatientIsSensitive(ref s, f.get_Value("Patient-P")))
						{
							if(DisplaySensitive) RecordsToDisplay++; //If patient is sensitive but user has key to see records then add them to count.
						}
						else
							RecordsToDisplay++;
	
						f.MoveNext();
					}
				}
				else
				{
					RecordsToDisplay = f.RecordCount;
				}

				// With RecordsToDisplay = 3, TotalRecords = 2, so the fill loop below runs i = 3,
				// 2, 1 and writes array slots 0, 1 and 2.
				TotalRecords = RecordsToDisplay - 1;

				if(RecordsToDisplay <= 0)
				{
					return new SuicideLibrary.SuicideListView_Record_Definition[0];
				}

				// The loop repeats until GetMore returns false; the fill loop below then
				// repositions with MoveLast no matter where this leaves the cursor.
				do
				{
					f.MoveFirst();
				} while(f.GetMore());

				SuicideLibrary.SuicideListView_Record_Definition[] SuicideRecords = new SuicideLibrary.SuicideListView_Record_Definition[RecordsToDisplay];

				// Records are copied from the last record backward, so array order is the reverse
				// of cursor order; InitGridDS re-sorts the rows anyway.
				f.MoveLast();

				// Runs exactly RecordsToDisplay times. When sensitive records are hidden, the
				// inner while steps backward past each one before the current record is copied.
				for(i = RecordsToDisplay;i >= (RecordsToDisplay-TotalRecords);i--)
				{
					while(!DisplaySensitive && SPTLib.PatientIsSensitive(ref s, f.get_Value("Patient-P"))) f.MovePrevious();
					GridPosition += 1;
					// Act is stored as its display value looked up in the ACT code set, not as the
					// raw code.
					SuicideRecords[GridPosition].Act = Utility.GetCodeValue(SuiLib.SuicideCodeSets.ActCodes, f.get_Value("Act"));
					SuicideRecords[GridPosition].DateCreated = DateFunctions.FMDateStrToDate(f.get_Value("DateCreated").Trim()).ToShortDateString();
					SuicideRecords[GridPosition].DateOfAct = DateFunctions.FMDateStrToDate(f.get_Value("DateOfAct").Trim()).ToShortDateString();
					SuicideRecords[GridPosition].IEN = f.get_Value("IEN");
					SuicideRecords[GridPosition].Patient = f.get_Value("Patient");
					SuicideRecords[GridPosition].PatientIEN = f.get_Value("Patient-P");
					SuicideRecords[GridPosition].Provider = f.get_Value("Provider");

					f.MovePrevious();
				}

				f.CloseFile();

				RecordsToDisplay = 0;
				TotalRecords = 0;

				return SuicideRecords;
			}
			catch(Exception x)
			{
				Utility.ShowError(x.Message, ModuleName);
				return new SuicideLibrary.SuicideListView_Record_Definition[0];
			}
			finally 
			{
				if(f != null) if (System.Runtime.InteropServices.Marshal.IsComObject(f)) System.Runtime.InteropServices.Marshal.ReleaseComObject(f);
				if(s != null) if (System.Runtime.InteropServices.Marshal.IsComObject(s)) System.Runtime.InteropServices.Marshal.ReleaseComObject(s);
			}
		}

		/// <summary>
		/// Returns the view index of the first selected grid row, or -1 if no patient is selected
		/// in patient mode, if the grid is unbound or empty, or if no row is selected.
		/// </summary>
		private int ItemSelected()
		{
			try
			{
				int i;

				if(IsPatientCentric)
				{
					if(gPatient == null || gPatient.Handle <= 0) return -1;
				}
			
				if(_dvGridData == null || grdSuicide.DataSource == null || _dvGridData.Count < 1) return -1;

				for(i=0;i <= _dvGridData.Count -1;i++)
				{
					if(grdSuicide.IsSelected(i)) return i;
				}

				return -1;
			}
			catch(Exception x)
			{
				Utility.ShowError(x.Message, ModuleName);
				return -1;
			}
		}

		/// <summary>
		/// Opens MHSS SUICIDE FORMS only to read the field definitions of seven coded fields into
		/// SuiLib.SuicideCodeSets; no record values are read. It returns false after showing the
		/// error, and InitControl turns that into its own error.
		/// </summary>
		private bool DefineCodeSets()
		{
			IServer s = new ServerClass();
			MFile f = null;
			bool OpenedOK;

			try 
			{
				if(!s.Connect())
				{
					throw new Exception("Unable to connect to server: " + s.LastError);
				}
			
				// Create a new MFile object.
				f = (MFile)s.CreateFileObject();
				f.File = "MHSS SUICIDE FORMS";
				f.Max = 1;
				f.FieldAttributes = true;
				f.set_Field("EMPLOYED", ".05");
				f.set_Field("RELATIONSHIP STATUS", ".08");
				f.set_Field("EDUCATION", ".11");
				f.set_Field("ACT", ".13");
				f.set_Field("PREVIOUS ATTEMPTS", ".14");
				f.set_Field("LOCATION OF ACT", ".15");
				f.set_Field("LETHALITY", ".24");

				// Open the MFile object.
				OpenedOK = f.OpenFile();
			
				if(!OpenedOK)
				{
					throw new Exception("Unable to open MHSS SUICIDE FORMS file.");
				}

				SuiLib.SuicideCodeSets.ActCodes = f.get_FieldDef("ACT");
				SuiLib.SuicideCodeSets.ActLocationCodes = f.get_FieldDef("LOCATION OF ACT");
				SuiLib.SuicideCodeSets.EducationLevelCodes = f.get_FieldDef("EDUCATION");
				SuiLib.SuicideCodeSets.EmploymentStatusCodes = f.get_FieldDef("EMPLOYED");
				SuiLib.SuicideCodeSets.LethalityCodes = f.get_FieldDef("LETHALITY");
				SuiLib.SuicideCodeSets.PreviousAttemptsCodes = f.get_FieldDef("PREVIOUS ATTEMPTS");
				SuiLib.SuicideCodeSets.RelationshipStatusCodes = f.get_FieldDef("RELATIONSHIP STATUS");

				f.CloseFile();

				return true;
			}
			catch(Exception x)
			{
				Utility.ShowError(x.Message, ModuleName);
				return false;
			}
			finally
			{
				if(f != null) if (System.Runtime.InteropServices.Marshal.IsComObject(f)) System.Runtime.InteropServices.Marshal.ReleaseComObject(f);
				if (System.Runtime.InteropServices.Marshal.IsComObject(s)) System.Runtime.InteropServices.Marshal.ReleaseComObject(s);
			}
		}

		private void SelectRow(int intRow)
		{
			try
			{
				// RowSwitching stops grdSuicide_CurrentCellChanged from reacting to the
				// CurrentCell change made here.
				RowSwitching = true;
				DeselectAllGridRows();
				if (_dvGridData == null || _dvGridData.Count < 1) return;
				grdSuicide.Select(intRow);
				// Setting CurrentCell to column 0 of the selected row keeps CurrentRowIndex equal
				// to the selection, which btnEdit_Click depends on.
				grdSuicide.CurrentCell = new DataGridCell(intRow, 0);
				SetEditButton();
				grdSuicide.Refresh();
			}
			catch(Exception x)
			{
				Utility.ShowError(x.Message, ModuleName);
			}
			finally
			{
				RowSwitching = false;
			}
		}

		/// <summary>
		/// Edit is enabled only when a row is selected. With rows but no selection it stays visible
		/// but disabled, and with an empty view it is hidden.
		/// </summary>
		private void SetEditButton()
		{
			try
			{
				if(ItemSelected() >=0 )
				{
					btnEdit.Visible = true;
					btnEdit.Enabled = true;
				}
				else
				{
					// A null view also falls into the visible-but-disabled branch.
					if(_dvGridData == null || _dvGridData.Count > 0) 
					{
						btnEdit.Visible = true;
						btnEdit.Enabled = false;
					}
					else
					{
						btnEdit.Visible = false;
						btnEdit.Enabled = false;
					}
				}

			}
			catch(Exception x)
			{
				Utility.ShowError(x.Message, ModuleName);
			}
		}

		private void DeselectAllGridRows()
		{
			try
			{
				if (_dvGridData == null || _dvGridData.Count < 1) return;
			
				for(int i=0;i <= _dvGridData.Count - 1;i++)
				{
					grdSuicide.UnSelect(i);
				}

				SetEditButton();
			}
			catch(Exception x)
			{
				Utility.ShowError(x.Message, ModuleName);
			}
		}

		/// <summary>
		/// Finds the grid row whose hidden column 0 matches strIEN as text, or returns -1; it is
		/// used to reselect an edited record after the grid is reloaded.
		/// </summary>
		private int IENRowIndex(string strIEN)
		{
			try
			{
				int i;
				if (_dvGridData == null || _dvGridData.Count < 1) return -1;
			
				for(i=0;i <= _dvGridData.Count - 1;i++)
				{
					if(grdSuicide[i,0].ToString() == strIEN)
						return i;
				}

				return -1;
			}
			catch(Exception x)
			{
				Utility.ShowError(x.Message, ModuleName);
				return -1;
			}
		}

		/// <summary>
		/// In patient mode a selected patient is required. In date mode the user confirms the
		/// patient in context, and answering No clears the handle and calls gPatient.Select to pick
		/// another patient.
		/// </summary>
		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			frmSuicideInfo SuicideInfo = new frmSuicideInfo("ADD",null,ref SuiLib);

			try
			{
				if(gPatient == null || gPatient.Handle <= 0)
				{
					System.Windows.Forms.MessageBox.Show("A patient must be selected prior to entering a suicide form, unable to continue","No patient selected",MessageBoxButtons.OK,MessageBoxIcon.Warning);
					return;
				}

				if(!IsPatientCentric)
				{
					if(System.Windows.Forms.MessageBox.Show("The current patient context is '" + gPatient.Name + "', is this the patient you wish to enter a suicide form for?","Confirm Patient",MessageBoxButtons.YesNo,MessageBoxIcon.Question) == DialogResult.No)
					{
						// Clearing the handle first means that if Select ends with no patient
						// chosen, the check below stops the add.
						gPatient.Handle = 0;
						gPatient.Select();
						if(gPatient == null || gPatient.Handle <= 0)
						{
							System.Windows.Forms.MessageBox.Show("A patient must be selected prior to entering a suicide form, unable to continue","No patient selected",MessageBoxButtons.OK,MessageBoxIcon.Warning);
							return;
						}
					}
				}

				SuicideInfo.ShowDialog(this);

				if(IsPatientCentric)
				{
					InitGrid(true);
				}
				else
				{
					// In date mode the grid is reloaded only if it already shows rows, so a range
					// that has not been displayed stays empty.
					if(_dvGridData != null && _dvGridData.Count > 0) 
					{
						InitGrid(true);
					}
				}
			}
			catch(Exception x)
			{
				Utility.ShowError(x.Message, ModuleName);
			}
			finally
			{
				SuicideInfo.Dispose();
			}
		}

		/// <summary>
		/// Opens the selected record for editing. In date mode it switches the patient context to
		/// the row's patient for the duration of the dialog and then restores it; afterwards it
		/// reloads the grid and reselects the edited record by IEN.
		/// </summary>
		private void btnEdit_Click(object sender, System.EventArgs e)
		{
			int OriginalPatientIEN = 0;
			frmSuicideInfo SuicideInfo = new frmSuicideInfo("ADD",null,ref SuiLib);

			try
			{
				if(ItemSelected() < 0)
				{
					System.Windows.Forms.MessageBox.Show(this,"No item selected");
					SetEditButton();
					return;
				}

				if(gPatient.Handle > 0) OriginalPatientIEN = gPatient.Handle;

				// Reads the hidden IEN and patient IEN columns, at indexes 0 and 1, of the current
				// row.
				string IENToEdit = grdSuicide[grdSuicide.CurrentRowIndex,0].ToString();
				string ien = grdSuicide[grdSuicide.CurrentRowIndex,1].ToString();

				if(ien == null || ien == "" || !Utility.IsNumeric(ien))
				{
					throw new Exception("Error getting the patient IEN!!");
				}

				if(!IsPatientCentric)
				{
					if(gPatient.Handle > 0) OriginalPatientIEN = gPatient.Handle;
						gPatient.Handle = Convert.ToInt32(ien);
				}

				SuicideInfo = new frmSuicideInfo("EDIT",IENToEdit,ref SuiLib);
				SuicideInfo.ShowDialog(this);

				// Restores the previous patient. If no patient was selected before, this sets the
				// handle back to 0.
				gPatient.Handle = OriginalPatientIEN;

				if(IsPatientCentric)
				{
					InitGrid(true);
				}
				else
				{
					// Reloads through the Display handler, which checks the date range again
					// before rebuilding the grid.
					btnDisplay_Click(this,new System.EventArgs());
				}

				int intIndex = 0;

				intIndex = IENRowIndex(IENToEdit);

				if(intIndex >=0)
				{
					SelectRow(intIndex);
				}
			}
			catch(Exception x)
			{
				Utility.ShowError(x.Message, ModuleName);
			}
			finally
			{
				SuicideInfo.Dispose();
			}
		}

		/// <summary>
		/// Keeps GridSortColumn in step with the view's sort so that a sort chosen from a column
		/// header survives the next reload. An empty sort is replaced with date of act descending.
		/// </summary>
		protected void OnSuicideListChanged(object sender, ListChangedEventArgs args)
		{
			try
			{
				if(_dvGridData == null || _dvGridData.Count < 1) 
				{					
					return; // No rows returned to sort
				}
				
				if (_dvGridData.Sort == null || _dvGridData.Sort == "")
				{
					GridSortColumn = "DATEOFACT DESC";
					_dvGridData.Sort = GridSortColumn;
					grdSuicide.Refresh();
				}
				else
				{
					GridSortColumn = _dvGridData.Sort;
				}

				SetEditButton();
			}
			catch(Exception x)
			{
				Utility.ShowError(x.Message, ModuleName);
			}
		}

		#endregion

		#region Form events

		private void grdSuicide_Click(object sender, System.EventArgs e)
		{
			try
			{
				SetEditButton();
			}
			catch(Exception x)
			{
				Utility.ShowError(x.Message, ModuleName);
			}
		}

		/// <summary>
		/// A double-click opens the editor only when a row is selected.
		/// </summary>
		private void grdSuicide_DoubleClick(object sender, System.EventArgs e)
		{
			try
			{
				if(ItemSelected() >= 0)
				{
					btnEdit_Click(this, new EventArgs());
				}
			}
			catch(Exception x)
			{
				Utility.ShowError(x.Message, ModuleName);
			}
		}

		/// <summary>
		/// Turns any cell click into a full-row selection. If the selected row's hidden IEN is
		/// blank, it clears the selection and updates the Edit button instead.
		/// </summary>
		private void grdSuicide_CurrentCellChanged(object sender, System.EventArgs e)
		{
			try
			{
				if(RowSwitching)
				{
					return;
				}

				if (grdSuicide.CurrentCell.ToString() != null  && grdSuicide.CurrentCell.ToString() != "")
				{
					SelectRow(grdSuicide.CurrentCell.RowNumber);
				}

				int intRow = ItemSelected();
				if(intRow < 0)
				{
					this.DeselectAllGridRows();
					SetEditButton();
					return;
				}
				if(grdSuicide[intRow, 0].ToString().Trim() == "")
				{
					this.DeselectAllGridRows();
					SetEditButton();
					return;
				}
				if(intRow >= 0)
				{
					SelectRow(intRow);
				}
			}
			catch(Exception x)
			{
				Utility.ShowError(x.Message, ModuleName);
			}
		}

		/// <summary>
		/// A start date after the end date disables Display until one of the pickers changes;
		/// otherwise the grid is rebuilt with rows loaded, and Display stays disabled until the
		/// range changes again.
		/// </summary>
		private void btnDisplay_Click(object sender, System.EventArgs e)
		{
			try
			{
				if(dtpStartDate.Value > dtpEndDate.Value)
				{
					MessageBox.Show("Start date cannot be later than end date.  Correct the date range values and click the DISPLAY button.","Invalid Date Range",MessageBoxButtons.OK,MessageBoxIcon.Warning);
					btnDisplay.Enabled = false;
					return;
				}

				InitGrid(true);
				btnDisplay.Enabled = false;
			}
			catch(Exception x)
			{
				Utility.ShowError(x.Message, ModuleName);
			}
		}

		/// <summary>
		/// Each change re-enables Display so that the new range can be loaded.
		/// </summary>
		private void dtpStartDate_ValueChanged(object sender, System.EventArgs e)
		{
			try
			{
				StartDate = dtpStartDate.Value;
				btnDisplay.Enabled = true;
			}
			catch(Exception x)
			{
				Utility.ShowError(x.Message, ModuleName);
			}
		}

		private void dtpEndDate_ValueChanged(object sender, System.EventArgs e)
		{
			try
			{
				EndDate = dtpEndDate.Value;
				btnDisplay.Enabled = true;
			}
			catch(Exception x)
			{
				Utility.ShowError(x.Message, ModuleName);
			}

		}

		/// <summary>
		/// All setup that needs server access is done here on load rather than in the constructor.
		/// </summary>
		private void ctlSUICIDE_FORM_Load(object sender, System.EventArgs e)
		{
			InitControl();
		}

		#endregion

		#region Control Events

		/// <summary>
		/// Patient-event callback: in patient mode it reloads the grid for the new context and
		/// shows or hides Add. In date mode it only resets the label, because the list does not
		/// depend on the patient.
		/// </summary>
		public void Committed()
		{
			try
			{
				if(IsPatientCentric)
				{
					InitGrid(true);
					if(gPatient == null || gPatient.Handle <= 0)
					{
						btnAdd.Enabled = false;
						btnAdd.Visible = false;
                        // Clears any rows that remain when there is no patient, so no records from
                        // a previous patient stay visible.
                        if (_dsGridData != null && _dsGridData.Tables.Count > 0 && _dsGridData.Tables["GRIDDATA"].Rows.Count > 0)
                        {
                            _dsGridData.Tables["GRIDDATA"].Clear();
                        }
                        grdSuicide.Refresh();
						lblMode.Text = "(No patient selected)";
					}
					else
					{
						btnAdd.Enabled = true;
						btnAdd.Visible = true;
						lblMode.Text = "";
					}
					SetEditButton();
				}
				else
				{
					lblMode.Text = "(All entries by date)";
				}
			}
			catch(Exception x)
			{
				Utility.ShowError(x.Message, ModuleName);
			}
		}

		/// <summary>
		/// Returns null for any value of silent.
		/// </summary>
		public string Pending(bool silent)
		{
			return null;
		}

		public void Canceled()
		{
		}

		#endregion

		#region "Throw away" events

		/// <summary>
		/// Shows the help file set in the constructor when help is requested on this control.
		/// </summary>
		private void ctlSUICIDE_FORM_HelpRequested(object sender, HelpEventArgs hlpevent)
		{
            System.Windows.Forms.Help.ShowHelp((Control)this, HelpFile); 
		}

		#endregion
	}
}
