using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using sydeLor.Service;
using sydeLor.ViewModel.Medications;
using MSC.VC.Common;

namespace sydeLor.Model.Medications
{
    /// <summary>
    /// Holds one medication order and raises NotifyPropertyChanged from most setters. Dose, route,
    /// schedule and PRN are not stored on the model itself; they live in the first entry of
    /// ComplexSteps. SIGCalculated and SIGComplete are not kept current by their inputs' setters;
    /// they are rebuilt only when UpdateProperties is called.
    /// </summary>
    public class MedicationModel : BaseModel
    {
        private bool _altChecked;
        private ClinicalIndicator _clinicalIndicator;

        private string _comments = "";

        private int _daysSupply;

        private string _dialogDefinition = MedsOrderValidation.DialogIDFromOrderType(OrderType.NonVA);

        private bool _dispenseAsWritten;
        private StringId _drug = new StringId();

        private StringId _homeMedicationListSource;
        private StringId _homeMedicationLocation;

        /// <summary>
        /// HasMaxData is a public field of this struct type, so statements like
        /// HasMaxData.MaxRefills = 15 change this instance's own copy in place. If HasMaxData
        /// became a property, those member assignments would no longer compile, because a property
        /// getter returns a copy of the struct.
        /// </summary>
        public struct DrugHasMaxData
        {
            public bool CaptureMaxData;
            public int MaxSupply;
            public int MaxQuantity;
            public int MaxRefills;
        }
        public DrugHasMaxData HasMaxData = new DrugHasMaxData();
        
        private bool _isChronicMedication;

        private bool? _isDischargeMedication;
        private DateTime? _lastDose;
        /// <summary>
        /// Starts at 15, matching the MaxRefills value the constructor puts in HasMaxData. The
        /// MaxRefills setter uses it as the upper bound for Refills.
        /// </summary>
        private int _maxRefills = 15;

        private string _notesToPharmacist = "";

        private OrderType _orderType = OrderType.NonVA;

        private string _patientInstructions = "";
        private PharmacyViewModel _pharmacy;
        private PickupRouting _pickupRouting;

        private int _quantity;

        private string _reason = "";

        private int _refills;

        /// <summary>
        /// Responses, Status and HasMaxData are fields, not properties, so Clone does not copy
        /// them; a clone gets the constructor's values instead.
        /// </summary>
        public readonly ResponseList Responses = new ResponseList();
        public string Status;

        private DateTime? _startDate;
        private string _sigCalculated = "";
        private string _sigComplete = "";
        private string _verb = "";

        /// <summary>
        /// Each construction, including the one inside Clone, calls
        /// MedsRpcCalls.Get().GetOtcStatements() to fill HomeMedicationExplainations.
        /// UpdateSIGComplete later lists the selected entries of that collection for NonVA orders.
        /// </summary>
        public MedicationModel()
        {
            ComplexSteps = new ObservableCollection<ComplexMedStep>();
            HomeMedicationExplainations = MedsRpcCalls.Get().GetOtcStatements();
            HasMaxData.CaptureMaxData = false;
            HasMaxData.MaxQuantity = 0;
            HasMaxData.MaxRefills = 15;
            HasMaxData.MaxSupply = 0;
        }

        /// <summary>
        /// Only the flag is reset. MaxSupply, MaxQuantity and MaxRefills keep their values, and
        /// IsClozapineOrder returns false afterwards.
        /// </summary>
        public void ClearMaxData()
        {
            HasMaxData.CaptureMaxData = false;
        }

        /// <summary>
        /// Copies every public property of the source onto a fresh instance through reflection,
        /// which also calls the private setters. The copy is shallow: ComplexSteps and
        /// HomeMedicationExplainations end up as the same collection objects, so setting Dosage,
        /// Route, Schedule or IsPRN on the clone also changes the source's first step. Setters with
        /// side effects run during the copy. The MaxRefills setter can lower Refills, and reading
        /// Dosage or IsPRN on the source adds an empty step if it has none.
        /// </summary>
        public MedicationModel Clone()
        {
            var ret = new MedicationModel();
            var type = typeof(MedicationModel);
            foreach (var prop in type.GetProperties())
            {
                prop.SetValue(ret, prop.GetValue(this, null), null);
            }
            return ret;
        }

        /// <summary>
        /// The object initializer assigns in order. Setting Dosage goes through
        /// GetFirstComplexStep, which creates the first step and stores a new Dose from the
        /// source's unit and quantity in it. OrderType stays at its NonVA default.
        /// </summary>
        public static MedicationModel FromCdaMedViewModel(SourceMedicationViewModel medVm)
        {
            var ret = new MedicationModel
            {
                Name = medVm.MedicationName,
                SIG = medVm.Sig,
                Dosage = new Dose
                {
                    Units = medVm.DoseUnit,
                    DoseAmount = medVm.DoseQuantity
                },
                SourceViewModel = medVm
            };
            return ret;
        }

        #region Properties

        public bool AltChecked
        {
            get { return _altChecked; }
            set
            {
                _altChecked = value;
                NotifyPropertyChanged("AltChecked");
            }
        }

        public ClinicalIndicator ClinicalIndicator
        {
            get { return _clinicalIndicator; }
            set
            {
                _clinicalIndicator = value;
                NotifyPropertyChanged("ClinicalIndicator");
            }
        }

        public string Comments
        {
            get { return _comments; }
            set
            {
                _comments = value;
                NotifyPropertyChanged("Comments");
            }
        }

        /// <summary>
        /// The private setter is used only by GetFirstComplexStep when the collection is null, and
        /// by Clone's reflection copy.
        /// </summary>
        public ObservableCollection<ComplexMedStep> ComplexSteps { get; private set; }

        public int DaysSupply
        {
            get { return _daysSupply; }
            set
            {
                _daysSupply = value;
                NotifyPropertyChanged("DaysSupply");
            }
        }

        public string DEA { get; set; }

        public string DialogDefinition { get { return _dialogDefinition; } private set { _dialogDefinition = value; } }

        public bool DispenseAsWritten
        {
            get { return _dispenseAsWritten; }
            set
            {
                _dispenseAsWritten = value;
                NotifyPropertyChanged("DispenseAsWritten");
            }
        }

        /// <summary>
        /// Dosage, IsPRN, Route and Schedule all read and write ComplexSteps[0]. Even a read adds
        /// an empty ComplexMedStep when the collection has none, so calling a getter can change
        /// ComplexSteps.Count from 0 to 1.
        /// </summary>
        public Dose Dosage
        {
            get
            {
                var firstDose = GetFirstComplexStep();
                return firstDose.Dose;
            }
            set
            {
                var firstDose = GetFirstComplexStep();
                firstDose.Dose = value;
                NotifyPropertyChanged("Dosage");
            }
        }

        public StringId Drug
        {
            get { return _drug; }
            private set
            {
                _drug = value;
                NotifyPropertyChanged("Drug");
            }
        }

        public string ExternalPharmacy { get; set; }

        public ObservableCollection<StringId> HomeMedicationExplainations { get; set; }

        public StringId HomeMedicationListSource
        {
            get { return _homeMedicationListSource; }
            set
            {
                _homeMedicationListSource = value;
                NotifyPropertyChanged("HomeMedicationListSource");
            }
        }

        public StringId HomeMedicationLocation
        {
            get { return _homeMedicationLocation; }
            set
            {
                _homeMedicationLocation = value;
                NotifyPropertyChanged("HomeMedicationLocation");
            }
        }

        public string Ien { get; set; }

        public string InpatientClozapineText { get; set; }

        public bool IsChronicMedication
        {
            get { return _isChronicMedication; }
            set
            {
                _isChronicMedication = value;
                NotifyPropertyChanged("IsChronicMedication");
            }
        }

        public bool IsComplexMedication { get; set; }

        public bool? IsDischargeMedication
        {
            get { return _isDischargeMedication; }
            set
            {
                _isDischargeMedication = value;
                NotifyPropertyChanged("IsDischargeMedication");
            }
        }

        public bool IsPRN
        {
            get
            {
                var firstDose = GetFirstComplexStep();
                return firstDose.IsPRN;
            }
            set
            {
                var firstDose = GetFirstComplexStep();
                firstDose.IsPRN = value;
                NotifyPropertyChanged("IsPRN");                
            }
        }

        public DateTime IssueDate { get; set; }

        public DateTime? LastDose
        {
            get { return _lastDose; }
            set
            {
                _lastDose = value;
                NotifyPropertyChanged("LastDose");
            }
        }

        public DateTime LastFill { get; set; }

        public StringId Location { get; set; }

        /// <summary>
        /// The setter raises its own change first and then lowers Refills if needed. For example,
        /// Refills 11 with MaxRefills set to 5 makes Refills 5 and raises a Refills change too. The
        /// Refills setter has no such check, so a later larger Refills value is kept as given.
        /// </summary>
        public int MaxRefills
        {
            get { return _maxRefills; }
            set
            {
                _maxRefills = value;
                NotifyPropertyChanged("MaxRefills");
                if (Refills > _maxRefills) Refills = _maxRefills;
            }
        }

        public string Name { get; set; }

        public string NDC { get; set; }

        public string NotesToPharmacist
        {
            get { return _notesToPharmacist; }
            set
            {
                _notesToPharmacist = value;
                NotifyPropertyChanged("NotesToPharmacist");
            }
        }

        public StringId OrderableItem { get; set; }

        public string OrderAction { get; set; }

        public string OrderId { get; set; }

        public OrderType OrderType
        {
            get { return _orderType; }
            set
            {
                _orderType = value;
                // DialogDefinition is set only here, so it always matches the current OrderType.
                // Its backing field starts with the dialog for the default NonVA order type.
                DialogDefinition = MedsOrderValidation.DialogIDFromOrderType(_orderType);
                NotifyPropertyChanged("OrderType");
                NotifyPropertyChanged("DialogDefinition");
            }
        }

        public string PatientInstructions
        {
            get { return _patientInstructions; }
            set
            {
                _patientInstructions = value;
                NotifyPropertyChanged("PatientInstructions");
            }
        }

        public string PharmId { get; set; }

        public PharmacyViewModel Pharmacy
        {
            get { return _pharmacy; }
            set
            {
                _pharmacy = value;
                NotifyPropertyChanged("Pharmacy");
            }
        }

        public PickupRouting PickupRouting
        {
            get { return _pickupRouting; }
            set
            {
                _pickupRouting = value;
                NotifyPropertyChanged("PickupRouting");
            }
        }

        public StringId Priority { get; set; }

        public string Process { get; set; }

        public StringId Provider { get; set; }

        public int Quantity
        {
            get { return _quantity; }
            set
            {
                _quantity = value;
                NotifyPropertyChanged("Quantity");
            }
        }

        public string RawDetails { get; set; }

        public string Reason
        {
            get { return _reason; }
            set
            {
                _reason = value;
                NotifyPropertyChanged("Reason");
            }
        }

        public int Refills
        {
            get { return _refills; }
            set
            {
                _refills = value;
                NotifyPropertyChanged("Refills");
            }
        }

        public MedicationRoute Route
        {
            get
            {
                var firstDose = GetFirstComplexStep();
                return firstDose.Route;
            }
            set
            {
                var firstDose = GetFirstComplexStep();
                firstDose.Route = value;
                NotifyPropertyChanged("Route");
            }
        }

        public string RxNorm { get; set; }

        public string RxNum { get; set; }

        public Schedule Schedule
        {
            get
            {
                var firstStep = GetFirstComplexStep();
                return firstStep.Schedule;
            }
            set
            {
                var firstDose = GetFirstComplexStep();
                firstDose.Schedule = value;
                NotifyPropertyChanged("Schedule");
            }
        }

        public string SIG { get; set; }

        /// <summary>
        /// Written only by UpdateSIGCalculated; UpdateSIGComplete embeds its current value.
        /// </summary>
        public string SIGCalculated
        {
            get
            {
                return _sigCalculated;
            }
            private set
            {
                _sigCalculated = value;
                NotifyPropertyChanged("SIGCalculated");
            }
        }

        /// <summary>
        /// Written only by UpdateSIGComplete.
        /// </summary>
        public string SIGComplete
        {
            get { return _sigComplete; }
            private set
            {
                _sigComplete = value;
                NotifyPropertyChanged("SIGComplete");
            }
        }

        public string Site { get; set; }

        public SourceMedicationViewModel SourceViewModel { get; set; }

        public DateTime? StartDate
        {
            get { return _startDate; }
            set
            {
                _startDate = value; 
                NotifyPropertyChanged("StartDate");
            }
        }

        public string StatusReason { get; set; }

        public string StopDate { get; set; }

        public string TotalDose { get; set; }

        public string UnitDose { get; set; }

        public string Verb
        {
            get { return _verb; }
            set
            {
                _verb = value;
                NotifyPropertyChanged("Verb");
            }
        }
        #endregion

        /// <summary>
        /// Falls back to the default type-name text when Name is null.
        /// </summary>
        public override string ToString()
        {
            return Name ?? base.ToString();
        }

        /// <summary>
        /// Creates the collection and one empty step on demand, so callers always get a non-null
        /// step. All single-step properties share this one instance.
        /// </summary>
        private ComplexMedStep GetFirstComplexStep()
        {
            if (ComplexSteps == null) ComplexSteps = new ObservableCollection<ComplexMedStep>();
            if (ComplexSteps.Count == 0) ComplexSteps.Add(new ComplexMedStep());
            return ComplexSteps[0];
        }

        /// <summary>
        /// True only when the pickup routing code is exactly "E" and a Pharmacy is set. A null
        /// PickupRouting gives false. UpdateSIGComplete uses this result to decide whether to add
        /// the pharmacy and date-written text.
        /// </summary>
        public bool HasPharmacy()
        {
            if (this.PickupRouting != null)
                return (this.PickupRouting.Code == "E" && this.Pharmacy != null);
            else
                return false;
        }

        /// <summary>
        /// Returns the CaptureMaxData flag, which the constructor and ClearMaxData set to false.
        /// </summary>
        public bool IsClozapineOrder()
        {
            return HasMaxData.CaptureMaxData;
        }

        /// <summary>
        /// The order matters: UpdateSIGComplete copies SIGCalculated into its text, so calculating
        /// it second would embed the previous calculated SIG.
        /// </summary>
        public void UpdateProperties()
        {
            UpdateSIGCalculated();
            UpdateSIGComplete();
        }

        /// <summary>
        /// Builds one line per step: the previous step's conjunction, then Verb, dose, route and
        /// schedule. A step's own Conjunction is placed in front of the next step, so the last
        /// step's conjunction never appears. Example: Verb "TAKE", step 1 with 2 units, noun
        /// "TABLETS", route "BY MOUTH", schedule "DAILY" and conjunction "THEN", followed by step
        /// 2. This gives "TAKE 2 (…) TABLETS BY MOUTH DAILY" and then a line starting "THEN TAKE".
        /// </summary>
        private void UpdateSIGCalculated()
        {
            string sigCalc = "";
            string conjunction = "";
            foreach (ComplexMedStep step in ComplexSteps)
            {
                string dose = "";
                string route = "";
                string schedule = "";
                if (step.Dose != null)
                {
                    // A zero UnitsPerDose means no numeric amount, so the dose's Name is shown
                    // instead. Otherwise the number is followed by its upper-cased DecimalToWords
                    // text in parentheses.
                    if (step.Dose.UnitsPerDose == 0)
                        dose = " " + step.Dose.Name;
                    else
                        dose = " " + step.Dose.UnitsPerDose + " (" + MedsOrderValidation.DecimalToWords((decimal) step.Dose.UnitsPerDose).ToUpper() + ")";

                    dose += " " + step.Dose.Noun;
                }

                if (step.Route != null)
                    route = " " + step.Route.Expansion;
                if (step.Schedule != null)
                    schedule = " " + step.Schedule.Expansion;

                // A newline separator is added only after sigCalc already has text; the first line
                // gets none.
                sigCalc += (string.IsNullOrEmpty(sigCalc) ? "" : "\n") +  (string.IsNullOrEmpty(conjunction) ? "" : conjunction + " ") + Verb + dose + route + schedule;
                conjunction = step.Conjunction;
            }

            // Adds an order-type tail to the last line. NonVA adds "Start Date: " and the date in
            // dd-MMM-yyyy form, using current-culture month names, when StartDate has a value.
            // Outpatient adds PatientInstructions. IV and Inpatient add nothing.
            switch (OrderType)
            {
                case OrderType.NonVA:
                    {
                        var startDateTemp = StartDate.HasValue ? "Start Date: " + StartDate.Value.ToString("dd-MMM-yyyy") : "";
                        sigCalc += (string.IsNullOrEmpty(startDateTemp) ? "" : (string.IsNullOrEmpty(sigCalc) ? "" : " ") + startDateTemp);
                    }
                    break;
                case OrderType.Outpatient:
                    {
                        sigCalc += (string.IsNullOrEmpty(PatientInstructions) ? "" : (string.IsNullOrEmpty(sigCalc) ? "" : " ") + PatientInstructions);
                    }
                    break;
                case OrderType.IV:
                    break;
                case OrderType.Inpatient:
                    break;
            }
            SIGCalculated = sigCalc;
        }

        /// <summary>
        /// Joins, line by line, a display name, SIGCalculated and order-type details, then stores
        /// the result through the private SIGComplete setter.
        /// </summary>
        private void UpdateSIGComplete()
        {
            string orderDate = "";
            // The display name is chosen in rising priority: Name, then OrderableItem.Str, then a
            // non-empty DoseDefaults.MedicationName.
            var displayName = Name;
            var pharmacyName = "";
            if (OrderableItem != null)
                displayName = OrderableItem.Str;
            // Reading Dosage here goes through GetFirstComplexStep, so an order with no steps
            // gains an empty step at this point.
            if (Dosage != null)
                if (Dosage.DoseDefaults != null)
                    if (!string.IsNullOrEmpty(Dosage.DoseDefaults.MedicationName))
                        displayName = Dosage.DoseDefaults.MedicationName;
            
            // An empty chosen name, such as an OrderableItem with empty Str, falls back to Name.
            var sigComplete = string.IsNullOrEmpty(displayName) ? Name : displayName;
            sigComplete = sigComplete + (string.IsNullOrEmpty(sigComplete)? "" : "\n") + SIGCalculated;
            switch (OrderType)
            {
                case OrderType.NonVA:
                    {
                        // For NonVA orders, each selected explanation goes on its own line.
                        // Comments goes on the same line after three spaces. Last dose, location
                        // and source each start a new line, and Reason is joined with a single
                        // space.
                        foreach (StringId oneReason in HomeMedicationExplainations)
                        { if (oneReason.IsSelected) sigComplete = sigComplete + (string.IsNullOrEmpty(sigComplete)? "": "\n") + oneReason.Str; }
                        sigComplete += (string.IsNullOrEmpty(Comments) ? "" : (string.IsNullOrEmpty(sigComplete) ? "" : "   ") + Comments);
                        sigComplete += (LastDose.HasValue
                                            ? (string.IsNullOrEmpty(sigComplete) ? "" : "\n") + "Last Dose Taken: " +
                                              LastDose.Value.ToString("dd-MMM-yyyy HH:mm")
                                            : "");
                        if (HomeMedicationLocation != null)
                            sigComplete = sigComplete + (string.IsNullOrEmpty(sigComplete) ? "" : "\n") + "Medication Location: " + HomeMedicationLocation.Str;
                        if (HomeMedicationListSource != null)
                            sigComplete = sigComplete + (string.IsNullOrEmpty(sigComplete) ? "" : "\n") + "Home Medication Source: " + HomeMedicationListSource.Str;
                        if (!string.IsNullOrEmpty(Reason))
                            sigComplete = sigComplete + (string.IsNullOrEmpty(sigComplete) ? "" : " ") + "Reason for Medication: " + Reason;
                    }
                    break;
                case OrderType.Outpatient:
                {
                    // For example, Quantity 30, DaysSupply 30, Refills 3, chronic true and DAW
                    // false give "Quantity: 30 Days: 30 Refills: 3 Chronic Med: YES Dispense as
                    // Written: NO". Indication follows on the same line.
                    sigComplete = sigComplete + (string.IsNullOrEmpty(sigComplete) ? "" : "\n") +
                                          string.Format(
                                              "Quantity: {0} Days: {1} Refills: {2} Chronic Med: {3} Dispense as Written: {4}",
                                              Quantity, DaysSupply, Refills, IsChronicMedication ? "YES" : "NO",
                                              DispenseAsWritten ? "YES" : "NO");
                    if (ClinicalIndicator != null)
                        sigComplete = sigComplete + (string.IsNullOrEmpty(sigComplete) ? "" : " ") +
                                          "Indication: " + ClinicalIndicator.NarrativeText;
                    // Only pharmacy orders get a date written. With a non-empty OrderId the date
                    // comes from FetchDataElement trimmed with Piece; if that yields nothing, or
                    // OrderId is empty, today's date from VCInit.FMToday is used.
                    if (HasPharmacy())
                    {
                            if (!string.IsNullOrEmpty(OrderId))
                            {
                                var rpcCalls = MedsRpcCalls.Get();
                                orderDate = rpcCalls.FetchDataElement(Utility.StrToIntDef(OrderId, 0), 100, "4", "IE");
                                orderDate = orderDate.Piece(".");
                            }
                                
                            if (!string.IsNullOrEmpty(orderDate))
                                orderDate = "Date Written: " + DateFunctions.DefaultDateFormat(DateFunctions.FMDateStrToFMDate(orderDate));
                            else
                                orderDate = "Date Written: " + DateFunctions.DefaultDateFormat(VCInit.FMToday());
                        pharmacyName = "Pharmacy: " + Pharmacy.DisplayText;
                    }
                    if (!string.IsNullOrEmpty(pharmacyName))
                        sigComplete = sigComplete + (string.IsNullOrEmpty(sigComplete) ? "" : "\n") + pharmacyName;
                    if (!string.IsNullOrEmpty(NotesToPharmacist))
                        sigComplete = sigComplete + (string.IsNullOrEmpty(sigComplete) ? "" : "\n") +
                                          "Notes to Pharmacist: " + NotesToPharmacist;
                    }
                    // orderDate can be non-empty only after the HasPharmacy branch, so the date
                    // appears only for pharmacy orders. It is added after any notes to the
                    // pharmacist, on the same line.
                    if (!string.IsNullOrEmpty(orderDate))
                    {
                        sigComplete = sigComplete + (string.IsNullOrEmpty(sigComplete) ? "" : " ") + orderDate;
                    }
                    break;
                case OrderType.IV:
                    break;
                case OrderType.Inpatient:
                    break;
            }
            SIGComplete = sigComplete;
        }

        /// <summary>
        /// Wraps this same instance rather than a copy, so edits made through the view model reach
        /// this model.
        /// </summary>
        public ReconciledMedicationsViewModel ToReconciledMedicationsViewModel()
        {
            var ret = new ReconciledMedicationsViewModel
            {
                Medication = this,
                Status = Status
            };
            return ret;
        }

        /// <summary>
        /// A null Name stays null. Reading Route can add an empty first step to ComplexSteps.
        /// </summary>
        public RPMSMedViewModel ToRpmsMedViewModel()
        {
            var ret = new RPMSMedViewModel
            {
                Medication = this,
                MedicationName = Name?.ToUpper(),
                Status = Status,
                RxNormCode = RxNorm,
                Route = Route
            };
            return ret;
        }

        /// <summary>
        /// Writes the backing field and raises the same notification that the DaysSupply setter
        /// raises.
        /// </summary>
        public void SetDaysSupply(int value)
        {
            _daysSupply = value;
            NotifyPropertyChanged("DaysSupply");
        }

        /// <summary>
        /// Writes the backing field and raises the same notification that the Quantity setter
        /// raises.
        /// </summary>
        public void SetQuantity(int value)
        {
            _quantity = value;
            NotifyPropertyChanged("Quantity");
        }
    }

    /// <summary>
    /// One dosing step of an order. Any of its reference fields may be null; UpdateSIGCalculated
    /// skips null Dose, Route and Schedule.
    /// </summary>
    public class ComplexMedStep
    {
        public Dose Dose;
        public Duration Duration;
        public MedicationRoute Route;
        public Schedule Schedule;
        public bool IsPRN;
        public string Conjunction;
    }

    public class MedicationRoute
    {
        public string Ien { get; set; }

        public string Name { get; set; }

        public string Abbreviation { get; set; }

        public string Expansion { get; set; }

        /// <summary>
        /// Private and static, so only Get reads or writes it, and all instances share it for the
        /// process's lifetime. Entries are added but never removed here.
        /// </summary>
        private static readonly Dictionary<string, MedicationRoute> Cache =
            new Dictionary<string, MedicationRoute>();

        public override string ToString()
        {
            return Name ?? base.ToString();
        }

        public static MedicationRoute Get(string[] parts)
        {
            MedicationRoute route;
            // parts[0] is the key. A cache hit needs only that element, but a miss also reads
            // parts[1], so the array must then hold at least two entries.
            var ien = parts[0];

            // This returns a route already in the cache for the same ien; a new route is added to
            // the cache.
            if (Cache.ContainsKey(ien))
            {
                route = Cache[ien];
            }
            else
            {
                // On a hit, the cached route is returned unchanged, whatever the new parts hold.
                // For example, Get(["1","ORAL"]) followed by Get(["1","PO","PO","BY MOUTH"])
                // returns the first route, whose Expansion is still null.
                route = new MedicationRoute
                {
                    Ien = ien,
                    Name = parts[1],
                    Abbreviation = parts.Length > 2 ? parts[2] : null,
                    Expansion = parts.Length > 3 ? parts[3] : null,
                };
                Cache[ien] = route;
            }

            return route;
        }
    }
}
