/*
 * Imports rows into a pick list: the caller sets PickList and PickListItems, and the first row of
 * PickListItems is taken as column header text and removed. ImportCommand saves the pick list
 * record, stores the returned Code as its SIEN, and then starts a BackgroundWorker that saves each
 * selected row not already in the list. Progress, completion text and the InProgress/NotInProgress
 * flags are properties the view binds to during and after the run. CloseCommand and SaveCommand
 * only pass null or PickList to CloseCallback.
 */
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace NORVOTRO.ViewModel.PickList
{
    public class PickListImportViewModel : Base.BaseViewModel, ICloseCommandProvider
    {
        #region Public Properties
        public Action<PickListRecord> CloseCallback { get; set; }
        #endregion

        #region Commands
        /// <summary>
        /// Only a StatusOk that is explicitly true proceeds. SIEN has to be set before
        /// RunWorkerAsync because the worker loads and saves items under that SIEN. On failure the
        /// message is shown and CloseCommand runs, so the host receives null. RunWorkerAsync throws
        /// if the worker is still busy, and the catch below reports that like any other error.
        /// </summary>
        public ICommand ImportCommand => GetCommand("ImportCommand", new Action<object>(_ =>
        {
            try
            {
                OperationResult opResult = PickListRepos.SavePickList(PickList);
                if (opResult.StatusOk.HasValue && opResult.StatusOk.Value)
                {
                    PickList.Record.SIEN = opResult.Code.ToString();
                    _worker.RunWorkerAsync();
                }
                else
                {
                    ShowMessage(opResult.Message, "SavePickList error");
                    CloseCommand.Execute(null);
                }
            }
            catch(Exception ex)
            {
                CDACommon.Service.Message.MessageService.ErrorMessage(ex, "Import PickList Items Error");
            }
        }), new Predicate<object>(_ => true));

        /// <summary>
        /// DoWork imports only the rows whose IsSelected flag is set when it starts, so these two
        /// commands decide what gets imported.
        /// </summary>
        public ICommand SelectAllCommand => GetCommand("SelectAllCommand", new Action<object>(param =>
        {
            foreach (ItemRecord item in PickListItems)
            {
                item.IsSelected = true;
            }
        }), new Predicate<object>(_ => true));
        public ICommand UnselectAllCommand => GetCommand("UnselectAllCommand", new Action<object>(param =>
        {
            foreach (ItemRecord item in PickListItems)
            {
                item.IsSelected = false;
            }
        }), new Predicate<object>(_ => true));
        #endregion

        #region Progress Bar Handlers

        private int _min;
        private int _max;
        private double _value;
        private bool _notInProgress;
        private bool _inProgress;
        private ItemRecord _selectedPickListItem;
        private string _importText;
        private bool _importDone;
        /// <summary>
        /// One worker is created per view model, and its handlers are attached once in the
        /// constructor.
        /// </summary>
        private readonly BackgroundWorker _worker = new BackgroundWorker();

        public int Min
        {
            get { return _min; }
            set
            {
                _min = value;
                NotifyPropertyChanged("Min");
            }
        }
        public int Max
        {
            get { return _max; }
            set
            {
                _max = value;
                NotifyPropertyChanged("Max");
            }
        }
        public double Value
        {
            get { return _value; }
            set
            {
                _value = value;
                NotifyPropertyChanged("Value");
            }
        }
        public bool NotInProgress
        {
            get { return _notInProgress; }
            set
            {
                _notInProgress = value;
                NotifyPropertyChanged("NotInProgress");
            }
        }
        public bool InProgress
        {
            get { return _inProgress; }
            set
            {
                _inProgress = value;
                // NotInProgress is always set to the opposite of InProgress, so the two flags can
                // never disagree.
                NotInProgress = !_inProgress;
                NotifyPropertyChanged("InProgress");
            }
        }

        /// <summary>
        /// Resets the bar to a 0 to 100 range and then processes a ToList snapshot of the selected
        /// rows. A row is treated as a duplicate when an existing item matches both its
        /// SNOMEDConceptID and its SNOMEDDescID.
        /// </summary>
        void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            this.Min = 0;
            this.Max = 100;
            this.Value = 0;
            this.InProgress = true;

            int ErrorCounter = 0;
            double counter = 0;
            // Loaded once before the loop. Rows saved during this run are not added to it, so each
            // row is compared only against what existed when the import started.
            ObservableCollection<ItemRecord> sourcePickListItems = PickListRepos.LoadPickListItems(PickList.Record.SIEN);
            var selectedItems = PickListItems.Where(i => i.IsSelected).ToList();
            foreach (ItemRecord item in selectedItems)
            {
                SelectedPickListItem = item;
                bool exist = sourcePickListItems.Any(i => i.SNOMEDConceptID == item.SNOMEDConceptID && i.SNOMEDDescID == item.SNOMEDDescID);
                if (!exist)
                {

                    OperationResult opResult = PickListRepos.SavePickListItem(PickList.Record.SIEN, item);
                    // A negative Code marks a failed save: the message is stored on the row, the
                    // row is flagged InUse, and it is counted as an error. Every row that reaches
                    // the save is deselected whatever the outcome, while duplicates keep their
                    // selection.
                    if (Convert.ToInt32(opResult.Code) < 0)
                    {
                        item.Error = opResult.Message;
                        item.InUse = true;
                        item.IsSelected = false;
                        ErrorCounter++;
                    }
                    item.IsSelected = false;
                }
                else
                {
                    ErrorCounter++;
                    item.Error = "Duplicate entry";
                }
                // counter is a double so the ratio is not truncated by integer division. With 4
                // selected rows, the third reports (3 / 4) * 100 = 75, and the fourth reports 100.
                counter++;
                // BackgroundWorker raises ProgressChanged on the context that started it, where
                // _worker_ReportProgress copies the percentage into Value.
                _worker.ReportProgress((int)((counter / selectedItems.Count) * 100));
            }
            // The imported count is the selected count minus all errors. For example, 10 selected
            // rows with 2 duplicates and 1 failed save give "Imported 7 items.  Errors: 3".
            ImportText = "Import operation competed.  Imported " + (selectedItems.Count - ErrorCounter).ToString() + " items." + (ErrorCounter > 0 ? "  Errors: " + ErrorCounter.ToString() : "");
            ImportDone = true;

            if(PickListItems.Count > 0) //Prevents null ref if now items
                SelectedPickListItem = PickListItems.FirstOrDefault();
        }


        /// <summary>
        /// An exception thrown inside DoWork does not escape the worker; it arrives here as e.Error
        /// and is shown after InProgress has been cleared.
        /// </summary>
        void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.InProgress = false;
            if (e.Error != null)
                CDACommon.Service.Message.MessageService.ErrorMessage(e.Error, "Import PickList Items Error");
        }

        void _worker_ReportProgress(object sender, ProgressChangedEventArgs e)
        {
            this.Value = e.ProgressPercentage;
        }
        #endregion


        #region Private Properties
        /// <summary>
        /// These are default column titles; the PickListItems setter replaces them with the values
        /// from the first row.
        /// </summary>
        private string _headerGroup = "Group";
        public string HeaderGroup
        {
            get { return _headerGroup; }
            set
            {
                _headerGroup = value;
                NotifyPropertyChanged("HeaderGroup");
            }
        }
        private string _headerSNOMEDDesc = "SNOMED Desc";
        public string HeaderSNOMEDDesc
        {
            get { return _headerSNOMEDDesc; }
            set
            {
                _headerSNOMEDDesc = value;
                NotifyPropertyChanged("HeaderSNOMEDDesc");
            }
        }
        private string _headerStatus = "Status";
        public string HeaderStatus
        {
            get { return _headerStatus; }
            set
            {
                _headerStatus = value;
                NotifyPropertyChanged("HeaderStatus");
            }
        }
        private string _headerSNOMEDConceptID = "SNOMED Concept ID";
        public string HeaderSNOMEDConceptID
        {
            get { return _headerSNOMEDConceptID; }
            set
            {
                _headerSNOMEDConceptID = value;
                NotifyPropertyChanged("HeaderSNOMEDConceptID");
            }
        }
        private string _headerSNOMEDDescID = "SNOMED Desc ID";
        public string HeaderSNOMEDDescID
        {
            get { return _headerSNOMEDDescID; }
            set
            {
                _headerSNOMEDDescID = value;
                NotifyPropertyChanged("HeaderSNOMEDDescID");
            }
        }
        /// <summary>
        /// Parent PickList record.
        /// </summary>
        public PickListRecord PickList { get; set; }
        private ObservableCollection<ItemRecord> _pickListItems = new ObservableCollection<ItemRecord>();
        /// <summary>
        /// PickList items to be imported.
        /// </summary>
        public ObservableCollection<ItemRecord> PickListItems
        {
            get { return _pickListItems; }
            set
            {
                // A null value is ignored and the previous collection is kept. The first element's
                // fields become the header texts, and that element is removed from the assigned
                // collection itself, so a 6-row collection leaves 5 importable rows. The
                // notification sits in finally, so it is raised even if copying the headers
                // throws.
                if (value == null)
                    return;
                _pickListItems = value;
                try
                {
                    var obj = _pickListItems.FirstOrDefault();
                    if (obj != null)
                    {
                        HeaderGroup = obj.Group;
                        HeaderSNOMEDDesc = obj.SNOMEDDesc;
                        HeaderStatus = obj.Status;
                        HeaderSNOMEDConceptID = obj.SNOMEDConceptID;
                        HeaderSNOMEDDescID = obj.SNOMEDDescID;
                        _pickListItems.RemoveAt(0);
                    }
                    
                }
                finally
                {
                    NotifyPropertyChanged("PickListItems");
                }
            }
        }
        /// <summary>
        /// Currently selected PickList item.
        /// </summary>
        public ItemRecord SelectedPickListItem
        {
            get { return _selectedPickListItem; }
            set
            {
                _selectedPickListItem = value;
                NotifyPropertyChanged("SelectedPickListItem");
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public PickListImportViewModel()
        {
            // NotInProgress starts true so the controls are enabled before any run.
            // WorkerReportsProgress must be true, or ReportProgress in DoWork throws
            // InvalidOperationException.
            this.ImportDone = false;
            this.NotInProgress = true;
            _worker.DoWork += new DoWorkEventHandler(_worker_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_worker_RunWorkerCompleted);
            _worker.ProgressChanged += new ProgressChangedEventHandler(_worker_ReportProgress);
            _worker.WorkerReportsProgress = true;
        }

        #endregion

        public bool ImportDone
        {
            get { return _importDone; }
            set { _importDone = value; NotifyPropertyChanged("ImportDone"); }
        }
        public string ImportText
        {
            get { return _importText; }
            set { _importText = value; NotifyPropertyChanged("ImportText"); }
        }

        #region Interface ICloseCommandProvider

        /// <summary>
        /// True when the view is closing.  Used to prevent multiple close commands from being executed simultaneously.
        /// </summary>
        public bool IsClosing { get; private set; }


        /// <summary>
        /// Cancel button is clicked, notify the view host dialog to close and return.
        /// </summary>
        public ICommand CloseCommand => GetCommand("CloseCommand", new Action<object>(_ =>
        {
            // IsClosing is set before the callback so the host already sees the view as closing.
            IsClosing = true;

            CloseCallback?.Invoke(null);

        }), new Predicate<object>(_ => true));

        /// <summary>
        /// Save button is clicked, notify the view host dialog to close and return.
        /// </summary>
        public ICommand SaveCommand => GetCommand("SaveCommand", new Action<object>(_ =>
        {
            // After a successful import, PickList carries the SIEN that ImportCommand assigned
            // from the save result.
            CloseCallback?.Invoke(PickList);
        }), new Predicate<object>(_ => true));
        #endregion

    }
}
