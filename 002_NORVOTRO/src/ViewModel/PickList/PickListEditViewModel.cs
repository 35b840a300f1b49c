/*
 * Backs the add/edit pick list dialog by wrapping the PickListRecord passed to the constructor and
 * exposing its fields as bindable properties whose setters write straight into that record and
 * raise change notifications. The lookup commands seed an input picker with the current value and
 * write back only when the picker reports success. The manager commands call the repository at
 * once and then re-fetch Managers, and adding is enabled only once the record has an SIEN other
 * than "0". Cancel hands null to CloseCallback and Save hands over the edited record, so the host
 * decides whether anything is persisted.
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
using System.ComponentModel.Design;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using vcCommon;

namespace NORVOTRO.ViewModel.PickList
{
    class PickListEditViewModel : Base.BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        #region Public Properties
        /// <summary>
        /// Assigned by the host after construction and invoked with null on cancel or with
        /// SelectedPickList on save; the host has to close the dialog itself inside this callback.
        /// </summary>
        public Action<PickListRecord> CloseCallback { get; set; }
        StringId _selectedManager;
        /// <summary>
        /// Manager row chosen in the list; DeleteManagerCommand reads it, and its predicate
        /// requires a non-null value with a non-empty Str.
        /// </summary>
        public StringId SelectedManager
        {
            get { return _selectedManager; }
            set
            {
                _selectedManager = value;
            }
        }
        ObservableCollection<StringId> _managers;
        #endregion

        #region Constructor

        /// <summary>
        /// SelectedPickList must be assigned before the SIEN test reads it. A record whose SIEN is
        /// "0" has not been saved yet, so no manager lookup is made and Managers stays null until a
        /// manager list exists.
        /// </summary>
        public PickListEditViewModel(PickListRecord picklist)
        {
            SelectedPickList = picklist;
            if(SelectedPickList.Record.SIEN != "0")
                Managers = PickListRepos.GetPickListManagers(picklist);
        }

        #endregion

        #region Commands
        /// <summary>
        /// The picker fills the empty StringId through ref and reports success with true. Only a
        /// StatusOk that is explicitly false counts as failure, so a null StatusOk falls through to
        /// the reload. Managers is replaced with a fresh fetch rather than appended to, so the list
        /// mirrors what the repository holds.
        /// </summary>
        public ICommand AddManagerCommand => GetCommand("AddManagerCommand", new Action<object>(param =>
        {
            StringId stringId = new StringId();
            if (GetInputViewEventHandlers.ExecuteCommand(null, "Manager", GetInputViewEventHandlers.ManagersDataHandler, 44, ref stringId))
            {
                var res = PickListRepos.AddManager(SelectedPickList, stringId);
                if (res.StatusOk.HasValue && !res.StatusOk.Value)
                    Base.BaseViewModel.ShowMessage("AddManagers error: " + res.Message + "  Name: " + stringId.Str + " IEN: " + stringId.SIEN, "AddManager Error");
                else
                    Managers = PickListRepos.GetPickListManagers(SelectedPickList);
            }
        }), new Predicate<object>(param => SelectedPickList != null && SelectedPickList.Record.SIEN != "0"));

        /// <summary>
        /// Asks for confirmation first. Unlike AddManagerCommand, this command wraps the delete and
        /// the reload in try, so an exception from either is shown through MessageService instead
        /// of leaving the command.
        /// </summary>
        public ICommand DeleteManagerCommand => GetCommand("DeleteManagerCommand", new Action<object>(param =>
        {
            if (Base.BaseViewModel.ConfirmMessage("Delete Manager", "Manager: " + SelectedManager.Str, "Are you sure that you want to delete the selected Manager?", out var _, false))
            {
                try
                {
                    var res = PickListRepos.DeleteManager(SelectedPickList, SelectedManager);
                    if (res.StatusOk.HasValue && !res.StatusOk.Value)
                        Base.BaseViewModel.ShowMessage("DeleteManager error: " + res.Message + "  Name: " + SelectedManager.Str + " IEN: " + SelectedManager.SIEN, "DeleteManager Error");
                    else
                        Managers = PickListRepos.GetPickListManagers(SelectedPickList);
                }
                catch (Exception ex)
                {
                    MessageService.ErrorMessage(ex, "DeleteManager Error");
                }
            }
        }), new Predicate<object>(param => SelectedManager != null && !string.IsNullOrEmpty(SelectedManager.Str)));

       
        /// <summary>
        /// The four lookup commands share one pattern: they pass the current value by ref so the
        /// picker can start from it, and they assign the result only when the picker returns true,
        /// so cancelling leaves the record untouched.
        /// </summary>
        public ICommand GetHospitalLocationCommand => GetCommand("GetHospitalLocationCommand", new Action<object>(param =>
        {
            StringId _param = HospitalLocation;
            if (GetInputViewEventHandlers.ExecuteCommand(null, "Location", GetInputViewEventHandlers.HospitalLocationsDataHandler, 44, ref _param))
                HospitalLocation = _param;
        }), new Predicate<object>(param => true));
        public ICommand GetClinicStopCommand => GetCommand("GetClinicStopCommand", new Action<object>(param =>
        {
            StringId _param = ClinicStop;
            if (GetInputViewEventHandlers.ExecuteCommand(null, "Clinic", GetInputViewEventHandlers.ClinicalStopsDataHandler, 44, ref _param))
                ClinicStop = _param;
        }), new Predicate<object>(param => true));
        public ICommand GetProviderCommand => GetCommand("GetProviderCommand", new Action<object>(param =>
        {
            StringId _param = Provider;
            if (GetInputViewEventHandlers.ExecuteCommand(null, "Provider", GetInputViewEventHandlers.ProvidersDataHandler, 44, ref _param))
                Provider = _param;
        }), new Predicate<object>(param => true));
        public string Items { get; set; }
        public ICommand GetProviderClassCommand => GetCommand("GetProviderClassCommand", new Action<object>(param =>
        {
            StringId _param = ProviderClass;
            if (GetInputViewEventHandlers.ExecuteCommand(null, "Provider Class", GetInputViewEventHandlers.ProviderClassesDataHandler, 44, ref _param))
                ProviderClass = _param;
        }), new Predicate<object>(param => true));
        #endregion



        #region Public Properties
        /// <summary>
        /// Indicating whether this picklist can be used by patient orders.
        /// </summary>
        public bool CanUseAsPOV
        {
            // None of these properties has a backing field; each edit lands on the caller's record
            // object immediately, whether the dialog is later saved or cancelled.
            get { return SelectedPickList.CanUseAsPOV; }
            set
            {
                SelectedPickList.CanUseAsPOV = value;
                NotifyPropertyChanged("CanUseAsPOV");
            }
        }        
        private PickListRecord _selectedPickList;
        /// <summary>
        /// Selected PickList to be displayed on the gui.
        /// </summary>
        public PickListRecord SelectedPickList
        {
            get { return _selectedPickList; }
            set
            {
                // A null value is stored without a notification. Every getter below dereferences
                // SelectedPickList, so those properties need a non-null record.
                if (value != null)
                {
                    _selectedPickList = value;
                    NotifyPropertyChanged("SelectedPickList");
                }
                else
                {
                    _selectedPickList = null;
                }
            }
        }

        /// <summary>
        /// PickList StringId object.
        /// </summary>
        public StringId PickList
        {
            // Record is the pick list's own StringId; its Str is the name that SaveCommand
            // requires to be non-empty, and its SIEN of "0" marks an unsaved list.
            get { return SelectedPickList.Record; }
            set { SelectedPickList.Record = value; }
        }

        /// <summary>
        /// PickList owner and pickList managers.
        /// </summary>
        public ObservableCollection<StringId> Managers
        {
            get { return _managers; }
            set
            {
                // The whole collection is swapped after each add or delete, and the notification
                // makes the bound list rebind to the new instance.
                _managers = value;
                NotifyPropertyChanged("Managers");
            }
        }

        /// <summary>
        /// Hospital Location.
        /// </summary>
        public StringId HospitalLocation
        {
            get { return SelectedPickList.HospitalLocation; }
            set
            {
                SelectedPickList.HospitalLocation = value;
                NotifyPropertyChanged("HospitalLocation");
            }
        }

        /// <summary>
        /// Clinic Stop.
        /// </summary>
        public StringId ClinicStop
        {
            get { return SelectedPickList.ClinicStop; }
            set
            {
                SelectedPickList.ClinicStop = value;
                NotifyPropertyChanged("ClinicStop");
            }
        }

        /// <summary>
        /// Provider.
        /// </summary>
        public StringId Provider
        {
            get { return SelectedPickList.Provider; }
            set
            {
                SelectedPickList.Provider = value;
                NotifyPropertyChanged("Provider");
            }
        }

        /// <summary>
        /// Owner.
        /// </summary>
        public StringId Owner
        {
            get { return SelectedPickList.Owner; }
            set
            {
                SelectedPickList.Owner = value;
                NotifyPropertyChanged("Owner");
            }
        }

        /// <summary>
        /// Provider Class.
        /// </summary>
        public StringId ProviderClass
        {
            get { return SelectedPickList.ProviderClass; }
            set
            {
                SelectedPickList.ProviderClass = value;
                NotifyPropertyChanged("ProviderClass");
            }
        }

        /// <summary>
        /// SNOMED Subfile.
        /// </summary>
        public string SNOMEDSubfile
        {
            get { return SelectedPickList.SNOMEDSubfile; }
            set
            {
                SelectedPickList.SNOMEDSubfile = value;
                NotifyPropertyChanged("SNOMEDSubfile");
            }
        }

        /// <summary>
        /// PIP Usage.
        /// </summary>
        public bool PIP
        {
            get { return SelectedPickList.PIP; }
            set
            {
                SelectedPickList.PIP = value;
                NotifyPropertyChanged("PIP");
            }
        }

        /// <summary>
        /// Availability/Visibility.
        /// </summary>
        public bool Hide
        {
            get { return SelectedPickList.Hide; }
            set
            {
                SelectedPickList.Hide = value;
                NotifyPropertyChanged("Hide");
            }
        }
        #endregion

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
            // IsClosing is already true when the callback runs, because the callback is where the
            // host closes the dialog.
            IsClosing = true;

            CloseCallback?.Invoke(null);

        }), new Predicate<object>(_ => true));

        #endregion

        #region Interface ISaveCommandProvider

        //Save button is clicked, save the pick list content and notify the view host dialog to close and return.
        public ICommand SaveCommand => GetCommand("SaveCommand", new Action<object>(_ =>
        {
            // Hands over the same record instance that the properties above edited, and is enabled
            // only when the record's name is non-empty.
            CloseCallback?.Invoke(SelectedPickList);

        }), new Predicate<object>(_ => SelectedPickList != null && !string.IsNullOrEmpty(SelectedPickList.Record.Str)));

        #endregion
    }
}
