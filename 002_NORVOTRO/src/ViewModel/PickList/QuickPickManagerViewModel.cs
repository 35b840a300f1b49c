/*
 * Drives a screen for managing quick-pick lists. It holds the loaded pick lists, the selected list
 * and that list's items. Its commands open modal dialogs, call PickListRepos or ProblemRepos, and
 * then reload. Choosing a list through SelectedPickList empties the item view, lets the UI
 * repaint, and loads that list's items through LoadPickListItems, which also restores or picks a
 * current item. Most item commands act on SelectedItems but are enabled by SelectedItem, and each
 * ends by reloading Items so the grid shows the stored state. Dialogs report back through a
 * CloseCallback where null means cancel, and this screen reports to its host the same way.
 */
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Services;
using NORVOTRO.Util;
using NORVOTRO.View.PickList;
using Microsoft.Win32;
using CDACommon.Service.Message;
using CDACommon.VueCentric;
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using NORVOTRO.Base;

namespace NORVOTRO.ViewModel.PickList
{
    /// <summary>
    /// Implements ICloseCommandProvider through CloseCommand and IsClosing, and hands its result to
    /// the host through CloseCallback.
    /// </summary>
    public class QuickPickManagerViewModel : BaseViewModel, ICloseCommandProvider
    {
        /// <summary>
        /// Holds the most recently constructed instance; each constructor call overwrites it, and
        /// Get returns null until one has been created.
        /// </summary>
        private static QuickPickManagerViewModel _instance = null;
        /// <summary>
        /// CloseCommand calls this with null and SaveCommand calls it with the selected pick list,
        /// so the host can tell a cancel from a save.
        /// </summary>
        public Action<PickListRecord> CloseCallback { get; set; }
        /// <summary>
        /// Column separator for both the header row and the item rows in ExportToTabbedFile;
        /// ImportFromTabbedFile splits on the same tab character.
        /// </summary>
        const string TAB = "\t";
        /// <summary>
        /// Default header labels; they name the export columns and can be replaced through the
        /// Header properties.
        /// </summary>
        private string _headerGroup = "Group";
        private string _headerSNOMEDDesc = "SNOMED Desc";
        private string _headerStatus = "Status";
        private string _headerSNOMEDConceptID = "SNOMED Concept ID";
        private string _headerSNOMEDDescID = "SNOMED Desc ID";

        private ObservableCollection<PickListRecord> _pickLists = new ObservableCollection<PickListRecord>();
        private ObservableCollection<ItemRecord> _items = new ObservableCollection<ItemRecord>();
        private PickListRecord _selectedPickList;
        private ItemRecord _selectedItem;
        /// <summary>
        /// Stays null until the view supplies a non-empty selection; the commands that loop over it
        /// rely on that having happened.
        /// </summary>
        private ObservableCollection<ItemRecord> _selectedItems;

        public QuickPickManagerViewModel()
        {
            // Static handoff so other code can reach the live view model through Get without
            // holding a reference.
            _instance = this;
        }

        public static QuickPickManagerViewModel Get()
        {
            return _instance;
        }

        #region Commands
        public ICommand EditPickListsCommand
        {
            get
            {
                // Hands the dialog the same PickLists collection and current selection, so edits
                // made there act on these objects until the reload below replaces them.
                return GetCommand("EditPickListsCommand", (c) =>
                {
                    PickListManagerViewModel pickListManagerViewModel = new PickListManagerViewModel() { Title = "Edit PickList", PickLists = this.PickLists, SelectedPickList = this.SelectedPickList };
                    var dlg = new PickListManagerView() { Context = pickListManagerViewModel };
                    pickListManagerViewModel.CloseCallback = (pl) =>
                    {
                        dlg.Close();
                        if (pl != null)
                        {
                            // With HasCACKey every pick list is loaded; otherwise only those tied
                            // to the current user's handle.
                            if (PickListRepos.HasCACKey)
                                this.PickLists = PickListRepos.LoadPickLists(0, 0, 0, PickListRepos.HasCACKey, 0);
                            else
                                this.PickLists = PickListRepos.LoadPickLists(Context.User.Handle);
                            // Reselects by name (Record.Str) because the reload produces new
                            // objects. If no name matches, FirstOrDefault yields null, which the
                            // SelectedPickList setter ignores, so the previous list stays
                            // selected. A match reloads its items through the setter.
                            this.SelectedPickList = (PickLists == null) ? null : this.PickLists.FirstOrDefault(p => p.Record.Str == pl.Record.Str); ;
                        }
                    };
                    // Modal, so execution waits here until the dialog closes; the callback above
                    // runs before ShowDialog returns.
                    dlg.ShowDialog();

                }, c => true);
            }
        }

        public ICommand AddCommand
        {
            get
            {
                return GetCommand("AddCommand", (c) =>
                {
                    try
                    {
                        // The result is a caret-delimited record: field 1 is the description ID, 2
                        // the concept ID, 3 the description (reused as the user narrative), 4 the
                        // mapped ICD and 5 the status.
                        string result = NORVOTRO.Services.SnomedService.Execute();
                        // Both IDs must be present; when either is empty the command ends without
                        // a message.
                        if ((result.Piece("^", 1) != "") && (result.Piece("^", 2) != ""))
                        {
                            // IEN 0 marks an item with no stored record yet; it starts ungrouped,
                            // not in use and already selected.
                            ItemRecord pickListItem = new ItemRecord() { SNOMEDDescID = result.Piece("^", 1), SNOMEDConceptID = result.Piece("^", 2), SNOMEDDesc = result.Piece("^", 3),
                                                                         MappedICD = result.Piece("^", 4), IEN = 0, Group = "", InUse = false, IsSelected = true, Qualifiers = "", Rank = "",
                                                                         Status = result.Piece("^", 5), UserNarrative = result.Piece("^", 3) };
                            // if not already in list, then add selected SNOMED item to SelectedPickList
                            ItemRecord item = Items.FirstOrDefault(i => (i.SNOMEDConceptID == pickListItem.SNOMEDConceptID && i.SNOMEDDescID == pickListItem.SNOMEDDescID));
                            // A duplicate is the same concept ID and description ID pair; the same
                            // concept under another description is still accepted.
                            if (item == null)
                            {
                                // Saved against the list's SIEN. An OperationResult whose StatusOk
                                // is null counts as success here, as it does everywhere in this
                                // class.
                                OperationResult opResult = PickListRepos.SavePickListItem(SelectedPickList.Record.SIEN, pickListItem);
                                if (opResult.StatusOk.HasValue && !opResult.StatusOk.Value)
                                {
                                    ShowMessage("Error Adding PickList Item, " + opResult.Message, "Add PickList Item");
                                }
                                else
                                {
                                    // Reload PickListItems so new pick list item is there
                                    Items = LoadPickListItems();
                                }
                            }
                            else ShowMessage("PickList item (" + item.SNOMEDDesc + ") already is in PickList: " + SelectedPickList.Record.Str + ".", "SNOMED Item cannot be added.");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception, including one from the search service, is reported and
                        // leaves Items unchanged.
                        MessageService.ErrorMessage(ex, "Add PickList Item Error");
                    }
                }, c => true);
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                return GetCommand("DeleteCommand", (cp) =>
                {
                    string theResult;
                    // The label is pluralized from the count: 1 gives "1 PickList item selected"
                    // and 3 gives "3 PickList items selected".
                    if (ConfirmMessage("Delete Items", SelectedItems.Count.ToString() + " PickList item" + ((SelectedItems.Count == 1) ? "" : "s") + " selected", "Are you sure that you want to delete the selected PickList items?", out theResult))
                    {
                        using (new BusyCursor(Cursors.Wait))
                        {
                            try
                            {
                                // Each item is deleted on its own. A failure is reported and the
                                // loop moves on to the next item, so part of the selection can be
                                // deleted while the rest stays.
                                foreach (ItemRecord s in SelectedItems)
                                {
                                    // Deletion is keyed by the list's IEN and the item's IEN,
                                    // while saves and loads use the list's SIEN.
                                    OperationResult opResult = PickListRepos.DeletePickListItem(SelectedPickList.Record.IEN, s.IEN);
                                    // Removes the row from the view right away; the reload after
                                    // the loop then replaces Items with the stored state either
                                    // way.
                                    if (opResult.StatusOk.HasValue && opResult.StatusOk.Value) Items.Remove(s);
                                    else ShowMessage(opResult.Message, "Delete PickList Items Error");
                                }
                            }
                            catch (Exception ex)
                            {
                                MessageService.ErrorMessage(ex, "Delete PickList Items Error");
                            }
                        }
                        // Runs after the cursor scope, even after an exception, so the grid always
                        // reflects what the repository now holds.
                        Items = LoadPickListItems();
                    }
                }, cp => this.SelectedItem != null);
            }
        }

        public ICommand GroupCommand
        {
            get
            {
                return GetCommand("GroupCommand", (_) =>
                {
                    // Rebuilds Groups from the items currently shown, so the dialog offers the
                    // existing group names plus a blank choice.
                    GetGroups();
                    GroupEditViewModel context = new GroupEditViewModel()
                    {
                        Groups = this.Groups, Title = "Change the Group for " + SelectedItems.Count.ToString() + " PickList item(s)"
                    };
                    var dlg = new GroupEditView() { Context = context };
                    context.CloseCallback = (group) =>
                    {
                        dlg.Close();
                        // Null means the dialog was cancelled; an empty string is a real choice
                        // that clears the group.
                        if (group != null)
                        {
                            using (new BusyCursor(Cursors.Wait))
                            {
                                foreach (ItemRecord i in SelectedItems)
                                {
                                    // Each item is changed in memory before it is saved, so an
                                    // item whose save fails still shows the new group until the
                                    // reload.
                                    i.Group = group;
                                    OperationResult opResult = PickListRepos.SavePickListItem(SelectedPickList.Record.SIEN, i);
                                    if (opResult.StatusOk.HasValue && !opResult.StatusOk.Value)
                                    {
                                        ShowMessage(opResult.Message, "SavePickListItem error");
                                    }
                                }
                            }
                            // The reload discards in-memory changes, showing only what the
                            // repository accepted.
                            this.Items = this.LoadPickListItems();
                        }
                    };
                    dlg.ShowDialog();
                }, _ => this.SelectedItem != null);
            }
        }

        public ICommand StatusCommand
        {
            get
            {
                return GetCommand("StatusCommand", (_) =>
                {
                    StatusEditViewModel context = new StatusEditViewModel()
                    {
                        Title = "Change the Status for " + SelectedItems.Count.ToString() + " PickList item(s)"
                    };
                    var dlg = new StatusEditView() { Context = context };
                    context.CloseCallback = (status) =>
                    {
                        dlg.Close();
                        // As with groups, null means cancel; any other value is written to every
                        // selected item and saved one item at a time.
                        if (status != null)
                        {
                            using (new BusyCursor(Cursors.Wait))
                            {
                                foreach (ItemRecord i in SelectedItems)
                                {
                                    i.Status = status;
                                    OperationResult opResult = PickListRepos.SavePickListItem(SelectedPickList.Record.SIEN, i);
                                    if (opResult.StatusOk.HasValue && !opResult.StatusOk.Value)
                                    {
                                        ShowMessage(opResult.Message, "SavePickListItem error");
                                    }
                                }
                            }
                            this.Items = this.LoadPickListItems();
                        }
                    };
                    dlg.ShowDialog();
                }, _ => this.SelectedItem != null);
            }
        }

        /// <summary>
        /// Filled by GetGroups just before the group dialog opens.
        /// </summary>
        private List<string> Groups { get; set; }

        public ICommand MergeCommand
        {
            get
            {
                return GetCommand("MergeCommand", (_) =>
                {
                    // The source and target choices both come from the same PickLists collection,
                    // with the current list preset as the target.
                    PickListMergeViewModel context = new PickListMergeViewModel()
                    {
                        Title = "Merge PickList", FromPickLists = this.PickLists, ToPickLists = this.PickLists, ToPickList = this.SelectedPickList
                    };
                    var dlg = new PickListMergeView() { Context = context };
                    context.CloseCallback = (fromPickList, toPickList) =>
                    {
                        dlg.Close();
                        // Both ends must be chosen; otherwise the close counts as a cancel and
                        // nothing is merged.
                        if (fromPickList != null && toPickList != null)
                        {
                            using (new BusyCursor(Cursors.Wait))
                            {
                                // The repository does the merge itself. When it does not report
                                // failure, LoadAllPickLists reloads every list and first selects
                                // the first one.
                                OperationResult opResult = PickListRepos.MergePickLists(fromPickList, toPickList);
                                if (opResult.StatusOk.HasValue && !opResult.StatusOk.Value) { ShowMessage(opResult.Message, "MergePickLists error"); return; }
                                else LoadAllPickLists();
                            }
                            // Index is the target's position within PickLists, so this selects
                            // whichever list holds that position in the collection now loaded.
                            this.SelectedPickList = this.PickLists[toPickList.Index];
                            ShowMessage("Merged PickList: " + fromPickList.Record.Str + " items into PickList: " + toPickList.Record.Str, "Merged PickList");
                        }
                    };
                    dlg.ShowDialog();

                }, param => this.SelectedPickList != null);
            }
        }

        public ICommand QueryCommand
        {
            get
            {
                return GetCommand("QueryCommand", (_) =>
                {
                    PickListQueryViewModel context = new PickListQueryViewModel()
                    {
                        Title = "Query for PickList Items", PickLists = this.PickLists, SelectedPickList = this.SelectedPickList
                    };
                    var dlg = new PickListQueryView() { Context = context };
                    // queryRecord carries the chosen list in its PickList property; null means
                    // cancel.
                    context.CloseCallback = (queryRecord) =>
                    {
                        dlg.Close();
                        if (queryRecord != null)
                        {
                            OperationResult opResult;
                            using (new BusyCursor(Cursors.Wait))
                            {
                                // Execute query
                                opResult = PickListRepos.QueryPickLists(queryRecord);
                                // A failed query is reported, but the selection and reload below
                                // still run.
                                if (opResult.StatusOk.HasValue && !opResult.StatusOk.Value)
                                    ShowMessage("QueryCommand error: " + opResult.Message, "QueryPickLists error");
                            }
                            // Selects by the chosen list's Index within PickLists; the setter
                            // reloads the items, and the next line loads them again.
                            this.SelectedPickList = this.PickLists[queryRecord.PickList.Index];
                            this.Items = LoadPickListItems();
                            // The record count shown is taken from opResult.Code.
                            BaseViewModel.ShowMessage("Query Complete: Returned " + opResult.Code.ToString() + " records.", "QueryPickLists Finished");
                        }
                    };
                    dlg.ShowDialog();
                }, param => ((this.SelectedPickList != null)));
            }
        }

        public ICommand ImportCommand
        {
            get
            {
                return GetCommand("ImportCommand", (_) =>
                {
                    OpenFileDialog openFileDialog = new OpenFileDialog();

                    // Export uses the same extension and filter, so exported files show up in this
                    // dialog.
                    openFileDialog.DefaultExt = "zgp";
                    openFileDialog.Filter = "SNOMED Pick Lists (*." + openFileDialog.DefaultExt + ")|*." + openFileDialog.DefaultExt;
                    openFileDialog.FilterIndex = 1;
                    openFileDialog.Title = "Import SNOMED PickLists";
                    openFileDialog.CheckFileExists = true;
                    // The return value is not checked. A cancelled dialog leaves FileName empty,
                    // which the test below catches.
                    openFileDialog.ShowDialog();
                    string sFile = openFileDialog.FileName;
                    if (sFile != "")
                    {
                        // The proposed list name is the file name without its extension, and the
                        // owner is the current user; the name dialog lets the user change the
                        // name.
                        PickListRecord newPickList = new PickListRecord()
                        {
                            Owner = new StringId(CDACommon.VueCentric.Context.User.Name, CDACommon.VueCentric.Context.User.Handle),
                            Record = { Str = Path.GetFileNameWithoutExtension(openFileDialog.SafeFileName) }
                        };
                        PickListAddViewModel pickListAddViewModel = new PickListAddViewModel()
                        {
                            Title = "Import PickList - Set name of PickList", NewPickList = newPickList
                        };
                        PickListAddView dlg = new PickListAddView() { Context = pickListAddViewModel };
                        // Null means the naming step was cancelled, and the file is then never
                        // read.
                        pickListAddViewModel.CloseCallback = (npl) =>
                        {
                            dlg.Close();
                            if (npl != null)
                            {
                                // The file is parsed only after a name is confirmed, and every
                                // parsed row starts selected.
                                ObservableCollection<ItemRecord> pickListItems = ImportFromTabbedFile(sFile);
                                PickListImportViewModel pickListImportViewModel = new PickListImportViewModel()
                                {
                                    Title = "Imported PickList Items from file: " + sFile,
                                    PickList = newPickList,
                                    PickListItems = pickListItems,
                                    ImportText = "Select which entries you wish to import to PickList: " + newPickList.Record.Str + ", then click Import"
                                };
                                var idlg = new PickListImportView() { Context = pickListImportViewModel };
                                pickListImportViewModel.CloseCallback = (nipl) =>
                                {
                                    idlg.Close();
                                    if (nipl != null)
                                    {
                                        // After a confirmed import every list is reloaded. Then
                                        // the new record object is made current, which loads its
                                        // items by its SIEN.
                                        LoadAllPickLists();
                                        this.SelectedPickList = newPickList;
                                    }
                                };
                                idlg.ShowDialog();
                            }
                        };
                        dlg.ShowDialog();
                    }
                }, param => true);
            }
        }

        public ICommand ExportCommand
        {
            get
            {
                return GetCommand("ExportCommand", (_) =>
                {
                    SaveFileDialog saveFileDialog = new SaveFileDialog();

                    saveFileDialog.DefaultExt = "zgp";
                    saveFileDialog.Filter = "SNOMED Pick Lists (*." + saveFileDialog.DefaultExt + ")|*." + saveFileDialog.DefaultExt;
                    saveFileDialog.FilterIndex = 1;

                    // ShowDialog returns true only when the user confirms a file name.
                    bool? result = saveFileDialog.ShowDialog();
                    if (result == true)
                    {
                        // Writes the items currently shown for the selected list, not a fresh read
                        // from the repository.
                        ExportToTabbedFile(saveFileDialog.FileName);
                        MessageService.InfoMessage("SNOMED PickList was saved to the file named: \r\n\r\n" + saveFileDialog.FileName, "SNOMED PickList Exported");
                    }
                }, param => this.SelectedPickList != null);
            }
        }

        public ICommand DefaultStatusesCommand
        {
            get
            {
                return GetCommand("DefaultStatusesCommand", (_) =>
                {
                    string theResult;
                    if (ConfirmMessage("Default the status of all items", "This will reset the Status of all the items for PickList " + SelectedPickList.Record.Str, "Do you want to reset all the Statuses for the items?",
                                       out theResult))
                    {
                        using (new BusyCursor(Cursors.Wait))
                        {
                            // ResetItemStatuses works on the whole list by its IEN, not just the
                            // selected items. Its return value is shown as the number of statuses
                            // reset.
                            ShowMessage(ProblemRepos.ResetItemStatuses(this.SelectedPickList.Record.IEN).ToString() + " Picklist item Statuses were reset.", "Item Statuses Reset");
                            Items = LoadPickListItems();
                        }
                    }
                }, param => this.SelectedPickList != null);
            }
        }

        public ICommand ZeroFreqCommand
        {
            get
            {
                // Enabled only when there is a current item and GetCount finds at least one
                // selected item with a positive Freq.
                return GetCommand("ZeroFreqCommand", (_) =>
                {
                    string theResult;
                    if (ConfirmMessage("Zero Frequency", SelectedItems.Count.ToString() + " PickList item" + ((SelectedItems.Count == 1) ? "" : "s") + " selected", "Are you sure that you want to zero the frequency count of all selected PickList items?", out theResult))
                    {
                        // Freq is zeroed in memory and then stored through SetFreq, keyed by the
                        // list's IEN. A failure is reported and the loop continues.
                        foreach (ItemRecord s in SelectedItems)
                        {
                            s.Freq = 0;
                            OperationResult opResult = PickListRepos.SetFreq(SelectedPickList.Record.IEN, s, 0);
                            if (opResult.StatusOk.HasValue && !opResult.StatusOk.Value)
                                ShowMessage("Error setting Frequency to 0, " + opResult.Message, "Setting Frequency to Zero");
                        }
                        Items = LoadPickListItems();
                    }
                }, cp => ((this.SelectedItem != null) && (GetCount() > 0)));
            }
        }

        #endregion

        /// <summary>
        /// Counts the selected items whose Freq is above zero; for example, frequencies 0, 3 and 5
        /// give 2. With no selection it returns 0.
        /// </summary>
        private int GetCount()
        {
            int count = 0;
            if (SelectedItems != null) count += SelectedItems.Count(item => item.Freq > 0);
            return count;
        }

        #region Public Properties
        /// <summary>
        /// Replacing the collection notifies the view; LoadAllPickLists and EditPickListsCommand
        /// swap in freshly loaded collections this way.
        /// </summary>
        public ObservableCollection<PickListRecord> PickLists
        {
            get { return _pickLists; }
            set { _pickLists = value; NotifyPropertyChanged("PickLists"); }
        }

        public PickListRecord SelectedPickList
        {
            get { return _selectedPickList; }
            set
            {
                // Null is ignored, so once a list is selected there is always one, and an
                // unmatched lookup keeps the current list.
                if (value != null)
                {
                    _selectedPickList = value;
                    // Clearing SelectedItem first makes LoadPickListItems pick the new list's
                    // first item instead of searching for an IEN from the old list.
                    SelectedItem = null;
                    if (SelectedItems != null) SelectedItems.Clear();
                    // Clears the current collection in place so the view empties before the load
                    // below, which can be slow.
                    Items.Clear();
                    NotifyPropertyChanged("Items");
                    // Lets the dispatcher render the emptied grid before the synchronous load
                    // blocks the UI thread.
                    DoEvents();
                    Items = LoadPickListItems();
                    NotifyPropertyChanged("SelectedPickList");
                }
            }
        }

        // Allow the UI to refresh so PickLists ListView is responsive
        private static void DoEvents()
        {
            // A nested dispatcher frame keeps processing queued work until its Continue flag turns
            // false.
            DispatcherFrame frame = new DispatcherFrame();
            // Queued at Background priority, so the callback runs only after higher-priority work
            // such as input and rendering; it then ends the frame.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                                                     new SendOrPostCallback(delegate(object arg)

                {
                    var f = arg as DispatcherFrame;
                    if (f != null)
                        f.Continue = false;
                }
                                                         ),
                                                     frame);
            // Blocks here while messages are processed, until the callback above stops the frame.
            Dispatcher.PushFrame(frame);
        }

        public ObservableCollection<ItemRecord> Items
        {
            get { return _items; }
            set
            {
                // Null is ignored, so a load that returns null leaves the previous collection in
                // place.
                if (value != null)
                {
                    _items = value;
                    NotifyPropertyChanged("Items");
                }
            }
        }

        public ObservableCollection<ItemRecord> SelectedItems
        {
            get { return _selectedItems; }
            set
            {
                // Null or empty selections are ignored, so the last non-empty selection stays
                // until SelectedPickList clears it.
                if ((value != null) && (value.Count > 0))
                {
                    _selectedItems = value;
                    NotifyPropertyChanged("SelectedItems");
                }
            }
        }

        public ItemRecord SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Null is accepted here, and it disables the item commands whose canExecute checks
                // SelectedItem.
                _selectedItem = value;
                NotifyPropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// The Header properties feed the column headers and the first row written by
        /// ExportToTabbedFile.
        /// </summary>
        public string HeaderGroup
        {
            get { return _headerGroup; }
            set { _headerGroup = value; NotifyPropertyChanged("HeaderGroup"); }
        }

        public string HeaderSNOMEDDesc
        {
            get { return _headerSNOMEDDesc; }
            set { _headerSNOMEDDesc = value; NotifyPropertyChanged("HeaderSNOMEDDesc"); }
        }

        public string HeaderStatus
        {
            get { return _headerStatus; }
            set { _headerStatus = value; NotifyPropertyChanged("HeaderStatus"); }
        }

        public string HeaderSNOMEDConceptID
        {
            get { return _headerSNOMEDConceptID; }
            set { _headerSNOMEDConceptID = value; NotifyPropertyChanged("HeaderSNOMEDConceptID"); }
        }

        public string HeaderSNOMEDDescID
        {
            get { return _headerSNOMEDDescID; }
            set { _headerSNOMEDDescID = value; NotifyPropertyChanged("HeaderSNOMEDDescID"); }
        }
        #endregion

        private ObservableCollection<ItemRecord> LoadPickListItems()
        {
            ObservableCollection<ItemRecord> result;
            using (new BusyCursor(Cursors.Wait))
            {
                // Loaded by the list's SIEN, so SelectedPickList must already be set before this
                // is called.
                result = PickListRepos.LoadPickListItems(this.SelectedPickList.Record.SIEN);
                // Keep selection
                if (this.SelectedItem != null)
                {
                    // Selection survives a reload by matching IEN, because the reload yields new
                    // ItemRecord objects. If the item is gone, SelectedItem keeps its old object.
                    ItemRecord item = result.FirstOrDefault(i => (i.IEN == this.SelectedItem.IEN));
                    if (item != null)
                    {
                        SelectedItem = item;
                        SelectedItem.IsSelected = true;
                    }
                }
                else
                {
                    // With no current item, the first loaded item becomes current; an empty or
                    // null result leaves none.
                    if (result != null && result.Count > 0)
                    {
                        this.SelectedItem = result[0];
                        this.SelectedItem.IsSelected = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Set once CloseCommand runs and never reset.
        /// </summary>
        public bool IsClosing { get; private set; }
        public ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand", (_) =>
                {
                    // IsClosing is set before the callback, so the host can see that the close
                    // came from this command.
                    this.IsClosing = true;
                    if (this.CloseCallback != null)
                    {
                        this.CloseCallback(null);
                    }
                }, _ => true);
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                return GetCommand("SaveCommand", (_) =>
                {
                    if (this.CloseCallback != null)
                    {
                        // Passes the current list as the result; it is null if no list has ever
                        // been selected.
                        this.CloseCallback(SelectedPickList);
                    }
                }, _ => true);
            }
        }

        private void LoadAllPickLists()
        {
            using (new BusyCursor(Cursors.Wait))
            {
                // Reloads the lists for the current user's handle, with HasCACKey passed through.
                PickLists = PickListRepos.LoadPickLists(0, 0, CDACommon.VueCentric.Context.User.Handle, PickListRepos.HasCACKey, 0, false);
            }
            // Selecting the first list reloads its items through the SelectedPickList setter.
            if (PickLists.Count > 0) SelectedPickList = PickLists.FirstOrDefault();
        }

        private void GetGroups()
        {
            // Starts with a blank entry so the group dialog can clear a group. For example, item
            // groups "A", null, "B", "A" give "", "A", "B".
            Groups = new List<string>();
            Groups.Add(""); // Blank entry
            foreach (ItemRecord i in Items)
            {
                // Null groups are skipped, and Contains keeps only the first occurrence, so groups
                // stay in the order they first appear.
                if (i.Group != null && !Groups.Contains(i.Group))
                    Groups.Add(i.Group);
            }
        }

        private void ExportToTabbedFile(string sFile)
        {
            using (new BusyCursor(Cursors.Wait))
            {
                try
                {
                    using (StreamWriter sw = new StreamWriter(sFile))
                    {
                        // Writes a header row, then one row per item in the same five-column order:
                        // Group, SNOMED Desc, Status, SNOMED Concept ID, SNOMED Desc ID.
                        string line = HeaderGroup + TAB + HeaderSNOMEDDesc + TAB + HeaderStatus + TAB + HeaderSNOMEDConceptID + TAB + HeaderSNOMEDDescID;
                        sw.WriteLine(line);
                        foreach (ItemRecord i in Items)
                        {
                            sw.WriteLine(i.Group + TAB + i.SNOMEDDesc + TAB + i.Status + TAB + i.SNOMEDConceptID + TAB + i.SNOMEDDescID);
                        }
                        sw.Close();
                    }
                }
                catch (Exception err)
                {
                    // Any write error is shown in a message box, and the rows written before it
                    // stay in the file.
                    MessageBox.Show(err.Message);
                }
            }
        }

        private ObservableCollection<ItemRecord> ImportFromTabbedFile(string sFile)
        {
            ObservableCollection<ItemRecord> result = new ObservableCollection<ItemRecord>();
            using (new BusyCursor(Cursors.Wait))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(sFile))
                    {
                        string header = HeaderGroup + TAB + HeaderSNOMEDDesc + TAB + HeaderStatus + TAB + HeaderSNOMEDConceptID + TAB + HeaderSNOMEDDescID;
                        bool firstLine = true;
                        // Peek returns -1 at the end of the stream, so every line, including the last,
                        // is read.
                        while (sr.Peek() >= 0)
                        {
                            // Each non-empty line other than a leading header row becomes one item,
                            // with fields taken in the order ExportToTabbedFile writes them.
                            string line = sr.ReadLine() ?? "";
                            bool isHeader = firstLine && line == header;
                            firstLine = false;
                            if (!line.IsEmpty() && !isHeader)
                            {
                                // IsSelected starts true so every row is preselected in the import
                                // dialog; IEN is left at its default.
                                ItemRecord pickListItem = new ItemRecord()
                                {
                                    Group = line.Piece("\t", 1), SNOMEDDesc = line.Piece("\t", 2), Status = line.Piece("\t", 3), SNOMEDConceptID = line.Piece("\t", 4), SNOMEDDescID = line.Piece("\t", 5), IsSelected = true
                                };
                                result.Add(pickListItem);
                            }
                        }
                        sr.Close();
                    }
                }
                catch (Exception err)
                {
                    // A read error is shown, and the rows parsed before it are still returned.
                    MessageBox.Show(err.Message);
                }
            }
            // Never null: a file with no lines, or one that cannot be opened, gives an empty
            // collection.
            return result;
        }
    }
}
