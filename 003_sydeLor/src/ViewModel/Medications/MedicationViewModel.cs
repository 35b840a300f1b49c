/*
 * The medication order dialog (MedicationEditView) in its four modes: a new outpatient order (New),
 * an outside medication (NonVa), a change of an order (Edit) and a renewal (Renew). Setting
 * Medication reads what the dialog offers for it: an order's answers to its dialog (Edit, Renew:
 * MedsRpcCalls.LoadResponses, mapped on by ResponseMap), the schedules, the patient's clinical
 * indications or the outside medication's sources and locations, and the orderable item's doses,
 * routes and dispense drugs with, for a new order, its defaults (less those OrderSettings leaves
 * out). Change searches for another orderable item (MedsOrderProcessor.SearchForMedInteractive,
 * checked by MedsOrderValidation.ValidateSelectedMed); Pharmacy opens the pharmacy search; Postings
 * shows the patient's allergies and postings. Save validates (MedsOrderValidation), has a dispense
 * drug chosen when the dose has none, shows the order checks and saves the order
 * (MedsRpcCalls.SaveOrder, into MedsOrder); a renewal is only validated, MedsOrderProcessor renews
 * it. CloseCallback gets the medication when saved, null when cancelled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using sydeLor.Model;
using sydeLor.Model.Medications;
using sydeLor.Service.Medications;
using sydeLor.Views.Medications;
using CDACommon.Service.Message;
using CDACommon.VueCentric;
using MSC.VC.Common.Extensions;
using NORVOTRO.Interface.View;
using NORVOTRO.Model;
using ViewModelBase = CDACommon.ViewModel.BaseViewModel;

namespace sydeLor.ViewModel.Medications
{
    public class MedicationViewModel : ViewModelBase, ICloseCommandProvider, ISaveCommandProvider
    {
        public enum Mode
        {
            NonVa,
            New,
            Edit,
            Renew
        }

        /// <summary>The dialog's window (kept as its interface, so the view model loads where WPF cannot), owner of the dialogs it opens.</summary>
        private readonly IDialogView _view;
        private OrderableDefaults _defaults = new OrderableDefaults();
        private MedicationModel _medication;

        public MedicationViewModel(IDialogView view, Mode mode)
        {
            _view = view;
            OrderMode = mode;
        }

        public bool CanChangeOrder => OrderMode != Mode.Renew;

        public ICommand ChangeMedCommand => GetCommand("ChangeMedCommand", _ => ChangeMedication(), _ => CanChangeOrder);

        public IList<ClinicalIndicator> ClinicalIndicators { get; private set; } = new List<ClinicalIndicator>();

        public Action<MedicationModel> CloseCallback { get; set; }

        public ICommand CloseCommand => GetCommand("CloseCommand", _ => CloseCallback?.Invoke(null), _ => true);

        public ObservableCollection<Dose> Dosages { get; } = new ObservableCollection<Dose>();

        /// <summary>Set by the view once the sig has been scrolled to its end.</summary>
        public bool HasSeenItAll { get; set; }

        public IEnumerable<StringId> HomeMedicationExplanations => Medication?.HomeMedicationExplainations;

        public IList<StringId> HomeMedicationListSources { get; private set; } = new List<StringId>();

        public IList<StringId> HomeMedicationLocations { get; private set; } = new List<StringId>();

        public bool IsOutpatient => OrderMode != Mode.NonVa;

        public bool IsOutside => OrderMode == Mode.NonVa;

        /// <summary>The clinical indication read from an order's answers (ResponseMap), given to the medication once they are all read.</summary>
        public ClinicalIndicator LoadResponseClinicalIndicator { get; set; }

        public MedicationModel Medication
        {
            get { return _medication; }
            set
            {
                if (_medication != null)
                    _medication.PropertyChanged -= Medication_PropertyChanged;
                _medication = value;
                if (_medication != null)
                {
                    Load();
                    _medication.PropertyChanged += Medication_PropertyChanged;
                    _medication.UpdateSIGs();
                }
                NotifyPropertyChanged("Medication");
                NotifyPropertyChanged("HomeMedicationExplanations");
            }
        }

        public int MedicationRefills
        {
            get { return Medication.Refills; }
            set { Medication.Refills = value; }
        }

        /// <summary>The order saved (New, NonVa, Edit); null until then.</summary>
        public MedsOrder MedsOrder { get; private set; }

        public Mode OrderMode { get; }

        public MedOrderSettings OrderSettings { get; set; }

        public IList<PatientAllergiesModel> PatientAllergies { get; private set; }

        public IList<PatientPostingsModel> PatientPostings { get; private set; }

        public PharmacyViewModel Pharmacy
        {
            get { return Medication.Pharmacy; }
            set { Medication.Pharmacy = value; }
        }

        public ICommand PharmacyCommand => GetCommand("PharmacyCommand", _ => SelectPharmacy(), _ => IsOutpatient);

        public IList<PickupRouting> PickupRoutings { get; } = PickupRouting.GetKnownRoutings().Keys.Select(PickupRouting.FromCode).ToList();

        public ICommand PostingsCommand => GetCommand("PostingsCommand", _ => ShowPostings(), _ => true);

        public ObservableCollection<MedicationRoute> Routes { get; } = new ObservableCollection<MedicationRoute>();

        public ICommand SaveCommand => GetCommand("SaveCommand", _ => Save(), _ => Medication != null);

        public IList<Schedule> Schedules { get; private set; } = new List<Schedule>();

        public string SIG
        {
            get { return Medication.SIG; }
            set { Medication.SIG = value; }
        }

        /// <summary>The dose of that name: one the orderable offers, else a new one added to them (null for no name).</summary>
        public Dose FindOrAddDoseByName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;
            var dose = Dosages.FirstOrDefault(d => d.Name.EqualsI(name));
            if (dose == null)
            {
                dose = new Dose { Name = name };
                Dosages.Add(dose);
            }
            return dose;
        }

        /// <summary>
        /// The checks of Save that need no window: what MedsOrderValidation finds, and a dispense drug for the dose (the only
        /// one the orderable offers, else the one chosen); false after showing why the order cannot be saved.
        /// </summary>
        public bool Validate()
        {
            var medication = Medication;
            medication.UpdateSIGs();
            string errMsg;
            if (medication.OrderableItem == null || string.IsNullOrEmpty(medication.OrderableItem.SIEN))
                errMsg = MedsOrderConstants.Messages.TX_NO_MED;
            else if (IsOutside)
                MedsOrderValidation.ValidateNonVAData(medication, out errMsg);
            else
                MedsOrderValidation.ValidateData(medication, out errMsg);

            if (string.IsNullOrEmpty(errMsg) && IsOutpatient && medication.Dosage != null && string.IsNullOrEmpty(medication.Dosage.DrugIen))
            {
                if (_defaults.DispenseDrugs.Count == 1)
                    medication.Dosage.Dispense = _defaults.FirstDispenseDrug;
                else if (_defaults.DispenseDrugs.Count > 1)
                    SelectDispenseDrug();
                if (string.IsNullOrEmpty(medication.Dosage.DrugIen))
                    errMsg = MedsOrderConstants.Messages.TX_NO_DISP;
            }

            if (string.IsNullOrEmpty(errMsg))
                return true;
            MessageService.ErrorMessage(MedsOrderConstants.Messages.TX_NO_SAVE + errMsg, MedsOrderConstants.MessageTitles.TC_NO_SAVE);
            return false;
        }

        /// <summary>Saves the order with the order checks accepted (a renewal is left to MedsOrderProcessor) and closes; false when the server saved none.</summary>
        public bool Complete(IList<string> orderChecks)
        {
            if (OrderMode != Mode.Renew)
            {
                MedsOrder = MedsRpcCalls.SaveOrder(Medication, orderChecks, OrderMode == Mode.Edit ? Medication.OrderId : "");
                if (MedsOrder == null)
                {
                    MessageService.ErrorMessage("The order was not saved.", MedsOrderConstants.MessageTitles.TC_NO_SAVE);
                    return false;
                }
            }
            CloseCallback?.Invoke(Medication);
            return true;
        }

        private void ApplyDefaults()
        {
            var medication = Medication;
            if (string.IsNullOrEmpty(medication.Verb))
                medication.Verb = _defaults.Verb;
            if (medication.Route == null)
                medication.Route = _defaults.DefaultRoute ?? (Routes.Count == 1 ? Routes[0] : null);
            if (medication.Dosage == null && !OrderSettings.HasFlag(MedOrderSettings.NoDefaultDosage))
                medication.Dosage = _defaults.DefaultDosage?.Dosage;
            if (medication.Schedule == null && !OrderSettings.HasFlag(MedOrderSettings.NoDefaultSchedule) && !string.IsNullOrEmpty(_defaults.DefaultSchedule))
            {
                medication.Schedule = Schedule.Get(_defaults.DefaultSchedule);
                medication.IsPRN = _defaults.IsPRN;
            }
            if (string.IsNullOrEmpty(medication.PatientInstructions))
                medication.PatientInstructions = _defaults.PatientInstructions ?? "";
            if (IsOutpatient)
                MedsOrderValidation.UpdateRefills(medication);
        }

        private void ChangeMedication()
        {
            var owner = _view as Window;
            var item = MedsOrderProcessor.SearchForMedInteractive(Medication.Name, owner, IsOutside);
            if (string.IsNullOrEmpty(item?.SIEN))
                return;
            var previous = Medication.OrderableItem;
            Medication.OrderableItem = item;
            if (!MedsOrderValidation.ValidateSelectedMed(owner, Medication))
            {
                Medication.OrderableItem = previous;
                return;
            }
            Medication.Name = Medication.OrderableItem.Str;
            Medication.Dosage = null;
            Medication.Route = null;
            LoadOrderable(true);
        }

        /// <summary>Reads what the dialog offers for the medication set (see the top of the file).</summary>
        private void Load()
        {
            var medication = Medication;
            if (OrderMode == Mode.Edit || OrderMode == Mode.Renew)
            {
                if (!string.IsNullOrEmpty(medication.OrderId))
                {
                    MedsRpcCalls.LoadResponses(medication.OrderId, medication.Responses);
                    LoadResponseClinicalIndicator = null;
                    var map = ResponseMap.LoadResponseList(this, new MedsDefaults());
                    if (map != null)
                        foreach (var response in medication.Responses.Items)
                            if (map.TryGetValue(response.PromptID, out var apply))
                                apply(response, response.Instance);
                    if (LoadResponseClinicalIndicator != null)
                        medication.ClinicalIndicator = LoadResponseClinicalIndicator;
                }
            }

            Schedules = MedsRpcCalls.LoadSchedules(medication.OrderType);
            if (IsOutside)
            {
                HomeMedicationListSources = MedsRpcCalls.LoadHomeMedicationChoices("HMLSRC");
                HomeMedicationLocations = MedsRpcCalls.LoadHomeMedicationChoices("HMLOC");
                medication.HomeMedicationListSource = HomeMedicationListSources.FirstOrDefault(s => s.SIEN == medication.HomeMedicationListSource?.SIEN);
                medication.HomeMedicationLocation = HomeMedicationLocations.FirstOrDefault(l => l.SIEN == medication.HomeMedicationLocation?.SIEN);
            }
            else
            {
                ClinicalIndicators = MedsRpcCalls.LoadClinicalIndicators(Context.Patient.Handle);
                if (medication.ClinicalIndicator != null)
                    medication.ClinicalIndicator = ClinicalIndicators.FirstOrDefault(c => c.NarrativeText == medication.ClinicalIndicator.NarrativeText) ?? medication.ClinicalIndicator;
                if (medication.ClinicalIndicator != null && !ClinicalIndicators.Contains(medication.ClinicalIndicator))
                    ClinicalIndicators.Add(medication.ClinicalIndicator);
                if (medication.PickupRouting != null)
                    medication.PickupRouting = PickupRouting.FromCode(medication.PickupRouting.Code) ?? medication.PickupRouting;
            }
            NotifyPropertyChanged("Schedules");
            NotifyPropertyChanged("ClinicalIndicators");
            NotifyPropertyChanged("HomeMedicationListSources");
            NotifyPropertyChanged("HomeMedicationLocations");

            LoadOrderable(OrderMode == Mode.New || OrderMode == Mode.NonVa);
        }

        /// <summary>The orderable item's doses, routes and dispense drugs; for a new order, also its defaults.</summary>
        private void LoadOrderable(bool applyDefaults)
        {
            Dosages.Clear();
            Routes.Clear();
            var orderable = Medication.OrderableItem?.SIEN;
            _defaults = string.IsNullOrEmpty(orderable) ? new OrderableDefaults() : MedsRpcCalls.LoadOrderableDefaults(orderable, Medication.OrderType);
            foreach (var dose in _defaults.AllDoses)
                Dosages.Add(dose);
            foreach (var route in _defaults.Routes)
                Routes.Add(route);
            if (applyDefaults && !string.IsNullOrEmpty(orderable))
                ApplyDefaults();
        }

        private void Medication_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sigs follow every change but their own.
            if (!e.PropertyName.StartsWith("SIG") && e.PropertyName != "DetailText")
                Medication.UpdateSIGs();
        }

        private void Save()
        {
            if (!Validate())
                return;
            IList<string> orderChecks = new List<string>();
            if (OrderMode != Mode.Renew && !MedsOrderValidation.AcceptOrderCheck(_view as Window, Medication, out orderChecks))
                return;
            Complete(orderChecks);
        }

        private void SelectDispenseDrug()
        {
            var view = new SelectDispenseDrugView();
            var vm = new SelectDispenseDrugViewModel(_defaults.DispenseDrugs) { Owner = view, Title = "Select a Dispense Drug" };
            view.DataContext = vm;
            view.ShowDialog(_view as Window);
            if (vm.UserMadeSelection && vm.SelectedDispenseDrug != null)
                Medication.Dosage.Dispense = vm.SelectedDispenseDrug;
        }

        private void SelectPharmacy()
        {
            var search = new PharmacySearchViewModel { Pharmacy = Medication.Pharmacy };
            if (search.Execute(_view as Window, out var pharmacy))
                Medication.Pharmacy = pharmacy;
        }

        private void ShowPostings()
        {
            PatientAllergies = MedsRpcCalls.LoadPatientAllergies(Context.Patient.Handle);
            PatientPostings = MedsRpcCalls.LoadPatientPostings(Context.Patient.Handle);
            NotifyPropertyChanged("PatientAllergies");
            NotifyPropertyChanged("PatientPostings");
            var view = new PatientPostingsView { DataContext = this, Title = "Patient Postings" };
            view.ShowDialog(_view as Window);
        }
    }
}
