/*
 * Drives the pick list manager dialog: PickLists holds what LoadAllPickLists fetches for the
 * current user, and selecting a saved pick list also fetches its Managers. Add, edit and subset
 * import each open a modal child dialog whose CloseCallback closes it, persists through
 * PickListRepos, reloads PickLists and reselects the affected record by SIEN or by name. Edit and
 * delete are enabled for a user with HasCACKey, for a listed manager, or for the owner. A
 * successful add or subset import finishes by running SaveCommand, which hands SelectedPickList to
 * this dialog's own CloseCallback.
 */
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Util;
using NORVOTRO.View.PickList;
using CDACommon.Service.Message;
using CDACommon.VueCentric;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using vcCommon;
using static CDACommon.VueCentric.Context;

namespace NORVOTRO.ViewModel.PickList
{
    class PickListManagerViewModel : Base.BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        #region Public Properties
        public Action<PickListRecord> CloseCallback { get; set; }
        private PickListRecord _selectedPickList;
        public PickListRecord SelectedPickList
        {
            get { return _selectedPickList; }
            set
            {
                // A null value is ignored and the previous selection stays. Managers is fetched
                // before the notification, so the bound list and the edit and delete predicates
                // see the new record's managers. For an SIEN of "0" no fetch is made, and Managers
                // keeps its earlier contents.
                if (value != null)
                {
                    _selectedPickList = value;
                    if (_selectedPickList.Record.SIEN != "0")
                        Managers = PickListRepos.GetPickListManagers(_selectedPickList);
                    NotifyPropertyChanged("SelectedPickList");
                }                    
            }
        }
        ObservableCollection<StringId> _managers;
        public ObservableCollection<StringId> Managers
        {
            get { return _managers; }
            set
            {
                _managers = value;
                NotifyPropertyChanged("Managers");
            }
        }

        #endregion

        #region Private Properties
        ObservableCollection<PickListRecord> _pickLists = new ObservableCollection<PickListRecord>();
        public ObservableCollection<PickListRecord> PickLists
        {
            get { return _pickLists; }
            set
            {
                _pickLists = value;
                NotifyPropertyChanged("PickLists");
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Nothing is loaded here; PickLists stays empty until a caller assigns it or a command
        /// calls LoadAllPickLists.
        /// </summary>
        public PickListManagerViewModel() { }

        #endregion

        #region Commands
        /// <summary>
        /// Builds a blank record owned by the current user, with the Owner built from User.Name and
        /// User.Handle. ShowDialog blocks until the callback closes the child dialog, so success is
        /// read only after the save has run. A failed save shows a message and leaves this dialog
        /// open.
        /// </summary>
        public ICommand AddCommand => GetCommand("AddCommand", new Action<object>(param =>
        {
            //Default record with owner being the current user
            var blankRecord = new PickListRecord();
            StringId user = new StringId(User.Name, (long)User.Handle);
            blankRecord.Owner = user;            
            var viewModel = new PickListEditViewModel(blankRecord)
            {
                Title = "Add PickList"
            };
            var dlg = new PickListEditView()
            {
                Context = viewModel
            };
            bool success = false;
            //Callback handler to receive return data from dialog box
            viewModel.CloseCallback = new Action<PickListRecord>(newpicklist =>
            {
                dlg.Close();
                if (newpicklist != null)
                {
                    var opResult = PickListRepos.SavePickList(newpicklist);
                    if (opResult.StatusOk.HasValue && !opResult.StatusOk.Value)
                    {
                        ShowMessage("AddCommand error: " + opResult.Message, "SavePickList error");
                    }
                    else
                    {
                        // The returned Code becomes the SIEN before AddManager, because the
                        // manager is attached to the saved record. A failure from AddManager is
                        // reported but does not stop the reload.
                        newpicklist.Record.SIEN = opResult.Code.ToString();
                        //Add user as a manager to the new pickList
                        opResult = PickListRepos.AddManager(newpicklist, user);
                        if (opResult.StatusOk.HasValue && !opResult.StatusOk.Value)
                        {
                            ShowMessage("AddCommand error: " + opResult.Message, "AddManager error");
                        }
                        //Added so the record show up on the list
                        LoadAllPickLists();
                        PickListRecord newRecord = null;
                        if (PickLists != null)
                            newRecord = PickLists.FirstOrDefault(pl => pl.Record.SIEN == newpicklist.Record.SIEN);
                        // If the reload does not contain the new SIEN, the in-memory record is
                        // selected instead.
                        SelectedPickList = newRecord ?? newpicklist;
                        success = true;
                    }
                }
            });
            dlg.ShowDialog();
            if (success)
                SaveCommand.Execute(null);

        }), new Predicate<object>(param => true));
        public ICommand EditCommand => GetCommand("EditCommand", new Action<object>(param =>
        {
            
            // The selected instance itself is handed to the edit dialog, and its setters change
            // that instance directly.
            var viewModel = new PickListEditViewModel(SelectedPickList)
            {
                Title = "Edit PickList"
            };
            var dlg = new PickListEditView()
            {
                Context = viewModel
            };
            //Callback handler to receive return data from dialog box
            viewModel.CloseCallback = new Action<PickListRecord>(pl =>
            {
                dlg.Close();
                if (pl != null)
                {
                    var opResult = PickListRepos.SavePickList(pl);
                    if (opResult.StatusOk.HasValue && opResult.StatusOk.Value)
                    {
                        LoadAllPickLists();
                        
                        //Have to reselect the pickList because the updated record returned in the callback object is a deep copy, the object has changed.
                        SelectedPickList = PickLists?.FirstOrDefault(p => p.Record.SIEN == pl.Record.SIEN);
                    }
                    else
                        ShowMessage("EditCommand error: " + opResult.Message, "Save PickList error");
                }
            });
            dlg.ShowDialog();

        }), new Predicate<object>(param => SelectedPickList != null && 
        ((PickListRepos.HasCACKey || IsValidManager()) || SelectedPickList.Owner.SIEN == User.Handle.ToString())));
        /// <summary>
        /// Checks if the user is one of the currently selected pickList's managers
        /// </summary>
        /// <returns></returns>
        private bool IsValidManager()
        {
            // Compares each manager's SIEN with the user's handle rendered as a string. Returns
            // false while Managers is null, for example for an unsaved record.
            return Managers != null && Managers.Any(m => m.SIEN == User.Handle.ToString());
        }

        public ICommand DeleteCommand => GetCommand("DeleteCommand", new Action<object>(param =>
        {
	        if (ConfirmMessage("Delete PickList", SelectedPickList.Record.Str, "Are you sure that you want to delete the selected PickList?", out _, false))
	        {
	            var res = PickListRepos.DeletePickList(SelectedPickList);
	            if (res.StatusOk.HasValue && res.StatusOk.Value )
	            {
	                LoadAllPickLists();
	                // The field is cleared directly because the setter ignores null. If the
	                // reloaded list is empty, FirstOrDefault yields null, the setter keeps the
	                // field null, and the explicit notification below still tells the view the
	                // selection is gone.
	                _selectedPickList = null;
	                SelectedPickList = PickLists?.FirstOrDefault();
	                NotifyPropertyChanged("SelectedPickList");
	            }
	            else
	                ShowMessage("DeleteCommand error: " + res.Message, "Delete PickList error");
	        }

        }), new Predicate<object>(param => SelectedPickList != null && 
        ((PickListRepos.HasCACKey || IsValidManager()) || SelectedPickList.Owner.SIEN == User.Handle.ToString())));

        /// <summary>
        /// The callback needs both a subset and a new name to be non-null. After the reload, the
        /// new pick list is found by matching its name, and the first match wins. If nothing
        /// matches, this dialog stays open with the old selection.
        /// </summary>
        public ICommand SubsetImportCommand => GetCommand("SubsetImportCommand", new Action<object>(param =>
        {
            SubsetImportViewModel viewModel = new SubsetImportViewModel(PickLists)
            {
                Title = "Import Subset"
            };
            var dlg = new SubsetImportView()
            {
                Context = viewModel
            };
            //Callback used for receiving info from dialog box
            viewModel.CloseCallback = new Action<string, string>((selectedSubset, newName) =>
            {
                dlg.Close();
                if (newName != null && selectedSubset != null)
                {
                    var res = PickListRepos.SubsetImport(selectedSubset, newName);
                    if (res.StatusOk.HasValue && !res.StatusOk.Value)
                    {
                        ShowMessage("SubsetImportCommand error: " + res.Message, "Subset Import error");
                        return;
                    }
                    //Reload so new pickList shows up
                    LoadAllPickLists();
                    PickListRecord imported = PickLists?.FirstOrDefault(pl => pl.Record.Str == newName);
                    if (imported != null)
                    {
                        SelectedPickList = imported;
                        SaveCommand.Execute(null); //Close the manager dialog box
                    }
                }                
            });
            dlg.ShowDialog();

        }), new Predicate<object>(param => true));
        #endregion

        /// <summary>
        /// Loads all the listsof pickLists that are valid for the panel.
        /// </summary>
        private void LoadAllPickLists()
        {
            // Shows a wait cursor while the load runs; the using block disposes the BusyCursor
            // even if the load throws.
            using (new BusyCursor(Cursors.Wait))
            {
                PickLists = PickListRepos.LoadPickLists(0, 0, User.Handle, PickListRepos.HasCACKey, 0, false);
            }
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
            IsClosing = true;

            CloseCallback?.Invoke(null);

        }), new Predicate<object>(_ => true));

        /// <summary>
        /// Save button is clicked, notify the view host dialog to close and return.
        /// </summary>
        public ICommand SaveCommand => GetCommand("SaveCommand", new Action<object>(_ =>
        {
            // Hands over SelectedPickList as it stands, which is null when nothing has been
            // selected.
            CloseCallback?.Invoke(SelectedPickList);
        }), new Predicate<object>(_ => true));
        #endregion
    }
}
