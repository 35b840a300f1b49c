/*
 * Runs a modal pharmacy picker. Execute seeds the defaults and option lists while _initializing is
 * set, loads the pharmacies near the facility ZIP code, then shows the view with this object as
 * its data context. After that, changing the ZIP source or the radius reloads the list by ZIP
 * code. RefreshListCommand runs the wider search by the checked criteria. Both searches fill the
 * private _pharmacies list and rebuild Pharmacies through LoadPharmacies, which keeps the current
 * selection listed. CloseCallback records whether Save was used before the view closes, and
 * Execute reads that flag to decide what it returns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using CDACommon.Service.Message;
using System.Windows.Input;
using sydeLor.Service.Medications;
using sydeLor.Views.Medications;
using MSC.VC.Common;
using NORVOTRO.Model;
using sydeLor.Model;
using System.Windows.Controls;
using System.Collections;
using sydeLor.Model.Medications;

namespace sydeLor.ViewModel.Medications
{
    using VueCentric = CDACommon.VueCentric;

    public class PharmacySearchViewModel : CDACommon.ViewModel.BaseViewModel
    {
        /// <summary>
        /// Starts true, so the first search ignores pharmacy type.
        /// </summary>
        private bool _checkBoxAllTypesChecked = true;
        /// <summary>
        /// Plain auto-property: setting it raises no change notification, and Execute resets it to
        /// false before the view exists.
        /// </summary>
        public bool CheckBoxAllHoursChecked
        {
            get; set;
        }
        public bool CheckBoxAllTypesChecked
        {
            get
            {
                return _checkBoxAllTypesChecked;
            }
            set
            {
                _checkBoxAllTypesChecked = value;
                // Keeps the negated property in step, so anything bound to the inverse is notified
                // in the same assignment.
                CheckBoxAllTypesNotChecked = !_checkBoxAllTypesChecked;
                NotifyPropertyChanged("CheckBoxAllTypesChecked");
            }
        }
        private bool _checkBoxAllTypesNotChecked = false;
        public bool CheckBoxAllTypesNotChecked
        {
            get
            {
                return _checkBoxAllTypesNotChecked;
            }
            set
            {
                _checkBoxAllTypesNotChecked = value;
                NotifyPropertyChanged("CheckBoxAllTypesNotChecked");
            }
        }
        private bool _checkBoxCityStateChecked = false;
        public bool CheckBoxCityStateChecked {
            get
            {
                return _checkBoxCityStateChecked;
            }
            set
            {
                _checkBoxCityStateChecked = value;
                NotifyPropertyChanged("CheckBoxCityStateChecked");
            }
        }
        public bool CheckBoxFaxChecked
        {
            get; set;
        }
        public bool CheckBoxMailOrderChecked
        {
            get; set;
        }
        private bool _checkBoxNameChecked = false;
        public bool CheckBoxNameChecked
        {
            get
            {
                return _checkBoxNameChecked;
            }
            set
            {
                _checkBoxNameChecked = value; 
                NotifyPropertyChanged("CheckBoxNameChecked");
            }
        }
        public bool CheckBoxRetailChecked
        {
            get; set;
        }
        public bool CheckBoxSpecialChecked
        {
            get; set;
        }
        private bool _checkBoxZipCodeChecked = true;
        public bool CheckBoxZipCodeChecked
        {
            get
            {
                return _checkBoxZipCodeChecked;
            }
            set
            {
                _checkBoxZipCodeChecked = value;
                NotifyPropertyChanged("CheckBoxZipCodeChecked");
            }
        }
        public bool CheckLongTermChecked
        {
            get; set;
        }

        private string _patientIen;
        private string _locationIen;
        /// <summary>
        /// Backing list that MedsRpcCalls.LoadPharmacies fills in place; LoadPharmacies then copies
        /// it, sorted, into the bound Pharmacies collection.
        /// </summary>
        private readonly IList<PharmacyViewModel> _pharmacies = new List<PharmacyViewModel>();
        private PharmacySearchView _view;

        /// <summary>
        /// True only inside Execute's setup, so the ZipCodeSearch and RadiusSearch setters don't
        /// start a search while the defaults are being assigned.
        /// </summary>
        private bool _initializing;
        private string _citySearchText = "";
        public string CitySearchText
        {
            get
            {
                return _citySearchText;
            }
            set
            {
                _citySearchText = value;
                NotifyPropertyChanged("CitySearchText");
            }
        }

        public Action<bool> CloseCallback { get; set; }

        /// <summary>
        /// Cache key for _patientZip; -1 makes the first call fetch unless the patient handle is
        /// itself -1.
        /// </summary>
        private int _lastPatient = -1;
        private string _patientZip = "";
        /// <summary>
        /// Returns the cached ZIP code, fetching it again only when the current patient handle
        /// differs from the one last fetched.
        /// </summary>
        private string GetPatientZip()
        {
            if (_lastPatient != VueCentric.Context.Patient.Handle)
            {
                _patientZip = "";
                _lastPatient = VueCentric.Context.Patient.Handle;
                _patientZip = MedsRpcCalls.FetchDataElement(_lastPatient, 2, ".116", "IE", 2);
            }
            return _patientZip;
        }

        public IList<StringId> ContainsList { get; private set; }

        private StringId _containsSearch;
        public StringId ContainsSearch
        {
            get
            {
                return _containsSearch;
            }
            set
            {
                _containsSearch = value;
                NotifyPropertyChanged("ContainsSearch");
            }
        }

        public IList<StringId> NameRadioButtons { get; private set; }

        private StringId _nameSearch;
        public StringId NameSearch
        {
            get
            {
                return _nameSearch;
            }
            set
            {
                _nameSearch = value;
                // The text box is enabled only for the "Exact:" option, whose IEN is "2";
                // assigning null here would throw on .IEN.
                NameTextEnabled = NameSearch.SIEN == "2";
                NotifyPropertyChanged("NameSearch");
            }
        }
        private string _nameSearchText = "";
        public string NameSearchText
        {
            get
            {
                return _nameSearchText;
            }
            set
            {
                _nameSearchText = value;
                NotifyPropertyChanged("NameSearchText");
            }
        }

        private bool _nameTextEnabled;
        public bool NameTextEnabled
        {
            get
            {
                return _nameTextEnabled;
            }
            private set
            {
                _nameTextEnabled = value;
                NotifyPropertyChanged("NameTextEnabled");
            }
        }

        public ObservableCollection<PharmacyViewModel> Pharmacies { get; private set; }
        
        PharmacyViewModel _pharmacy;
        public PharmacyViewModel Pharmacy
        {
            get
            {
                return _pharmacy;
            }
            set
            {
                _pharmacy = value;
                NotifyPropertyChanged("Pharmacy");
            }
        }

        PharmacyViewModel _quickPickItem;
        public PharmacyViewModel QuickPickItem
        {
            get
            {
                return _quickPickItem;
            }
            set
            {
                _quickPickItem = value;
                NotifyPropertyChanged("QuickPickItem");
            }
        }

        ObservableCollection<PharmacyViewModel> _quickPickList = new ObservableCollection<PharmacyViewModel>();
        public ObservableCollection<PharmacyViewModel> QuickPickList
        {
            get
            {
                return _quickPickList;
            }
            private set
            {
                _quickPickList = value;
                NotifyPropertyChanged("QuickPickList");
                NotifyPropertyChanged("QuickPickVisible");
            }
        }


        public bool QuickPickVisible
        {
            get
            {
                return QuickPickList.Count > 0;
            }
        }

        private StringId _radiusSearch;
        public StringId RadiusSearch
        {
            get
            {
                return _radiusSearch;
            }
            set
            {
                _radiusSearch = value;
                NotifyPropertyChanged("RadiusSearch");
                // After setup, a new radius reruns the ZIP-only search, even when the wider
                // criteria search was the last one used.
                if (!_initializing)
                     LoadPharamciesByZipCode();
            }
        }

        /// <summary>
        /// -1 means the radius parameter hasn't been read yet, so LoadRadiusSearchList reads it
        /// once per instance.
        /// </summary>
        private int _radiusMax = -1;
        public IList<StringId> RadiusSearchList { get; private set; }

        #region StateSearchItem
        /// <summary>
        /// Pairs a state code, which the criteria search sends, with the state name that is
        /// displayed.
        /// </summary>
        public class StateSearchItem
        {
            public StateSearchItem(string code, string name)
            {
                Code = code;
                Name = name;
            }

            public string Code { get; set; }
            public string Name { get; set; }
        }
        #endregion

        private StateSearchItem _stateSearch;
        public StateSearchItem StateSearch
        {
            get
            {
                return _stateSearch;
            }
            set
            {
                _stateSearch = value;
                NotifyPropertyChanged("StateSearch");
            }
        }

        public ObservableCollection<StateSearchItem> StateSearchList { get; private set; }

        public IList<StringId> ZipCodeRadioButtons { get; private set; }

        private StringId _zipCodeSearch;
        public StringId ZipCodeSearch   
        {
            get
            {
                return _zipCodeSearch;
            }
            set
            {
                _zipCodeSearch = value;
                // Free-text ZIP entry is enabled only for "Other:", whose IEN is "2".
                ZipCodeTextEnabled = ZipCodeSearch.SIEN == "2";
                NotifyPropertyChanged("ZipCodeSearch");
                if (!_initializing)
                    LoadPharamciesByZipCode();
            }
        }
        private string _zipCodeSearchText = "";
        public string ZipCodeSearchText
        {
            get
            {
                return _zipCodeSearchText;
            }
            set
            {
                _zipCodeSearchText = value;
                NotifyPropertyChanged("ZipCodeSearchText");
            }
        }

        private bool _zipCodeTextEnabled;
        public bool ZipCodeTextEnabled
        {
            get
            {
                return _zipCodeTextEnabled;
            }
            private set
            {
                _zipCodeTextEnabled = value;
                NotifyPropertyChanged("ZipCodeTextEnabled");
            }
        }

        /// <summary>
        /// Returns an empty string when all types are allowed. Otherwise it joins the Tag values of
        /// the checked CheckBox children of the view's rxTypesGrid with ":". For example, checked
        /// tags A and C give "A:C". It needs _view, which exists only after Execute creates it, and
        /// the foreach casts every grid child to Control.
        /// </summary>
        private string GetRxTypes()
        {
            string rxTypes = "";
            if (!CheckBoxAllTypesChecked)
            {
                foreach (Control child in _view.rxTypesGrid.Children)
                    if (child.GetType() == typeof(CheckBox))
                    {
                        var checkBox = (CheckBox)child;
                        // IsChecked is nullable, and a null (indeterminate) box counts as
                        // unchecked.
                        if (checkBox.IsChecked != null && (bool)checkBox.IsChecked)
                            rxTypes += (string.IsNullOrEmpty(rxTypes) ? "" : ":") + checkBox.Tag;
                    }
            }
            return rxTypes;
        }

        /// <summary>
        /// Picks the ZIP code source from the radio option's Id: 0 is the site, 1 is the patient
        /// and 2 is the typed text; any other Id gives "". The result is cut to five characters, so
        /// "12345-6789" becomes "12345". Shorter values pass through unchanged, and the callers
        /// skip the search unless the length is exactly 5.
        /// </summary>
        private string GetZipCode()
        {
            string zc = "";
            switch (ZipCodeSearch.Id)
            {
                case 0:
                    zc = VueCentric.Context.Site.ZipCode;
                    break;
                case 1:
                    zc = GetPatientZip();
                    break;
                case 2:
                    zc = ZipCodeSearchText;
                    break;
            }
            return zc.Length > 5 ? zc.Substring(0, 5) : zc;
        }

        private void LoadContainsList()
        {
            ContainsList = new List<StringId> {
                new StringId("One of", "0"), new StringId("All of", "1")
            };
            // "One of" is the default. The criteria search passes true to the loader when the
            // selection's Id matches this first entry.
            ContainsSearch = ContainsList[0];
        }

        private void LoadNameRadioButtons()
        {
            NameRadioButtons = new List<StringId> {
                new StringId("Starts with", "0"), new StringId("Contains", "1"), new StringId("Exact:", "2")
            };
            // Runs the NameSearch setter, which disables the exact-name text box.
            NameSearch = NameRadioButtons[0];
        }

        /// <summary>
        /// Builds a lookup code from the checked criteria, one letter each: Z for ZIP code, N for
        /// name, C for city/state, and T when types are restricted. For example, ZIP and name
        /// checked with types restricted gives "ZNT". The ZIP code, radius, name mode, city, state
        /// and type list go with it, and the result is merged into the list by LoadPharmacies.
        /// </summary>
        private void LoadPharamciesByCriteria()
        {
            string zipCode = GetZipCode();
            // With the ZIP criterion on and no five-character ZIP code, the search is skipped
            // silently and the current list stays as it is.
            if (CheckBoxZipCodeChecked && zipCode.Length != 5)
                return;
            string rxTypes = GetRxTypes();
            string lookBy = (CheckBoxZipCodeChecked ? "Z" : "") + (CheckBoxNameChecked ? "N" : "") + (CheckBoxCityStateChecked ? "C" : "") + (CheckBoxAllTypesChecked ? "" : "T");
            string stateCode = "";
            // The state code is sent only when the city/state criterion is checked, and stays
            // empty if no state is selected.
            if (CheckBoxCityStateChecked && StateSearch != null)
                stateCode = StateSearch.Code;
            MedsRpcCalls.LoadPharmacies(_pharmacies, lookBy, zipCode, (int)RadiusSearch.Id, NameSearchText, NameSearch.SIEN, CitySearchText, stateCode, rxTypes, ContainsSearch.Id == ContainsList[0].Id, false);
            // Passes the field by ref, so the selection can be swapped for the matching new result
            // without running the Pharmacy setter or raising its notification.
            LoadPharmacies(ref _pharmacy);
        }

        /// <summary>
        /// ZIP-only search used when the dialog opens and when the ZIP source or radius changes. It
        /// does nothing when the ZIP code isn't exactly five characters, for example an empty
        /// "Other:" box.
        /// </summary>
        private void LoadPharamciesByZipCode()
        {
            string zipCode = GetZipCode();
            if (zipCode.Length != 5)
                return;
            MedsRpcCalls.LoadPharmacies(_pharmacies, zipCode, (int)RadiusSearch.Id, false);
            LoadPharmacies(ref _pharmacy);
        }

        /// <summary>
        /// Rebuilds the bound collection from _pharmacies, keeping the current selection. It looks
        /// for a match by IEN first and by store name second. A match replaces the selection so it
        /// refers to the listed instance; with no match the selection is appended to _pharmacies so
        /// it stays listed. Entries are added in ascending DisplayText order.
        /// </summary>
        private void LoadPharmacies(ref PharmacyViewModel pvm)
        {
            Pharmacies.Clear();
            if (pvm != null)
            {
                PharmacyViewModel found = null;
                var test = pvm.IEN;
                if (!string.IsNullOrEmpty(test))
                    found = _pharmacies.FirstOrDefault(p => p.IEN == test);
                if (found == null)
                {
                    test = pvm.StoreName;
                    if (!string.IsNullOrEmpty(test))
                        found = _pharmacies.FirstOrDefault(p => p.StoreName == test);
                }
                if (found == null)
                    _pharmacies.Add(pvm);
                else
                    pvm = found;
            }
            if (_pharmacies.Count > 0)
            {
                var l = _pharmacies.OrderBy(p => p.DisplayText);
                foreach (var pharmacy in l)
                    Pharmacies.Add(pharmacy);
            }
            NotifyPropertyChanged("Pharmacies");
        }

        private void LoadRadiusSearchList()
        {
            // Reused on later calls: the list is cleared and refilled, not replaced.
            if (RadiusSearchList == null)
                RadiusSearchList = new List<StringId>();
            else
                RadiusSearchList.Clear();
            // Reads the radius parameter, falls back to 50 if it isn't a number, clamps it to 5 to
            // 500, and divides by 5 to get the last index. For example, 50 gives 10, which yields
            // entries of 0, 5, up to 50 miles.
            if (_radiusMax < 0)
                _radiusMax = Utility.EnforceRange(Utility.StrToIntDef(MedsRpcCalls.GetParam("APSP ZIPCODE PROXIMITY RADIUS", true), 50), 5, 500) / 5;
            for (int i = 0; i <= _radiusMax; i++)
                RadiusSearchList.Add(new StringId((i * 5).ToString() + " miles", i * 5));
            // Only the first load sets a default: the stored user index, or 1 (5 miles) if absent,
            // clamped to the list's range.
            if (RadiusSearch == null)
            {
                var index = Utility.EnforceRange(Utility.StrToIntDef(MedsRpcCalls.GetUserSetting("vcfODMedPharmacy.cboRadius.ItemIndex", false), 1), 0, RadiusSearchList.Count - 1);
                RadiusSearch = RadiusSearchList[index];
            }
        }

        /// <summary>
        /// Each state string is split on MFunctions.U: the first piece is the code and the second
        /// is the name.
        /// </summary>
        private void LoadStatesList()
        {
            if (StateSearchList == null)
                StateSearchList = new ObservableCollection<StateSearchItem>();
            else
                StateSearchList.Clear();
            IList<string> states = MedsRpcCalls.GetStatesList();
            foreach (var state in states)
                StateSearchList.Add(new StateSearchItem(MFunctions.Piece(state, MFunctions.U), MFunctions.Piece(state, MFunctions.U, 2)));
        }

        private void LoadZipCodeRadioButtons()
        {
            ZipCodeRadioButtons = new List<StringId> {
                new StringId("Facility", "0"), new StringId("Patient", "1"), new StringId("Other:", "2")
            };
            // Execute calls this before LoadRadiusSearchList, so on first use RadiusSearch is
            // still null. Without _initializing, the setter's reload would dereference it.
            ZipCodeSearch = ZipCodeRadioButtons[0];
        }

        /// <summary>
        /// Shows the dialog modally. It returns true with the selected pharmacy only when the view
        /// closed through Save; otherwise it returns false with null. A failure during setup
        /// propagates after the flag is reset, while failures while creating or showing the view
        /// are reported and count as cancel.
        /// </summary>
        public bool Execute(Window owner, out PharmacyViewModel pharmacyReturned)
        {
            bool results = false;
            _initializing = true;
            try
            {
                // Assigned first so the out parameter is set on every path, including exceptions.
                pharmacyReturned = null;
                Title = "Select a Pharmacy";
                _patientIen = VueCentric.Context.Patient.Handle.ToString();
                _locationIen = VueCentric.Context.Encounter.Location.ToString();
                Pharmacies = new ObservableCollection<PharmacyViewModel>();
                CheckBoxAllHoursChecked = false;
                CheckBoxFaxChecked = false;
                CheckLongTermChecked = false;
                CheckBoxMailOrderChecked = false;
                CheckBoxRetailChecked = false;
                CheckBoxSpecialChecked = false;
                
                LoadContainsList();
                LoadZipCodeRadioButtons();
                LoadNameRadioButtons();
                LoadRadiusSearchList();
                LoadStatesList();
                // Fills the initial list for the facility ZIP code at the default radius.
                LoadPharamciesByZipCode();
            }
            finally
            {
                _initializing = false;
            }

            try {
                _view = new PharmacySearchView();
                // Records the save flag before closing, so results is already set when the code
                // after ShowDialog reads it.
                CloseCallback = (save) => {
                    results = save;
                    _view.Close();
                };
                _view.DataContext = this;
                _view.ShowDialog(owner);
                
                if (results)
                {
                    pharmacyReturned = Pharmacy;
                }
            }
            catch (Exception excpt)
            {
                MessageService.ErrorMessage("Pharmacy Search has been canceled.", excpt, "Pharmacy Search Error");
            }
            return results;
        }


        public ICommand CloseCommand
        {
            get
            {
                // Cancel is always available and closes with save set to false.
                return GetCommand(nameof(CloseCommand),
                    _ => CloseCallback?.Invoke(false),
                    _ => true);
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                return GetCommand(nameof(SaveCommand),
                    _ => CloseCallback?.Invoke(true),
                    _ => Pharmacy != null);
            }
        }

        public ICommand RefreshListCommand
        {
            get
            {
                return GetCommand(nameof(RefreshListCommand),
                    _ =>
                    {
                        // A city/state search needs a selected state; without one, an error is
                        // shown and no search runs.
                        if (CheckBoxCityStateChecked && StateSearch == null)
                            MessageService.ErrorMessage("A state must be selected.", "Pharmacy Search Error");
                        else
                        LoadPharamciesByCriteria();
                    },
                    _ => true);
            }
        }
    }
}
