/*
 * Collects the criteria for a pick-list usage query and returns them as one PickListQueryRecord
 * through CloseCallback. Every criterion property reads and writes straight through to
 * QueryRecord, so the record always holds what the screen shows. That same record object is passed
 * back on save. Location, clinic, provider and provider class are filled by lookup commands that
 * open a picker and write the choice back through these properties. Close returns null instead of
 * a record.
 */
namespace NORVOTRO.ViewModel.PickList
{
    using System;
    using System.Collections.ObjectModel;
    using System.Drawing.Printing;
    using Base;
    using Interface.ViewModel;
    using Model;

    internal class PickListQueryViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        /// <summary>
        /// Gets the filled query record on save, or null on close.
        /// </summary>
        public Action<PickListQueryRecord> CloseCallback { get; set; }

        /// <summary>
        /// Starts as a new record so the pass-through properties have something to read before any
        /// QueryRecord is assigned.
        /// </summary>
        private PickListQueryRecord _queryRecord = new PickListQueryRecord();
        public System.Windows.Input.ICommand GetHospitalLocationCommand
        {
            get
            {
                return GetCommand("GetHospitalLocationCommand",
                        param =>
                        {
                            // The current value is copied into a local because it must be passed
                            // by ref. It is written back, raising the change notice, only when
                            // ExecuteCommand returns true, so a lookup that returns false leaves
                            // the location as it was.
                            StringId ptrVar = HospitalLocation;
                            if (GetInputViewEventHandlers.ExecuteCommand(null, "Location",
                                GetInputViewEventHandlers.HospitalLocationsDataHandler, 44, ref ptrVar))
                                HospitalLocation = ptrVar;
                        }, param => true);
            }
        }

        public System.Windows.Input.ICommand GetClinicStopCommand
        {
            get
            {
                return GetCommand("GetClinicStopCommand",
                        param =>
                        {
                            // Same pattern as the location lookup: the clinic stop changes only
                            // when the picker returns true.
                            StringId ptrVar = ClinicStop;
                            if (GetInputViewEventHandlers.ExecuteCommand(null, "Clinic",
                                GetInputViewEventHandlers.ClinicalStopsDataHandler, 44, ref ptrVar))
                                ClinicStop = ptrVar;
                        }, param => true);
            }
        }

        public System.Windows.Input.ICommand GetProviderCommand
        {
            get
            {
                return GetCommand("GetProviderCommand",
                        param =>
                        {
                            // Same pattern again; the provider is replaced only on a true result.
                            StringId ptrVar = Provider;
                            if (GetInputViewEventHandlers.ExecuteCommand(null, "Provider",
                                GetInputViewEventHandlers.ProvidersDataHandler, 44, ref ptrVar))
                                Provider = ptrVar;
                        }, param => true);
            }
        }

        public System.Windows.Input.ICommand GetProviderClassCommand
        {
            get
            {
                return GetCommand("GetProviderClassCommand",
                        param =>
                        {
                            StringId ptrVar = ProviderClass;
                            if (GetInputViewEventHandlers.ExecuteCommand(null, "Provider Class",
                                GetInputViewEventHandlers.ProviderClassesDataHandler, 44, ref ptrVar))
                                ProviderClass = ptrVar;
                        }, param => true);
            }
        }

        /// <summary>
        /// Replacing the record redirects every pass-through property below to the new record.
        /// </summary>
        public PickListQueryRecord QueryRecord
        {
            get { return _queryRecord; }
            set
            {
                _queryRecord = value;
                NotifyPropertyChanged("QueryRecord");
                NotifyPropertyChanged("SelectedPickList");
                NotifyPropertyChanged("HospitalLocation");
                NotifyPropertyChanged("ClinicStop");
                NotifyPropertyChanged("Provider");
                NotifyPropertyChanged("ProviderClass");
                NotifyPropertyChanged("StartDate");
                NotifyPropertyChanged("EndDate");
                NotifyPropertyChanged("MaxHits");
            }
        }

        ObservableCollection<PickListRecord> _pickLists = new ObservableCollection<PickListRecord>();
        public ObservableCollection<PickListRecord> PickLists
        {
            get { return _pickLists; }
            set { _pickLists = value; NotifyPropertyChanged("PickLists"); }
        }

        /// <summary>
        /// Stored in QueryRecord.PickList, so the chosen list travels with the other criteria.
        /// </summary>
        public PickListRecord SelectedPickList
        {
            get { return QueryRecord.PickList; }
            set { QueryRecord.PickList = value; NotifyPropertyChanged("SelectedPickList"); }
        }

        public StringId HospitalLocation
        {
            get { return QueryRecord.HospitalLocation; }
            set { QueryRecord.HospitalLocation = value; NotifyPropertyChanged("HospitalLocation"); }
        }

        public StringId ClinicStop
        {
            get { return QueryRecord.ClinicStop; }
            set { QueryRecord.ClinicStop = value; NotifyPropertyChanged("ClinicStop"); }
        }

        public StringId Provider
        {
            get { return QueryRecord.Provider; }
            set { QueryRecord.Provider = value; NotifyPropertyChanged("Provider"); }
        }

        public StringId ProviderClass
        {
            get { return QueryRecord.ProviderClass; }
            set { QueryRecord.ProviderClass = value; NotifyPropertyChanged("ProviderClass"); }
        }

        public DateTime StartDate
        {
            get { return QueryRecord.StartDate; }
            set { QueryRecord.StartDate = value; NotifyPropertyChanged("StartDate"); }
        }

        public DateTime EndDate
        {
            get { return QueryRecord.EndDate; }
            set { QueryRecord.EndDate = value; NotifyPropertyChanged("EndDate"); }
        }

        /// <summary>
        /// Zero or negative values are replaced by 500 in the record: setting -3 stores 500, while
        /// setting 20 stores 20. The change notice is raised in both cases.
        /// </summary>
        public int MaxHits
        {
            get { return QueryRecord.MaxHits; }
            set { QueryRecord.MaxHits = value; if (value <= 0) QueryRecord.MaxHits = 500; NotifyPropertyChanged("MaxHits"); }
        }
        public bool IsClosing { get; private set; }
        public System.Windows.Input.ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand",
                        param =>
                        {
                            IsClosing = true;
                            if (CloseCallback != null)
                            {
                                CloseCallback(null);
                            }
                        }, param => true);
            }
        }
        public System.Windows.Input.ICommand SaveCommand
        {
            get
            {
                return GetCommand("SaveCommand",
                        param =>
                        {
                            if (CloseCallback != null)
                            {
                                CloseCallback(QueryRecord);
                            }
                        }, param =>
                        {
                            // Because && binds tighter than ||, save is enabled when location,
                            // provider or provider class has non-empty text. Failing those, it
                            // needs a clinic stop together with MaxHits above zero and a selected
                            // pick list. For example, a provider alone enables save, while a
                            // clinic stop with no pick list keeps it disabled.
                            return ((HospitalLocation.Str != "") || (Provider.Str != "") || (ProviderClass.Str != "")) || (ClinicStop.Str != "" && MaxHits > 0 && SelectedPickList != null);
                        });
            }
        }
    }
}
