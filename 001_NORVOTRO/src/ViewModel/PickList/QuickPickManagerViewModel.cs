/*
 * Backs a WPF window for managing SNOMED pick lists and their items. The selected pick list drives
 * Items, which is reloaded from PickListRepos whenever the selection changes or a command changes
 * items on the server. Each command opens a modal dialog built from a view and a view-model
 * Context; the dialog's CloseCallback closes it and, on a non-null result, saves through the
 * repository and reloads Items or PickLists. Import and export use a tab-separated text file whose
 * header row is built from the five Header properties, so changing a header changes both the row
 * written and the row import skips. Provider and Session are read fresh from VCInit on every
 * access.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Base;
using NORVOTRO.View.PickList;
using NORVOTRO.Util;
using Microsoft.Win32;
using System.Linq;
using BEHSNMDSvc;
using System.IO;

namespace NORVOTRO.ViewModel.PickList
{

	/// <summary>
	/// Holds the pick list and item state for the manager window and exposes the commands it binds
	/// to. It also supplies CloseCallback and CloseCommand for ICloseCommandProvider.
	/// </summary>
	public class QuickPickManagerViewModel : BaseViewModel, Interface.ViewModel.ICloseCommandProvider
	{
		/// <summary>
		/// Field separator used by both ExportToTabbedFile and ImportFromTabbedFile. Files written
		/// with one separator will not split into the expected five fields if read with another.
		/// </summary>
		private const string TAB = "\t";
		/// <summary>
		/// Set by the constructor, so Get returns the most recently constructed instance. Get
		/// returns null if none has been built yet, and a second construction replaces the first.
		/// </summary>
		private static QuickPickManagerViewModel _instance;
		
        /// <summary>
        /// The constructor only registers this instance for Get. Lists and items stay empty until a
        /// pick list is loaded or selected.
        /// </summary>
        public QuickPickManagerViewModel()
        {
            _instance = this;
        }

        public static QuickPickManagerViewModel Get()
        {
            return _instance;
        }

        /// <summary>
        /// Re-evaluated on every access. Handle is passed to LoadPickLists, and Name and Handle
        /// become the Owner of an imported pick list.
        /// </summary>
        private CSS_User.ICSS_User Provider
        {
            get { return MSC.VC.Common.VCInit.VCUser(); }
        }

        /// <summary>
        /// Used only by AddCommand to locate the SNOMED lookup service by ProgID.
        /// </summary>
        private CIA_CSS.ICSS_Session Session
        {
            get { return MSC.VC.Common.VCInit.VCSession(); }
        }
        

        #region IClosableViewModel
        /// <summary>
        /// CloseCommand invokes this with null and SaveCommand with SelectedPickList, so the
        /// receiver can tell a plain close from a save by the argument.
        /// </summary>
        public Action<PickListRecord> CloseCallback { get; set; }
        #endregion //IClosableViewModel

        /// <summary>
        /// The five header values are the column titles that ExportToTabbedFile writes as the first
        /// line. ImportFromTabbedFile builds the same string to recognise and skip that line.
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
        /// Rebuilt by GetGroups just before the group dialog opens, so it reflects only the Items
        /// loaded at that moment.
        /// </summary>
        private List<string> Groups { get; set; }

        #region COMMANDS

        /// <summary>
        /// Exposes the EditPickLists Command object, that when executed will display a new PickListManagerView window and set the PickListList
        /// </summary>
        public ICommand EditPickListsCommand
        {
            get
            {
                // The first lambda is the command body and the second its can-execute test, which
                // is always true here.
                return GetCommand("EditPickListsCommand",
                    _ =>
                    {
                        // The editor starts with the current lists and selection so it can open on
                        // the list the user is viewing.
                        var context = new PickListManagerViewModel { Title = "Edit PickList", PickLists = PickLists, SelectedPickList = SelectedPickList };
                        var dlg = new PickListManagerView { Context = context };
                        // Runs when the editor closes. A null pick list means nothing was chosen,
                        // and the lists are left as they were.
                        context.CloseCallback = (pl) =>
                            {
                                dlg.Close();
                                if (pl != null)
                                {
                                    // HasCACKey chooses the LoadPickLists form. When it is set,
                                    // the form taking the key flag is used; otherwise lists are
                                    // loaded by the provider's Handle.
                                    if (PickListRepos.HasCACKey)
                                        PickLists = PickListRepos.LoadPickLists(0, 0, 0, PickListRepos.HasCACKey, 0, false);
                                    else
                                        PickLists = PickListRepos.LoadPickLists(Provider.Handle);
                                    // Reselects by matching Record.Str, the list name. If no
                                    // reloaded list has that name, FirstOrDefault yields null, and
                                    // because the SelectedPickList setter ignores null, the
                                    // previous selection object stays in place.
                                    SelectedPickList = (PickLists == null) ? null : PickLists.FirstOrDefault(p => p.Record.Str == pl.Record.Str);
                                }
                            };
                        dlg.ShowDialog();
                    },
                    _ => (true)
                );
            }
        }

        /// <summary>
        /// Exposes the AddCommand Command object
        /// </summary>
        public ICommand AddCommand
        {
            get
            {
                return GetCommand("AddCommand",
                    _ =>
                    {
                        try
                        {
                            // The cast throws if the service found is of another type. That
                            // exception, like any other in this body, is caught below and shown as
                            // a message.
                            SNMDSVC snm = (SNMDSVC)Session.FindServiceByProgID("BEHSNMDSVC.SNMDSVC");
                            // The returned string is read by '^' pieces. Piece 1 is the
                            // description ID, 2 the concept ID, 3 the description (also used as
                            // the user narrative), 4 the mapped ICD and 5 the status.
                            var conceptDesc = snm.Execute();
                            // Both IDs must be present. If either piece is empty, the command ends
                            // with no message and nothing is saved.
                            if (conceptDesc.Piece("^", 1) != "" && conceptDesc.Piece("^", 2) != "")
                            {
                                var pickListItem = new ItemRecord
                                {
                                    SNOMEDDescID = conceptDesc.Piece("^", 1),
                                    SNOMEDConceptID = conceptDesc.Piece("^", 2),
                                    SNOMEDDesc = conceptDesc.Piece("^", 3),
                                    MappedICD = conceptDesc.Piece("^", 4),
                                    IEN = 0,
                                    Group = "",
                                    InUse = false,
                                    IsSelected = true,
                                    Qualifiers = "",
                                    Rank = "",
                                    Status = conceptDesc.Piece("^", 5),
                                    UserNarrative = conceptDesc.Piece("^", 3)
                                };
                                // The duplicate check needs both IDs to match an item already in
                                // Items. For example, the same concept ID with a different
                                // description ID counts as a new item and is saved.
                                var found = Items.FirstOrDefault(i => i.SNOMEDConceptID == pickListItem.SNOMEDConceptID && i.SNOMEDDescID == pickListItem.SNOMEDDescID);
                                if (found == null)
                                {
                                    // Saved under the selected list's SIEN with IEN 0. A null
                                    // SelectedPickList throws here, and the catch below reports
                                    // it.
                                    var opResult = PickListRepos.SavePickListItem(SelectedPickList.Record.SIEN, pickListItem);
                                    // Only an explicit false counts as failure. When StatusOk is
                                    // null the save is treated as successful, and Items is
                                    // reloaded from the server.
                                    if (opResult.StatusOk.HasValue && !opResult.StatusOk.Value)
                                        ShowMessage("Error Adding PickList Item, " + opResult.Message, "Add PickList Item");
                                    else
                                        Items = LoadPickListItems();
                                }
                                else
                                    ShowMessage("PickList item (" + found.SNOMEDDesc + ") already is in PickList: " + SelectedPickList.Record.Str + ".", "SNOMED Item cannot be added.");
                            }
                        }
                        catch (Exception ex)
                        {
                            // Exceptions from the service lookup, the lookup dialog or the save
                            // all end here. Nothing is retried.
                            ShowMessage(ex.Message, "Add PickList Item Error");
                        }
                    },
                    _ => (true)
                );
            }
        }

        /// <summary>
        /// Exposes the DeleteCommand Command object, that when executed will remove selected ItemRecord items from the Items collection.
        /// </summary>
        public ICommand DeleteCommand
        {
            get
            {
                return GetCommand("DeleteCommand",
                    _ =>
                    {
                        string message;
                        // The summary is pluralised from the count: 1 gives "1 PickList item
                        // selected" and 3 gives "3 PickList items selected". Nothing is deleted
                        // unless the user confirms.
                        if (ConfirmMessage("Delete Items", SelectedItems.Count.ToString() + " PickList item" + ((SelectedItems.Count == 1) ? "" : "s") + " selected", "Are you sure that you want to delete the selected PickList items?", out message))
                        {
                            using (new BusyCursor(Cursors.Wait))
                            {
                                try
                                {
                                    foreach (var pickListItem in SelectedItems)
                                    {
                                        // Deletion is keyed by the list's Record.IEN and the
                                        // item's IEN. Saves elsewhere in the class key by SIEN.
                                        var opResult = PickListRepos.DeletePickListItem(SelectedPickList.Record.IEN, pickListItem.IEN);
                                        // Here success requires StatusOk to be true, so a null
                                        // status counts as a failure and the item stays in Items.
                                        // This is the opposite of the save checks, which fail only
                                        // on an explicit false.
                                        if (opResult.StatusOk.HasValue && opResult.StatusOk.Value)
                                        {
                                            // Removing locally gives immediate feedback. The full
                                            // reload below replaces Items anyway.
                                            Items.Remove(pickListItem);
                                        }
                                        else
                                            ShowMessage(opResult.Message, "Delete PickList Items Error");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // An exception stops the loop. Items deleted before it stay
                                    // deleted on the server.
                                    ShowMessage(ex.Message, "Delete PickList Items Error");
                                }
                            }
                            // Reloads after the busy cursor is released and whether or not any
                            // delete failed, so Items shows the server's state after a partial
                            // run.
                            Items = LoadPickListItems();
                        }
                    },
                    cp => (SelectedItem != null)
                );
            }
        }

        /// <summary>
        /// Exposes the GroupCommand Command object, that when executed will display the GroupEditView window so that SelectedItems can be assigned to a Group.
        /// </summary>
        public ICommand GroupCommand
        {
            get
            {
                return GetCommand("GroupCommand",
                    _ =>
                    {
                        // Groups are built from the loaded Items, so the dialog offers only groups
                        // already in use plus the empty group.
                        GetGroups();
                        // The title reports how many items the change will affect, taken from
                        // SelectedItems at the time the dialog opens.
                        var context = new GroupEditViewModel { Groups = Groups, Title = "Change the Group for " + SelectedItems.Count.ToString() + " PickList item(s)" };
                        var dlg = new GroupEditView { Context = context };
                        context.CloseCallback = (group) =>
                            {
                                dlg.Close();
                                if (group != null)
                                {
                                    using (new BusyCursor(Cursors.Wait))
                                    {
                                        foreach (var pickListItem in SelectedItems)
                                        {
                                            // The group is assigned in memory before saving. An
                                            // item whose save fails keeps the new value only until
                                            // the reload below replaces Items.
                                            pickListItem.Group = group;
                                            // Each item is saved separately. A failure shows a
                                            // message and the loop goes on with the rest.
                                            OperationResult opResult = PickListRepos.SavePickListItem(SelectedPickList.Record.SIEN, pickListItem);
                                            if (opResult.StatusOk.HasValue && !opResult.StatusOk.Value)
                                                ShowMessage(opResult.Message, "SavePickListItem error");
                                        }
                                    }
                                    // Load all items after making a property like Group editable
                                    Items = LoadPickListItems();
                                }
                            };
                        dlg.ShowDialog();
                    },
                    _ => (SelectedItem != null)
                );
            }
        }

        /// <summary>
        /// Exposes the StatusCommand Command object, that when executed will display the StatusEditView window so that the SelectedItems status can be changed.
        /// </summary>
        public ICommand StatusCommand
        {
            get
            {
                return GetCommand("StatusCommand",
                    _ =>
                    {
                        // No list of choices is passed in; StatusEditViewModel supplies its own
                        // choices.
                        var context = new StatusEditViewModel { Title = "Change the Status for " + SelectedItems.Count.ToString() + " PickList item(s)" };
                        var dlg = new StatusEditView { Context = context };
                        context.CloseCallback = (status) =>
                            {
                                dlg.Close();
                                if (status != null)
                                {
                                    using (new BusyCursor(Cursors.Wait))
                                    {
                                        foreach (var pickListItem in SelectedItems)
                                        {
                                            // As with groups, the status is set on the in-memory
                                            // item first, and the reload afterwards replaces it
                                            // with what the server holds.
                                            pickListItem.Status = status;
                                            OperationResult opResult = PickListRepos.SavePickListItem(SelectedPickList.Record.SIEN, pickListItem);
                                            if (opResult.StatusOk.HasValue && !opResult.StatusOk.Value)
                                                ShowMessage(opResult.Message, "SavePickListItem error");
                                        }
                                    }
                                    // Load all items after making a property like Status editable
                                    Items = LoadPickListItems();
                                }
                            };
                        dlg.ShowDialog();
                    },
                    _ => (SelectedItem != null)
                );
            }
        }

        /// <summary>
        /// Exposes the MergeCommand Command object, that when executed will display the PickListMergeView window so that SelectedItems can be merged to a different PickList.
        /// </summary>
        public ICommand MergeCommand
        {
            get
            {
                return GetCommand("MergeCommand",
                    _ =>
                    {
                        // Both source and target choices come from the same PickLists collection.
                        // The target starts as the list now selected.
                        var context = new PickListMergeViewModel
                        {
                            Title = "Merge PickList",
                            FromPickLists = PickLists,
                            ToPickLists = PickLists,
                            ToPickList = SelectedPickList
                        };
                        var dlg = new PickListMergeView { Context = context };
                        context.CloseCallback = (fromPickList, toPickList) =>
                        {
                            dlg.Close();
                            // Both ends must be chosen; otherwise the dialog's close changes
                            // nothing.
                            if (fromPickList != null && toPickList != null)
                            {
                                using (new BusyCursor(Cursors.Wait))
                                {
                                    // The merge is carried out by the repository. On an explicit
                                    // failure the message is shown and the method returns before
                                    // reloading, so the selection is unchanged.
                                    OperationResult opResult = PickListRepos.MergePickLists(fromPickList, toPickList);
                                    if (opResult.StatusOk.HasValue && !opResult.StatusOk.Value)
                                    {
                                        ShowMessage(opResult.Message, "MergePickLists error");
                                        return;
                                    }
                                    else
                                    {
                                        // After a merge - reload all Picklists
                                        LoadAllPickLists();
                                    }
                                }
                                // The target is reselected by its Index into PickLists. This runs
                                // only after a successful merge, and it assumes the reloaded
                                // collection keeps the same order.
                                SelectedPickList = PickLists[toPickList.Index];
                                // The confirmation names both lists by Record.Str.
                                ShowMessage("Merged PickList: " + fromPickList.Record.Str + " items into PickList: " + toPickList.Record.Str, "Merged PickList");
                            }
                        };
                        dlg.ShowDialog();
                    },
                    param => (SelectedPickList != null)
                );
            }
        }

        /// <summary>
        /// Exposes the QueryCommand Command object, that when executed will display the PickListQueryView window so that SelectedItems can be queried and merged to a different PickList.
        /// </summary>
        public ICommand QueryCommand
        {
            get
            {
                return GetCommand("QueryCommand",
                    _ =>
                    {
                        // The query dialog receives the current lists and selection so the user
                        // can pick the target list inside it.
                        var context = new PickListQueryViewModel
                        {
                            Title = "Query for PickList Items",
                            PickLists = PickLists,
                            SelectedPickList = SelectedPickList
                        };
                        var dlg = new PickListQueryView { Context = context };
                        context.CloseCallback = queryRecord =>
                            {
                                dlg.Close();
                                if (queryRecord != null)
                                {
                                    OperationResult opResult;
                                    using (new BusyCursor(Cursors.Wait))
                                    {
                                        // A failure shows a message, but the steps after this
                                        // block still run: the list is reselected, Items reloaded,
                                        // and the final message reports opResult.Code.
                                        opResult = PickListRepos.QueryPickLists(queryRecord);
                                        if (opResult.StatusOk.HasValue && !opResult.StatusOk.Value)
                                        {
                                            ShowMessage("QueryCommand error: " + opResult.Message, "QueryPickLists error");
                                        }
                                    }
                                    // Reselects by queryRecord.PickList.Index into PickLists, so
                                    // the index must refer to the current order of PickLists.
                                    SelectedPickList = PickLists[queryRecord.PickList.Index];
                                    Items = LoadPickListItems();
                                    ShowMessage("Query Complete: Returned " + opResult.Code + " records.", "QueryPickLists Finished");
                                }
                            };
                        dlg.ShowDialog();
                    },
                    param => (SelectedPickList != null)
                );
            }
        }

        /// <summary>
        /// Exposes the ImportCommand Command object, that when executed will import PickList Items from a ".zgp" file.
        /// </summary>
        public ICommand ImportCommand
        {
            get
            {
                return GetCommand("ImportCommand",
                    _ =>
                    {
                        // CheckFileExists makes the dialog refuse a name that does not exist, so
                        // only an existing file or a cancel comes back.
                        var openFileDialog = new OpenFileDialog
                        {
                            DefaultExt = "zgp",
                            FilterIndex = 1,
                            Title = "Import SNOMED PickLists",
                            CheckFileExists = true,
                        };
                        // Builds the filter from DefaultExt, giving "SNOMED Pick Lists
                        // (*.zgp)|*.zgp".
                        openFileDialog.Filter = "SNOMED Pick Lists (*." + openFileDialog.DefaultExt + ")|*." + openFileDialog.DefaultExt;

                        // The dialog's result is not checked. A cancel leaves FileName empty,
                        // which the test below treats as "do nothing".
                        openFileDialog.ShowDialog();
                        string sFile = openFileDialog.FileName;
                        if (sFile != "")
                        {
                            // The new list is owned by the current provider. Its name defaults to
                            // the file name without extension, so picking "Cardio.zgp" suggests
                            // "Cardio".
                            var newPickList = new PickListRecord
                            {
                                Owner = new StringId(Provider.Name, Provider.Handle),
                                Record = { Str = Path.GetFileNameWithoutExtension(openFileDialog.SafeFileName) }
                            };

                            var context = new PickListAddViewModel()
                            {
                                Title = "Import PickList - Set name of PickList",
                                NewPickList = newPickList
                            };
                            var dlg = new PickListAddView { Context = context };

                            // The file is parsed only after the user confirms a name. A null
                            // result from the name dialog ends the import with nothing read.
                            context.CloseCallback = (npl) =>
                                {
                                    dlg.Close();
                                    if (npl != null)
                                    {
                                        // Parse errors are shown inside ImportFromTabbedFile, and
                                        // any items read before the error are still offered.
                                        var items = this.ImportFromTabbedFile(sFile);
                                        var context2 = new PickListImportViewModel
                                        {
                                            Title = "Imported PickList Items from file: " + sFile,
                                            PickList = newPickList,
                                            PickListItems = items,
                                            ImportText = "Select which entries you wish to import to PickList: " + newPickList.Record.Str + ", then click Import"
                                        };
                                        var dlg2 = new PickListImportView() { Context = context2 };
                                        // The import view model saves the chosen items itself. A
                                        // non-null result here only triggers the refresh.
                                        context2.CloseCallback = (nipl) =>
                                            {
                                                dlg2.Close();
                                                if (nipl != null)
                                                {
                                                    // After reload, newPickList, the record built above,
                                                    // becomes the selection rather than an element of
                                                    // the reloaded PickLists. Its Record must therefore
                                                    // carry the key LoadPickListItems needs.
                                                    LoadAllPickLists();
                                                    SelectedPickList = newPickList;
                                                }
                                            };
                                        dlg2.ShowDialog();
                                    }
                                };
                            dlg.ShowDialog();
                        }
                    },
                    param => (true)
                );
            }
        }

        /// <summary>
        /// Exposes the ExportCommand Command object, that when executed will export the selected PickList Items to a ".zgp" file.
        /// </summary>
        public ICommand ExportCommand
        {
            get
            {
                return GetCommand("ExportCommand",
                    _ =>
                    {
                        var saveFileDialog = new SaveFileDialog
                        {
                            DefaultExt = "zgp",
                            FilterIndex = 1
                        };
                        saveFileDialog.Filter = "SNOMED Pick Lists (*." + saveFileDialog.DefaultExt + ")|*." + saveFileDialog.DefaultExt;

                        // ShowDialog returns a nullable bool, and only true starts the export.
                        // Cancel and close return false.
                        var result = saveFileDialog.ShowDialog();
                        if (result.HasValue && result.Value)
                        {
                            // Writes every item in Items, the loaded items of the selected list,
                            // not just the selected rows.
                            ExportToTabbedFile(saveFileDialog.FileName);
                            
                            MSC.VC.Common.Utility.ShowInfo("SNOMED PickList was saved to the file named: \r\n\r\n" + saveFileDialog.FileName, "SNOMED PickList Exported");
                        }
                    },
                    param => (SelectedPickList != null)
                );
            }
        }

        /// <summary>
        /// Exposes the DefaultStatusesCommand Command object, that when executed will default the selected PickList's Items statuses.
        /// </summary>
        public ICommand DefaultStatusesCommand
        {
            get
            {
                return GetCommand("DefaultStatusesCommand",
                    _ =>
                    {
                        string message;
                        // The confirmation names the list by Record.Str. The reset applies to
                        // every item in it, not only the selected rows.
                        if (ConfirmMessage("Default the status of all items", "This will reset the Status of all the items for PickList " + SelectedPickList.Record.Str,
                            "Do you want to reset all the Statuses for the items?", out message))
                        {
                            using (new BusyCursor(Cursors.Wait))
                            {
                                // The reset is done by ProblemRepos against the list's Record.IEN.
                                // The count returned is reported as-is.
                                var count = ProblemRepos.ResetItemStatuses(SelectedPickList.Record.IEN);
                                ShowMessage(count + " Picklist item Statuses were reset.", "Item Statuses Reset");
                                // Reloads inside the busy cursor so the reset statuses show at
                                // once.
                                Items = LoadPickListItems();
                            }
                        }
                    },
                    param => (SelectedPickList != null)
                );
            }
        }

        /// <summary>
        /// Exposes the ZeroFreqCommand Command object, that when executed will zero the Freq of the selected PickList's Items.
        /// </summary>
        public ICommand ZeroFreqCommand
        {
            get
            {
                return GetCommand("ZeroFreqCommand",
                    _ =>
                    {
                        string message;
                        // Same pluralised confirmation as DeleteCommand. Only the selected items
                        // are zeroed.
                        if (ConfirmMessage("Zero Frequency", SelectedItems.Count.ToString() + " PickList item" + ((SelectedItems.Count == 1) ? "" : "s") + " selected", "Are you sure that you want to zero the frequency count of all selected PickList items?", out message))
                        {
                            foreach (var pickListItem in SelectedItems)
                            {
                                // Freq is zeroed in memory first, and the server is then updated
                                // through SetFreq with the list's IEN. A failure shows a message
                                // and the loop continues.
                                pickListItem.Freq = 0;
                                OperationResult opResult = PickListRepos.SetFreq(this.SelectedPickList.Record.IEN, pickListItem, 0);
                                if (opResult.StatusOk.HasValue && !opResult.StatusOk.Value)
                                    ShowMessage("Error setting Frequency to 0, " + opResult.Message, "Setting Frequency to Zero");
                            }
                            Items = LoadPickListItems();
                        }
                    },
                    _ => (SelectedItem != null && this.GetCount() > 0)
                );
            }
        }
        #endregion //COMMANDS

        /// <summary>
        /// Counts selected items with Freq above zero. For selected frequencies 0, 3 and 1 it
        /// returns 2; a null SelectedItems gives 0.
        /// </summary>
        private int GetCount()
        {
            var count = 0;
            if (SelectedItems != null)
            {
                count = count + SelectedItems.Count(item => item.Freq > 0);
            }
            return count;
        }

        /// <summary>
        /// Loads by provider Handle with the HasCACKey flag. Assigning SelectedPickList to the
        /// first list triggers its setter, which clears and reloads Items. When no lists come back,
        /// the old selection is left.
        /// </summary>
        private void LoadAllPickLists()
        {
            using (new BusyCursor(Cursors.Wait))
                PickLists = PickListRepos.LoadPickLists(0, 0, Provider.Handle, NORVOTRO.Model.Repository.PickListRepos.HasCACKey, 0, false);
            // Set the initial selected PickList.
            if (PickLists.Count > 0)
                SelectedPickList = PickLists.FirstOrDefault();
        }

        /// <summary>
        /// Starts with the empty group so the dialog can clear a group, then adds each distinct
        /// non-null group in first-seen order. For example, item groups "A", null, "B", "A" give
        /// "", "A", "B".
        /// </summary>
        private void GetGroups()
        {
            Groups = new List<string> { "" };
            foreach (var item in Items)
            {
                if ((item.Group != null) && (!Groups.Contains(item.Group)))
                {
                    Groups.Add(item.Group);
                }
            }
        }

        /// <summary>
        /// Writes the header row and then one row per item in Items, each with five tab-separated
        /// fields in the header's order.
        /// </summary>
        private void ExportToTabbedFile(string sFile)
        {
            using (new BusyCursor(Cursors.Wait))
            {
                try
                {
                    // If writing throws, the exception is shown and the writer is still closed
                    // by the using block.
                    using (var file = new StreamWriter(sFile))
                    {
                    // The header row is the same string ImportFromTabbedFile compares its first
                    // line against.
                    var line = HeaderGroup + TAB + HeaderSNOMEDDesc + TAB + HeaderStatus + TAB + HeaderSNOMEDConceptID + TAB + HeaderSNOMEDDescID;
                    file.WriteLine(line);
                    foreach (var item in Items)
                    {
                        // A null field adds nothing between the tabs, so the row keeps five
                        // positions. For example, a null Group gives a row starting with a tab.
                        line = item.Group + TAB + item.SNOMEDDesc + TAB + item.Status + TAB + item.SNOMEDConceptID + TAB + item.SNOMEDDescID;
                        file.WriteLine(line);
                    }
                    file.Close();
                    }
                }
                catch (Exception ex)
                {
                    // The error is shown in a plain message box, and the method returns normally.
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Reads one item per non-empty line, taking fields 1 to 5 by tab position in the same
        /// order ExportToTabbedFile writes. A first line equal to the header row it writes is
        /// skipped. Any items parsed before an error are still returned.
        /// </summary>
        private ObservableCollection<ItemRecord> ImportFromTabbedFile(string sFile)
        {
            // Any items parsed before an exception are returned, because ret is filled as lines
            // are read.
            var ret = new ObservableCollection<ItemRecord>();
            using (new BusyCursor(Cursors.Wait))
            {
                try
                {
                    using (var file = new StreamReader(sFile))
                    {
                    // Rebuilt from the current header properties, so a file is skipped-header only
                    // if its first line matches these exact values.
                    var header = HeaderGroup + TAB + HeaderSNOMEDDesc + TAB + HeaderStatus + TAB + HeaderSNOMEDConceptID + TAB + HeaderSNOMEDDescID;
                    var firstLine = true;
                    // Peek returns -1 at end of stream, so the loop reads lines until the file is
                    // exhausted.
                    while (file.Peek() >= 0)
                    {
                        var nextLine = file.ReadLine();
                        // Only the first line can be the header. A later line equal to the header
                        // is imported as an item.
                        var isHeader = firstLine && nextLine == header;
                        firstLine = false;
                        // Empty lines are skipped, and they do not reset the first-line check.
                        if (nextLine != null && !nextLine.IsEmpty() && !isHeader)
                        {
                            // Fields are taken by tab position in the order ExportToTabbedFile
                            // writes them. IEN, Freq and the other fields keep their defaults.
                            var itemRecord = new ItemRecord
                            {
                                Group = nextLine.Piece(TAB, 1),
                                SNOMEDDesc = nextLine.Piece(TAB, 2),
                                Status = nextLine.Piece(TAB, 3),
                                SNOMEDConceptID = nextLine.Piece(TAB, 4),
                                SNOMEDDescID = nextLine.Piece(TAB, 5),
                                IsSelected = true
                            };
                            // IsSelected is set so every parsed row starts checked in the import
                            // dialog.
                            ret.Add(itemRecord);
                        }
                    }
                    file.Close();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            return ret;
        }

        /// <summary>
        /// The setter accepts null and raises the change notification for any assignment.
        /// </summary>
        public ObservableCollection<PickListRecord> PickLists { get { return _pickLists; } set { _pickLists = value; NotifyPropertyChanged("PickLists"); } }
        private ObservableCollection<PickListRecord> _pickLists = new ObservableCollection<PickListRecord>();
        /// <summary>
        /// The setter ignores null, so a list can be changed but never cleared through it. Callers
        /// that pass a lookup result which may be null keep the previous selection.
        /// </summary>
        public PickListRecord SelectedPickList
        {
            get
            {
                return _selectedPickList;
            }
            set
            {
                if (value != null)
                {
                    _selectedPickList = value;
                    // Clearing SelectedItem before loading makes LoadPickListItems select the
                    // first item of the new list, rather than try to match an IEN from the
                    // previous list.
                    SelectedItem = null; //resetting
                    // SelectedItems stays null until something assigns it a non-empty collection,
                    // hence the check.
                    if (SelectedItems != null)  
						SelectedItems.Clear();//resets from previous PickList
                    // Clears the current collection in place and notifies, so the bound view
                    // empties before the new load.
                    Items.Clear();
                    NotifyPropertyChanged("Items");
                    // Lets the empty list render before the blocking load, so one list is not
                    // drawn over another.
                    DoEvents(); //refreshes the list so that if the Pick List is the same for more than one provider it won't be drawn over - it will display empty then redraw
                    Items = LoadPickListItems();
                    // Raised only after Items is reloaded, so listeners see the new items together
                    // with the new selection.
                    NotifyPropertyChanged("SelectedPickList");
                }
            }
        }
        private PickListRecord _selectedPickList;

        /// <summary>
        /// Processes pending dispatcher work by pushing a nested DispatcherFrame. A callback queued
        /// at Background priority ends the frame, so queued input and render work at higher
        /// priority runs first and then PushFrame returns. It uses CurrentDispatcher, so it must
        /// run on the UI thread.
        /// </summary>
        private static void DoEvents()
        {
            // Create new nested message pump.
            System.Windows.Threading.DispatcherFrame nestedFrame = new System.Windows.Threading.DispatcherFrame();

            // Dispatch a callback to the current message queue, when getting called,
            // this callback will end the nested message loop.
            // note that the priority of this callback should be lower than the that of UI event messages.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
                                                        System.Windows.Threading.DispatcherPriority.Background,
                                                        new System.Threading.SendOrPostCallback(
                                                            delegate(object arg)
                                                            {
                                                                // arg is the nestedFrame passed as the callback
                                                                // state. Setting Continue to false makes PushFrame
                                                                // return.
                                                                var f = arg as System.Windows.Threading.DispatcherFrame;
                                                                if (f != null) f.Continue = false;
                                                            }
                                                            ), nestedFrame);

            // pump the nested message loop, the nested message loop will 
            // immediately process the messages left inside the message queue.
            System.Windows.Threading.Dispatcher.PushFrame(nestedFrame);
        }

        /// <summary>
        /// The setter ignores null, so a failed load that returns null leaves the previous Items in
        /// place.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ItemRecord> Items
        {
            get
            {
                return _items;
            }
            set
            {
                if (value != null)
                {
                    _items = value;
                    NotifyPropertyChanged("Items");
                }
            }
        }
        private ObservableCollection<ItemRecord> _items = new ObservableCollection<ItemRecord>();

        /// <summary>
        /// The setter ignores null and empty collections. Once set, the collection is emptied only
        /// through Clear, as the SelectedPickList setter does.
        /// </summary>
        public ObservableCollection<ItemRecord> SelectedItems
        {
            get
            {
                return _selectedItems;
            }
            set
            {
                if ((value != null) && (value.Count > 0))
                {
                    _selectedItems = value;
                    NotifyPropertyChanged("SelectedItems");
                }
            }
        }
        private ObservableCollection<ItemRecord> _selectedItems;

        /// <summary>
        /// Unlike the other selection properties, this accepts null. The SelectedPickList setter
        /// relies on that to reset it.
        /// </summary>
        public ItemRecord SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                NotifyPropertyChanged("SelectedItem");
            }
        }
        private ItemRecord _selectedItem;

        /// <summary>
        /// Loads by the selected list's SIEN, so SelectedPickList must be non-null. If an item is
        /// selected, the reloaded item with the same IEN replaces it; for example, a selection with
        /// IEN 42 becomes the new IEN 42 object. If none matches, the old object stays selected.
        /// With no selection, the first item is chosen.
        /// </summary>
        private ObservableCollection<ItemRecord> LoadPickListItems()
        {
			ObservableCollection<ItemRecord> itemList;
			using (new BusyCursor(Cursors.Wait))
			{
			    itemList = PickListRepos.LoadPickListItems(SelectedPickList.Record.SIEN);
			    if (SelectedItem != null)
			    {
			        var item = itemList.FirstOrDefault(itm => itm.IEN == SelectedItem.IEN);
			        if (item != null)
			        {
			            SelectedItem = item;
			            // IsSelected is set on the new object, since the reloaded items carry no
			            // selection state of their own.
			            SelectedItem.IsSelected = true;
			        }
			    }
			    else if (itemList != null && itemList.Count > 0)
			    {
			        // Only reached when nothing was selected, such as after the SelectedPickList
			        // setter resets SelectedItem.
			        SelectedItem = itemList[0];
			        SelectedItem.IsSelected = true;
			    }

			}
			return itemList;
        }


		#region Interface ICloseCommandProvider Members
		/// <summary>
		/// When set to TRUE, indicates that the window is in the process of closing.
		/// </summary>
		public bool IsClosing { get; private set; }
		/// <summary>
		/// Returns the command that, when invoked, attempts
		/// to remove this workspace from the user interface.
		/// </summary>
		public ICommand CloseCommand
		{
			get
			{
				return GetCommand("CloseCommand",
				   _ =>
					{
						// IsClosing is set before the callback, so code reacting to the close can
						// already see it.
						IsClosing = true;
						if (CloseCallback != null)
							CloseCallback(null);
					},
					_ => (true)
				);
			}
		}
		#endregion

		#region UI Commands
		public ICommand SaveCommand
		{
			get
			{
				return GetCommand("SaveCommand",
				   _ =>
					{
						// Passes SelectedPickList, which may be null when no list was ever
						// selected. A null argument looks to the receiver the same as a plain
						// close.
						if (CloseCallback != null)
							CloseCallback(SelectedPickList);
					},
					_ => (true)
				);
			}
		}
		#endregion
	}
}
