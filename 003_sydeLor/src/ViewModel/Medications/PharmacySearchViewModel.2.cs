/*
 * Backs a modal pharmacy picker. Execute fills the choice lists, runs a first radius search around
 * the chosen ZIP code, then shows the view with this object as its data context, and hands back
 * the selected pharmacy only when Save closed it. Searches go through the shared MedsRpcCalls
 * instance, which fills the private _pharmacies list. LoadPharmacies then copies that list, sorted
 * by DisplayText, into the bound Pharmacies collection and points the selected Pharmacy at the
 * matching entry. Changing the ZIP source or the radius reloads by ZIP alone, while the refresh
 * command searches by every checked criterion.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using sydeLor.Model;
using sydeLor.Service;
using sydeLor.Views.Medications;
using CSS_Encounter;
using CSS_Patient;
using FENLEVEL.VC.Common;

namespace sydeLor.ViewModel.Medications
{
    public class PharmacySearchViewModel : BaseViewModel
    {
        #region Fields
        private ICSS_Encounter _encounter;
        private ICSS_Patient _patient;
        private string _patientIen;
        private string _locationIen;

        /// <summary>
        /// One instance is shared by every view model of this type; the static constructor sets it
        /// from MedsRpcCalls.Get().
        /// </summary>
        private static readonly MedsRpcCalls MedsRpcCalls;
        #endregion
        #region Properties
        private PharmacySearchView _view;
        /// <summary>
        /// While true, the RadiusSearch and ZipCodeSearch setters skip their automatic reload.
        /// Execute sets it while defaults are assigned, so no search runs before RadiusSearch and
        /// the other lists exist.
        /// </summary>
        private bool _initializing = false;

        private Action<bool> _closeCallback;
        public Action<bool> CloseCallback
        {
            get { return _closeCallback; }
            set { _closeCallback = value; }
        }

        private bool _checkBoxAllHoursChecked;
        public bool CheckBoxAllHoursChecked
        {
            get { return _checkBoxAllHoursChecked; }
            set
            {
                _checkBoxAllHoursChecked = value;
            }
        }
        private bool _checkBoxAllTypesChecked = true;
        public bool CheckBoxAllTypesChecked
        {
            get { return _checkBoxAllTypesChecked; }
            set 
            { 
                _checkBoxAllTypesChecked = value;
                // Keeps the mirror property the exact inverse, for bindings that need the opposite
                // value.
                CheckBoxAllTypesNotChecked = !_checkBoxAllTypesChecked;
                NotifyPropertyChanged("CheckBoxAllTypesChecked");
            }
        }
        private bool _checkBoxAllTypesNotChecked = false;
        public bool CheckBoxAllTypesNotChecked
        {
            get { return _checkBoxAllTypesNotChecked; }
            set 
            {
                _checkBoxAllTypesNotChecked = value;
                NotifyPropertyChanged("CheckBoxAllTypesNotChecked");
            }
        }

        private bool _checkBoxCityStateChecked = false;
        public bool CheckBoxCityStateChecked
        {
            get { return _checkBoxCityStateChecked; }
            set 
            {
                _checkBoxCityStateChecked = value;
                NotifyPropertyChanged("CheckBoxCityStateChecked");
            }
        }

        private bool _checkBoxFaxChecked;
        public bool CheckBoxFaxChecked
        {
            get { return _checkBoxFaxChecked; }
            set
            {
                _checkBoxFaxChecked = value;
            }
        }

        private bool _checkLongTermChecked;
        public bool CheckLongTermChecked
        {
            get { return _checkLongTermChecked; }
            set
            {
                _checkLongTermChecked = value;
            }
        }

        private bool _checkBoxMailOrderChecked;
        public bool CheckBoxMailOrderChecked
        {
            get { return _checkBoxMailOrderChecked; }
            set
            {
                _checkBoxMailOrderChecked = value;
            }
        }

        private bool _checkBoxNameChecked = false;
        public bool CheckBoxNameChecked
        {
            get { return _checkBoxNameChecked; }
            set 
            {
                _checkBoxNameChecked = value;
                NotifyPropertyChanged("CheckBoxNameChecked");
            }
        }

        private bool _checkBoxRetailChecked;
        public bool CheckBoxRetailChecked
        {
            get { return _checkBoxRetailChecked; }
            set
            {
                _checkBoxRetailChecked = value;
            }
        }

        private bool _checkBoxSpecialChecked;
        public bool CheckBoxSpecialChecked
        {
            get { return _checkBoxSpecialChecked; }
            set
            {
                _checkBoxSpecialChecked = value;
            }
        }

        private bool _checkBoxZipCodeChecked = true;
        public bool CheckBoxZipCodeChecked
        {
            get { return _checkBoxZipCodeChecked; }
            set 
            {
                _checkBoxZipCodeChecked = value;
                NotifyPropertyChanged("CheckBoxZipCodeChecked");
            }
        }

        private string _citySearchText = "";
        public string CitySearchText
        {
            get { return _citySearchText; }
            set 
            {
                _citySearchText = value;
                NotifyPropertyChanged("CitySearchText");
            }
        }

        private IList<StringId> _containsList;
        public IList<StringId> ContainsList
        {
            get { return _containsList; }
            private set { _containsList = value; }
        }
        private StringId _containsSearch;
        public StringId ContainsSearch
        {
            get { return _containsSearch; }
            set 
            {
                _containsSearch = value;
                NotifyPropertyChanged("ContainsSearch");
            }
        }

        private IList<StringId> _nameRadioButtons = null;
        public IList<StringId> NameRadioButtons
        {
            get { return _nameRadioButtons; }
            private set { _nameRadioButtons = value; }
        }
        private StringId _nameSearch;
        public StringId NameSearch
        {
            get { return _nameSearch; }
            set 
            {
                _nameSearch = value;
                // Text entry is enabled only when the selected item's IEN is "2". A null value
                // would throw here, because the setter reads NameSearch.IEN.
                NameTextEnabled = NameSearch.IEN == "2";
                NotifyPropertyChanged("NameSearch");
            }
        }
        private string _nameSearchText = "";
        public string NameSearchText
        {
            get { return _nameSearchText; }
            set 
            {
                _nameSearchText = value;
                NotifyPropertyChanged("NameSearchText");
            }
        }
        private bool _nameTextEnabled;
        public bool NameTextEnabled
        {
            get { return _nameTextEnabled; }
            private set 
            {
                _nameTextEnabled = value;
                NotifyPropertyChanged("NameTextEnabled");
            }
        }

        private PharmacyViewModel _pharmacy;
        public PharmacyViewModel Pharmacy
        {
            get { return _pharmacy; }
            set 
            {
                _pharmacy = value;
                NotifyPropertyChanged("Pharmacy");
            }
        }

        private ObservableCollection<PharmacyViewModel> _pharmacyItems;
        public ObservableCollection<PharmacyViewModel> Pharmacies
        {
            get { return _pharmacyItems; }
            private set
            {
                _pharmacyItems = value; 
            }
        }

        private PharmacyViewModel _quickPickItem = null;
        public PharmacyViewModel QuickPickItem
        {
            get { return _quickPickItem; }
            set 
            {
                _quickPickItem = value;
                NotifyPropertyChanged("QuickPickItem");
            }
        }

        private ObservableCollection<PharmacyViewModel> _quickPickList = new ObservableCollection<PharmacyViewModel>();
        public ObservableCollection<PharmacyViewModel> QuickPickList
        {
            get { return _quickPickList; }
            private set 
            {
                _quickPickList = value;
                NotifyPropertyChanged("QuickPickList");
                NotifyPropertyChanged("QuickPickVisible");
            }
        }
        public bool QuickPickVisible
        {
            // Derived from the list count, so it is raised together with QuickPickList when the
            // list is replaced rather than stored.
            get { return QuickPickList.Count > 0; }
        }

        private StringId _radiusSearch;
        public StringId RadiusSearch
        {
            get { return _radiusSearch; }
            set 
            {
                _radiusSearch = value;
                NotifyPropertyChanged("RadiusSearch");
                // A new radius reruns the ZIP-only search, except during Execute's setup.
                if(!_initializing)
                    LoadPharamciesByZipCode();
            }
        }

        IList<StringId> _radiusSearchList;
        public IList<StringId> RadiusSearchList
        {
            get
            {
                return _radiusSearchList;
            }
            private set
            {
                _radiusSearchList = value;
            }
        }

        /// <summary>
        /// A state as a code and name pair, filled from the pieces of each entry that GetStatesList
        /// returns.
        /// </summary>
        public class StateSearchItem
        {
            public string Code { get; set; }
            public string Name { get; set; }

            public StateSearchItem(string code, string name)
            {
                Code = code;
                Name = name;
            }
        }
        private StateSearchItem _stateSearch;
        public StateSearchItem StateSearch
        {
            get { return _stateSearch; }
            set 
            {
                _stateSearch = value;
                NotifyPropertyChanged("StateSearch");
            }
        }
        ObservableCollection<StateSearchItem> _statesSearchList;
        public ObservableCollection<StateSearchItem> StateSearchList
        {
            get
            {
                return _statesSearchList;
            }
            private set
            {
                _statesSearchList = value;
            }
        }

        private IList<StringId> _zipCodeRadioButtons;
        public IList<StringId> ZipCodeRadioButtons
        {
            get { return _zipCodeRadioButtons; }
            private set { _zipCodeRadioButtons = value; }
        }
        private StringId _zipCodeSearch;
        public StringId ZipCodeSearch
        {
            get { return _zipCodeSearch; }
            set 
            {
                _zipCodeSearch = value;
                // Same rule as NameSearch: text entry is enabled only for the item whose IEN is
                // "2", and the ZIP search reruns unless setup is in progress.
                ZipCodeTextEnabled = ZipCodeSearch.IEN == "2";
                NotifyPropertyChanged("ZipCodeSearch");
                if(!_initializing)
                    LoadPharamciesByZipCode();
            }
        }
        private string _zipCodeSearchText = "";
        public string ZipCodeSearchText
        {
            get { return _zipCodeSearchText; }
            set 
            {
                _zipCodeSearchText = value;
                NotifyPropertyChanged("ZipCodeSearchText");
            }
        }
        private bool _zipCodeTextEnabled;
        public bool ZipCodeTextEnabled
        {
            get { return _zipCodeTextEnabled; }
            private set 
            {
                _zipCodeTextEnabled = value;
                NotifyPropertyChanged("ZipCodeTextEnabled");
            }
        }
        #endregion

        static PharmacySearchViewModel()
        {
            // Runs once, before the first instance is used, so every search and setting lookup in
            // this class goes through the same object.
            MedsRpcCalls = MedsRpcCalls.Get();
        }

        #region Commands
        public ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand",
                    _ => { if(CloseCallback != null) CloseCallback(false); },
                    _ => true);
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                return GetCommand("SaveCommand",
                    _ => { if(CloseCallback != null) CloseCallback(true); },
                    _ => Pharmacy != null);
            }
        }

        public ICommand RefreshListCommand
        {
            get
            {
                return GetCommand("RefreshListCommand",
                    _ =>
                    {
                        // A city and state search needs a state, so it shows an error instead of
                        // searching. A missing ZIP code is not reported here;
                        // LoadPharamciesByCriteria just returns.
                        if(CheckBoxCityStateChecked && StateSearch == null)
                            Utility.ShowError("A state must be selected.", "Pharmacy Search Error");
                        else
                            LoadPharamciesByCriteria();
                    },
                    _ => true);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The ZIP code is cached per patient handle. The -1 start value makes the first call
        /// fetch, unless a handle is itself -1.
        /// </summary>
        int _lastPatient = -1;
        string _patientZip = "";
        private string GetPatientZip()
        {
            if(_lastPatient != _patient.Handle)
            {
                // The cache is reset before the fetch, so a fetch that throws leaves it empty
                // rather than holding the previous patient's ZIP code.
                _patientZip = "";
                _lastPatient = _patient.Handle;
                _patientZip = MedsRpcCalls.FetchDataElement(_lastPatient, 2, ".116", "IE", 2, -1);
            }
            return _patientZip;
        }

        private string GetRxTypes()
        {
            string retVal = "";
            // With all types checked the result is "", meaning no type filter. Otherwise the Tag
            // of each checked CheckBox directly in rxTypesGrid is joined with ":", so tags R and M
            // give "R:M".
            if(!CheckBoxAllTypesChecked)
            {
                foreach(Control control in _view.rxTypesGrid.Children)
                {
                    // Only children whose exact type is CheckBox count; subclasses and other
                    // controls are skipped.
                    if(control.GetType() == typeof(CheckBox))
                    {
                        var chb = (CheckBox)control;
                        if(chb.IsChecked.HasValue && chb.IsChecked.Value)
                            retVal += (string.IsNullOrEmpty(retVal) ? "" : ":") + chb.Tag;
                    }
                }
            }
            return retVal;
        }

        private string GetZipCode()
        {
            var zipCode = "";
            // An Id outside 0 to 2 leaves zipCode as "", and the callers then skip the search.
            switch(ZipCodeSearch.Id)
            {
                case 0: // facility
                    zipCode = VCInit.VCSite().ZipCode;
                    break;
                case 1: // patient
                    zipCode = GetPatientZip();
                    break;
                case 2: // other
                    zipCode = ZipCodeSearchText;
                    break;
            }
            // Longer values are cut to their first 5 characters, so "12345-6789" becomes "12345".
            // Shorter ones are returned as they are, and callers reject them.
            return zipCode.Length > 5 ? zipCode.Substring(0, 5) : zipCode;
        }

        private void LoadContainsList()
        {
            ContainsList = new List<StringId>
            {
                new StringId("One of", "0"),
                new StringId("All of", "1")
            };
            // "One of" is the default. LoadPharamciesByCriteria passes true for the match-any flag
            // only while this first entry is selected.
            ContainsSearch = ContainsList[0];
        }

        private void LoadNameRadioButtons()
        {
            NameRadioButtons = new List<StringId>
            {
                new StringId("Starts with", "0"),
                new StringId("Contains", "1"),
                new StringId("Exact:", "2")
            };
            NameSearch = NameRadioButtons[0];
        }

        /// <summary>
        /// pvm is passed by ref (always the _pharmacy field), so it can be redirected to the equal
        /// instance already in _pharmacies. That lets a selection bound to Pharmacy find its item
        /// among Pharmacies by reference.
        /// </summary>
        private void LoadPharmacies(ref PharmacyViewModel pvm)
        {
            // Clean last pass out of Pharamcies
            Pharmacies.Clear();
            if(pvm != null)
            {
                // Add pvm to pharmacies
                PharmacyViewModel tempPvm = null;
                // Matching tries IEN first and falls back to StoreName. For example, a pharmacy
                // with an empty IEN and store name "Main St" matches the first entry named "Main
                // St".
                string textValue = pvm.IEN;
                if (!string.IsNullOrEmpty(textValue))
                    tempPvm = _pharmacies.FirstOrDefault(p => p.IEN == textValue);
                if(tempPvm == null)
                {
                    textValue = pvm.StoreName;
                    if (!string.IsNullOrEmpty(textValue))
                        tempPvm = _pharmacies.FirstOrDefault(p => p.StoreName == textValue);
                }
                // A selected pharmacy missing from the new results is added, so the current choice
                // stays listed after every search.
                if(tempPvm == null)
                    _pharmacies.Add(pvm);
                else
                    pvm = tempPvm;
            }
            if(_pharmacies.Count > 0)
            {
                // The displayed order is alphabetical by DisplayText, whatever order the search
                // call produced.
                IOrderedEnumerable<PharmacyViewModel> pharmacies = _pharmacies.OrderBy(p => p.DisplayText);
                foreach(PharmacyViewModel pvmi in pharmacies)
                    Pharmacies.Add(pvmi);
            }
            // Raised explicitly because the collection instance is reused rather than replaced.
            NotifyPropertyChanged("Pharmacies");
        }
        readonly IList<PharmacyViewModel> _pharmacies = new List<PharmacyViewModel>();
        private void LoadPharamciesByCriteria()
        {
            var zipCode = GetZipCode();
            // When ZIP is a criterion, anything but 5 characters cancels the search silently.
            // Without the ZIP criterion, the ZIP code is still passed along.
            if(CheckBoxZipCodeChecked && zipCode.Length != 5)
                return;
            var rxTypes = GetRxTypes();
            // One letter per active criterion, in fixed order. For example, ZIP and name checked
            // with all types unchecked gives "ZNT", and city/state alone with all types gives "C".
            string searchType = (CheckBoxZipCodeChecked ? "Z" : "") +
                                (CheckBoxNameChecked ? "N" : "") +
                                (CheckBoxCityStateChecked ? "C" : "") +
                                (CheckBoxAllTypesChecked ? "" : "T");

            string selectedState = "";
            // A state is only sent for a city/state search; otherwise "" is passed.
            if(CheckBoxCityStateChecked && StateSearch != null)
                selectedState = StateSearch.Code;

            MedsRpcCalls.LoadPharmacies(_pharmacies, searchType, zipCode, (int)RadiusSearch.Id
                , NameSearchText, NameSearch.IEN, CitySearchText, selectedState, rxTypes, ContainsSearch.Id == ContainsList[0].Id, false);
            // Refreshes the displayed list and relinks the current selection against the new
            // results.
            LoadPharmacies(ref _pharmacy);
        }
        private void LoadPharamciesByZipCode()
        {
            string zipCode = GetZipCode();
            // Facility, patient or typed ZIP codes that aren't 5 characters after trimming, such
            // as "" or "1234", cancel the load with no message.
            if(zipCode.Length != 5)
                return;
            MedsRpcCalls.LoadPharmacies(_pharmacies, zipCode, (int)RadiusSearch.Id, false);
            LoadPharmacies(ref _pharmacy);
        }

        int _radiusMax = -1;
        private void LoadRadiusSearchList()
        {
            if(RadiusSearchList == null)
                RadiusSearchList = new List<StringId>();
            else
                RadiusSearchList.Clear();
            
            // The maximum is computed once per instance, with -1 meaning not yet read. The
            // parameter, kept in the 5 to 500 range, is divided by 5 using integer division, so 50
            // gives 10 and 52 also gives 10.
            if(_radiusMax < 0)
                _radiusMax = Utility.EnforceRange(Utility.StrToIntDef(MedsRpcCalls.GetParam("APSP ZIPCODE PROXIMITY RADIUS", true), 50), 5, 500) / 5;
            // The entries run from 0 in steps of 5 up to _radiusMax * 5, so a maximum of 10 gives
            // 11 entries, 0 to 50 miles, each with its mile count as Id.
            for (int i = 0; i <= _radiusMax; i++)
                RadiusSearchList.Add(new StringId((i * 5) + " miles", i * 5));

            // A radius that is already selected is kept. Otherwise the saved index is used, kept
            // within the list's bounds, with 1 as the fallback, which is the 5-mile entry.
            if (RadiusSearch == null)
            {
                int savedIndex = Utility.EnforceRange(Utility.StrToIntDef(MedsRpcCalls.GetUserSetting("vcfODMedPharmacy.cboRadius.ItemIndex", false), 1), 0, RadiusSearchList.Count - 1);
                RadiusSearch = RadiusSearchList[savedIndex];
            }
        }

        private void LoadStatesList()
        {
            if(StateSearchList == null)
                StateSearchList = new ObservableCollection<StateSearchItem>();
            else
                StateSearchList.Clear();
            IList<string> states = MedsRpcCalls.GetStatesList();
            foreach(string state in states)
                StateSearchList.Add(new StateSearchItem(MFunctions.Piece(state, MFunctions.U), MFunctions.Piece(state, MFunctions.U, 2)));
        }

        private void LoadZipCodeRadioButtons()
        {
            ZipCodeRadioButtons = new List<StringId>
            {
                new StringId("Facility", "0"),
                new StringId("Patient", "1"),
                new StringId("Other:", "2")
            };
            // Facility is the default ZIP source. Assigning it here runs the setter, which enables
            // or disables the text box and, outside setup, reloads.
            ZipCodeSearch = ZipCodeRadioButtons[0];
        }

        public bool Execute(Window owner, ICSS_Patient patient, ICSS_Encounter encounter, out PharmacyViewModel pharmacyReturned)
        {
            bool results = false;
            // The finally block clears the flag even if a load throws. Such an exception is not
            // caught here and leaves Execute before the view opens.
            _initializing = true;
            try
            {
                pharmacyReturned = null;
                Title = "Select a Pharmacy";
                _encounter = encounter;
                _patient = patient;
                _patientIen = patient.Handle.ToString();
                _locationIen = encounter.Location.ToString();

                // Must exist before any load, since LoadPharmacies clears and refills this
                // collection.
                Pharmacies = new ObservableCollection<PharmacyViewModel>();

                // set defaults for checkboxes
                CheckBoxAllHoursChecked = false;
                CheckBoxFaxChecked = false;
                CheckLongTermChecked = false;
                CheckBoxMailOrderChecked = false;
                CheckBoxRetailChecked = false;
                CheckBoxSpecialChecked = false;

                // Order matters: ContainsList, ZipCodeSearch and RadiusSearch must be set before
                // the first search reads them, and the single explicit search runs last.
                LoadContainsList();
                LoadZipCodeRadioButtons();
                LoadNameRadioButtons();
                LoadRadiusSearchList();
                LoadStatesList();
                LoadPharamciesByZipCode();
            }
            finally
            {
                _initializing = false;
            }

            try
            {
                _view = new PharmacySearchView();
                // Both commands finish through this callback. Close records false and Save records
                // true, and either one closes the view.
                CloseCallback = save => { results = save; _view.Close(); };
                _view.DataContext = this;
                _view.ShowDialog(owner);
                // The selection is returned only when Save closed the dialog; otherwise
                // pharmacyReturned stays null.
                if(results)
                    pharmacyReturned = Pharmacy;
            }
            catch(Exception excptn)
            {
                // Any failure while creating or showing the view is reported and ends the search,
                // and Execute then returns whatever results held, false unless Save had run.
                Utility.ShowError(excptn.Message + "\nPharmacy Search has been canceled.", "Pharmacy Search Error");
            }
            return results;
        }
        #endregion
    }
}
