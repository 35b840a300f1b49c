/*
 * Holds one medication order as a bindable model and turns its fields into instruction text. Every
 * setter raises a change notification, and Dosage, Route, Schedule and IsPRN read and write the
 * first entry of ComplexSteps, which is created on first access. UpdateSIGs first rebuilds
 * SIGCalculated from the steps, the verb and some per-type extras, then SIGComplete, which puts
 * the medication name in front and appends order-type details such as quantity, pharmacy and
 * notes. Some setters also call services: OrderType derives DialogDefinition, and
 * ClinicalIndicator or OrderableItem refresh NadeanNumber.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using sydeLor.Service;
using sydeLor.Service.Medications;
using sydeLor.ViewModel;
using sydeLor.ViewModel.Medications;
using MSC.VC.Common;
using NORVOTRO.Model;
using CDACommon.VueCentric;

#endregion

namespace sydeLor.Model.Medications
{
    /// <summary>
    /// Derives from DetailViewModel and supplies that base class with its row details through
    /// GetRowDetailMap.
    /// </summary>
    public class MedicationModel : DetailViewModel
    {
        /// <summary>
        /// Value type held in the public HasMaxData field. The constructor starts it with
        /// CaptureMaxData false, MaxQuantity 0, MaxRefills 15 and MaxSupply 0.
        /// </summary>
        public struct DrugHasMaxData
        {
            public bool CaptureMaxData;

            public double MaxQuantity;

            public int MaxRefills;

            public int MaxSupply;
        }

        /// <summary>
        /// This is a field, not a property, so Clone does not copy it and a clone gets its own new
        /// list.
        /// </summary>
        public readonly ResponseList Responses = new ResponseList();

        /// <summary>
        /// A plain field, so setting it raises no change notification and Clone leaves it unset.
        /// Both conversion methods pass it on to their view models.
        /// </summary>
        public string Status;

        private string _comments = "";

        public bool AltChecked
        {
            get
            {
                return _altChecked;
            }
            set
            {
                _altChecked = value;
                NotifyPropertyChanged("AltChecked");
            }
        }

        public ClinicalIndicator ClinicalIndicator
        {
            get
            {
                return _clinicalIndicator;
            }
            set
            {
                _clinicalIndicator = value;
                NotifyPropertyChanged("ClinicalIndicator");
                // The number needs both the orderable item and the clinical indicator, so the
                // OrderableItem setter makes the same call. Whichever of the two is set last gives
                // the final result.
                UpdateNadeanNumber();
            }
        }

        public bool ClinicalIndicatorRequired
        {
            get
            {
                return _clinicalIndicatorRequired;
            }
            set
            {
                _clinicalIndicatorRequired = value;
                NotifyPropertyChanged("ClinicalIndicatorRequired");
            }
        }

        public string Comments
        {
            get
            {
                return _comments;
            }
            set
            {
                _comments = value;
                NotifyPropertyChanged("Comments");
            }
        }

        /// <summary>
        /// The setter is private, so only the constructor and GetFirstComplexStep assign the
        /// collection, and Clone does not copy the steps.
        /// </summary>
        public ObservableCollection<ComplexMedStep> ComplexSteps { get; private set; }

        public int DaysSupply
        {
            get
            {
                return _daysSupply;
            }
            set
            {
                _daysSupply = value;
                NotifyPropertyChanged("DaysSupply");
            }
        }

        public string DEA { get; set; }

        public NullSafeLookup DetailsLookup { get; set; }

        /// <summary>
        /// The OrderType setter assigns this; it starts with the dialog of the default NonVA
        /// order type, as _orderType does.
        /// </summary>
        public string DialogDefinition { get; private set; } = MedsOrderValidation.DialogIDFromOrderType(OrderType.NonVA);

        public bool DispenseAsWritten
        {
            get
            {
                return _dispenseAsWritten;
            }
            set
            {
                _dispenseAsWritten = value;
                NotifyPropertyChanged("DispenseAsWritten");
            }
        }

        /// <summary>
        /// Uses the Dose of the first complex step. Even a read adds an empty step when
        /// ComplexSteps is empty, and UpdateSIGCalculated then writes a line for that step.
        /// </summary>
        public Dose Dosage
        {
            get
            {
                return GetFirstComplexStep().Dose;
            }
            set
            {
                GetFirstComplexStep().Dose = value;
                NotifyPropertyChanged("Dosage");
            }
        }

        public StringId Drug
        {
            get
            {
                return _drug;
            }
            private set
            {
                _drug = value;
                NotifyPropertyChanged("Drug");
            }
        }

        private StringId _drug = new StringId();

        public DateTime EarliestDate
        {
            get
            {
                return _earliestDate;
            }
            set
            {
                _earliestDate = value;
                NotifyPropertyChanged("EarliestDate");
            }
        }

        public DateTime EarliestDate_Max
        {
            get
            {
                return _earliestDate_Max;
            }
            set
            {
                _earliestDate_Max = value;
                NotifyPropertyChanged("EarliestDate_Max");
            }
        }

        public DateTime EarliestDate_Min
        {
            get
            {
                return _earliestDate_Min;
            }
            set
            {
                _earliestDate_Min = value;
                NotifyPropertyChanged("EarliestDate_Min");
            }
        }

        public bool EarliestDateRequired
        {
            get
            {
                return _requireEarliestDate;
            }
            set
            {
                _requireEarliestDate = value;
                NotifyPropertyChanged("EarliestDateRequired");
            }
        }

        public bool EarliestDateVisible
        {
            get
            {
                return _earliestDateVisible;
            }
            set
            {
                _earliestDateVisible = value;
                NotifyPropertyChanged("EarliestDateVisible");
            }
        }

        public string ExternalPharmacy { get; set; }

        public ObservableCollection<StringId> HomeMedicationExplainations { get; set; }

        public StringId HomeMedicationListSource
        {
            get
            {
                return _homeMedicationListSource;
            }
            set
            {
                _homeMedicationListSource = value;
                NotifyPropertyChanged("HomeMedicationListSource");
            }
        }

        public StringId HomeMedicationLocation
        {
            get
            {
                return _homeMedicationLocation;
            }
            set
            {
                _homeMedicationLocation = value;
                NotifyPropertyChanged("HomeMedicationLocation");
            }
        }

        /// <summary>
        /// A public field of a struct type, which is what lets MaxDaysSupply assign
        /// HasMaxData.MaxSupply in place. Clone copies only MaxSupply, through MaxDaysSupply, and
        /// not the other members.
        /// </summary>
        public DrugHasMaxData HasMaxData;

        public string Ien { get; set; }

        public string InpatientClozapineText { get; set; }

        public bool IsChronicMedication
        {
            get
            {
                return _isChronicMedication;
            }
            set
            {
                _isChronicMedication = value;
                NotifyPropertyChanged("IsChronicMedication");
            }
        }

        public bool IsClozapineOrder
        {
            get
            {
                return _isClozapineOrder;
            }
            set
            {
                _isClozapineOrder = value;
                NotifyPropertyChanged("IsClozapineOrder");
            }
        }

        public bool IsComplexMedication
        {
            get
            {
                return _isComplexMedication;
            }
            set
            {
                _isComplexMedication = value;
                NotifyPropertyChanged("IsComplexMedication");
            }
        }

        public bool? IsDischargeMedication
        {
            get
            {
                return _isDischargeMedication;
            }
            set
            {
                _isDischargeMedication = value;
                NotifyPropertyChanged("IsDischargeMedication");
            }
        }

        /// <summary>
        /// Like Dosage, this reads or writes the first complex step and creates that step when none
        /// exists.
        /// </summary>
        public bool IsPRN
        {
            get
            {
                return GetFirstComplexStep().IsPRN;
            }
            set
            {
                GetFirstComplexStep().IsPRN = value;
                NotifyPropertyChanged("IsPRN");
            }
        }

        public DateTime IssueDate { get; set; }

        public DateTime? LastDose
        {
            get
            {
                return _lastDose;
            }
            set
            {
                _lastDose = value;
                NotifyPropertyChanged("LastDose");
            }
        }

        public DateTime LastFill { get; set; }

        public StringId Location { get; set; }

        public int MaxDaysSupply
        {
            get
            {
                return HasMaxData.MaxSupply;
            }
            set
            {
                HasMaxData.MaxSupply = value;
                NotifyPropertyChanged("MaxDaysSupply");
            }
        }

        /// <summary>
        /// Starts at 15 through _maxRefills, separately from HasMaxData.MaxRefills.
        /// </summary>
        public int MaxRefills
        {
            get
            {
                return _maxRefills;
            }
            set
            {
                _maxRefills = value;
                NotifyPropertyChanged("MaxRefills");
                // Lowering the limit pulls Refills down to it. For example, Refills 11 with
                // MaxRefills set to 5 becomes 5. Raising the limit leaves Refills unchanged.
                if (Refills > _maxRefills) Refills = _maxRefills;
            }
        }

        /// <summary>
        /// Only UpdateNadeanNumber assigns this.
        /// </summary>
        public string NadeanNumber { get; private set; }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                NotifyPropertyChanged("Name");
            }
        }

        public string NDC { get; set; }

        public string NotesToPharmacist
        {
            get
            {
                return _notesToPharmacist;
            }
            set
            {
                _notesToPharmacist = value;
                NotifyPropertyChanged("NotesToPharmacist");
            }
        }

        public StringId OrderableItem
        {
            get
            {
                return _orderableItem;
            }
            set
            {
                _orderableItem = value;
                NotifyPropertyChanged("OrderableItem");
                UpdateNadeanNumber();
            }
        }

        public string OrderAction { get; set; }

        public string OrderGroupMnemonicOverride { get; set; }

        public string OrderGroupName { get; set; }

        public string OrderId { get; set; }

        public OrderType OrderType
        {
            get
            {
                return _orderType;
            }
            set
            {
                _orderType = value;
                // Each order type maps to a dialog id through MedsOrderValidation. Both properties
                // are announced so that bindings on either one refresh.
                DialogDefinition = MedsOrderValidation.DialogIDFromOrderType(_orderType);
                NotifyPropertyChanged("OrderType");
                NotifyPropertyChanged("DialogDefinition");
            }
        }

        public string OrderTypeStr { get; set; }

        public string PatientInstructions
        {
            get
            {
                return _patientInstructions;
            }
            set
            {
                _patientInstructions = value;
                NotifyPropertyChanged("PatientInstructions");
            }
        }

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

        public string PharmId { get; set; }

        public PickupRouting PickupRouting
        {
            get
            {
                return _pickupRouting;
            }
            set
            {
                _pickupRouting = value;
                NotifyPropertyChanged("PickupRouting");
            }
        }

        public StringId Priority { get; set; }

        public string Process { get; set; }

        public StringId Provider { get; set; }

        public double Quantity
        {
            get
            {
                return _quantity;
            }
            set
            {
                _quantity = value;
                NotifyPropertyChanged("Quantity");
                // Quantity and QuantityText keep each other in step, and _settingQuantityManually
                // stops the two setters from calling each other without end. Setting 1.23456 here
                // gives the text "1.235", because the format "0.###" keeps at most three decimals.
                if (!_settingQuantityManually)
                {
                    _settingQuantityManually = true;
                    QuantityText = value.ToString("0.###");
                    _settingQuantityManually = false;
                }
            }
        }

        public string QuantityText
        {
            get
            {
                return _quantityText;
            }
            set
            {
                _quantityText = value;
                NotifyPropertyChanged("QuantityText");
                // When the text was written by the Quantity setter, the work is done. Text such as
                // "2.50" sets Quantity to 2.5 while the text stays "2.50". Text that
                // double.TryParse rejects under the current culture leaves Quantity as it was.
                if (_settingQuantityManually) return;
                var newQuantity = 0.0;
                if (double.TryParse(value, out newQuantity))
                {
                    _settingQuantityManually = true;
                    Quantity = newQuantity;
                    _settingQuantityManually = false;
                }
            }
        }

        public string RawMedId { get; set; }

        private string _reason = "";

        public string Reason
        {
            get
            {
                return _reason;
            }
            set
            {
                _reason = value;
                NotifyPropertyChanged("Reason");
            }
        }

        public int Refills
        {
            get
            {
                return _refills;
            }
            set
            {
                _refills = value;
                NotifyPropertyChanged("Refills");
            }
        }

        /// <summary>
        /// Like Dosage, this reads or writes the first complex step and creates that step when none
        /// exists.
        /// </summary>
        public MedicationRoute Route
        {
            get
            {
                return GetFirstComplexStep().Route;
            }
            set
            {
                GetFirstComplexStep().Route = value;
                NotifyPropertyChanged("Route");
            }
        }

        public string RxNorm { get; set; }

        public string RxNum { get; set; }

        public Schedule Schedule
        {
            get
            {
                return GetFirstComplexStep().Schedule;
            }
            set
            {
                GetFirstComplexStep().Schedule = value;
                NotifyPropertyChanged("Schedule");
            }
        }

        public string SIG
        {
            get
            {
                return _sig;
            }
            set
            {
                _sig = value;
                NotifyPropertyChanged("SIG");
            }
        }

        /// <summary>
        /// Only UpdateSIGCalculated assigns this. It changes only when UpdateSIGs runs, not when
        /// the dose, route or schedule change.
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
        /// Only UpdateSIGComplete assigns this, through GetSIGComplete, so it is as current as the
        /// last call to UpdateSIGs.
        /// </summary>
        public string SIGComplete
        {
            get
            {
                return _sigComplete;
            }
            private set
            {
                _sigComplete = value;
                NotifyPropertyChanged("SIGComplete");
            }
        }

        private string _sigCalculated = "";

        private string _sigComplete = "";

        public string Site { get; set; }

        public SourceMedicationViewModel SourceViewModel { get; set; }

        public DateTime? StartDate
        {
            get
            {
                return _startDate;
            }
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
            get
            {
                return _verb;
            }
            set
            {
                _verb = value;
                NotifyPropertyChanged("Verb");
            }
        }

        private string _verb = "";

        /// <summary>
        /// Every new instance, every clone included, fetches its own explanation list through
        /// MedsRpcCalls.GetOtcStatements.
        /// </summary>
        public MedicationModel()
        {
            ComplexSteps = new ObservableCollection<ComplexMedStep>();
            HomeMedicationExplainations = MedsRpcCalls.GetOtcStatements();
            HasMaxData.CaptureMaxData = false;
            HasMaxData.MaxQuantity = 0;
            HasMaxData.MaxRefills = 15;
            HasMaxData.MaxSupply = 0;
        }

        /// <summary>
        /// Fills only the name, the sig, RxNorm from the source's Code, and a reference to the
        /// source view model. Every other member keeps its constructor default.
        /// </summary>
        public static MedicationModel FromCdaMedViewModel(SourceMedicationViewModel medVm)
        {
            var model = new MedicationModel
                        {
                            Name = medVm.Medication,
                            SIG = medVm.Sig,
                            SourceViewModel = medVm,
                            RxNorm = medVm.Code
                        };

            return model;
        }

        /// <summary>
        /// Copies every property that has a public setter, by reflection, in the order
        /// GetProperties returns them, which is not guaranteed. Values are copied as references, so
        /// the clone shares objects such as HomeMedicationExplainations and the Dose, Route and
        /// Schedule of the first step. The setters run with their side effects, so OrderableItem
        /// and ClinicalIndicator trigger the NadeanNumber service call. Fields are not copied, and
        /// neither are properties with private setters such as ComplexSteps, Drug, SIGCalculated
        /// and SIGComplete.
        /// </summary>
        public MedicationModel Clone()
        {
            var tmp = new MedicationModel();
            var type = typeof (MedicationModel);
            var properties = type.GetProperties();

            foreach (var prop in properties)
            {
                var setMethod = prop.GetSetMethod();
                if (setMethod != null) setMethod.Invoke(tmp, new[] {prop.GetValue(this, null)});
            }
            return tmp;
        }

        /// <summary>
        /// Keeps the caller's dictionary itself, not a copy, so later changes to it show through
        /// GetRowDetailMap.
        /// </summary>
        public void PopulateRowDetails(Dictionary<string, string> detailValueLookup) { _rowDetailLookup = detailValueLookup; _raiseDetailTextChanged(); }

        private bool _altChecked;
        private ClinicalIndicator _clinicalIndicator;
        private bool _clinicalIndicatorRequired;
        private int _daysSupply;
        private bool _dispenseAsWritten;
        private DateTime _earliestDate;
        private DateTime _earliestDate_Max;
        private DateTime _earliestDate_Min;
        private bool _earliestDateVisible;
        private StringId _homeMedicationListSource;
        private StringId _homeMedicationLocation;
        private bool _isChronicMedication;
        private bool _isClozapineOrder;
        private bool _isComplexMedication;
        private bool? _isDischargeMedication;
        private DateTime? _lastDose;
        private string _name;
        private StringId _orderableItem;
        private PharmacyViewModel _pharmacy;
        private PickupRouting _pickupRouting;
        private double _quantity;
        private string _quantityText;
        private int _refills;
        private bool _requireEarliestDate;
        private Dictionary<string, string> _rowDetailLookup;
        private bool _settingQuantityManually;
        private int _maxRefills = 15;
        private string _notesToPharmacist = "";
        private string _sig;
        private DateTime? _startDate;

        private OrderType _orderType = OrderType.NonVA;
        private string _patientInstructions = "";

        public ViewModel.Medications.ReconciledMedicationsViewModel ToReconciledMedicationsViewModel()
        {
            // The view model gets this model itself, not a copy.
            var vm = new ReconciledMedicationsViewModel { Medication = this, Status = this.Status };

            return vm;
        }

        /// <summary>
        /// Reading Route here adds an empty first step when ComplexSteps is empty, the same way
        /// Dosage does.
        /// </summary>
        public ViewModel.Medications.RPMSMedViewModel ToRpmsMedViewModel()
        {
            var vm = new RPMSMedViewModel
                     {
                         Medication = this,
                         MedicationName = this.Name?.ToUpper(),
                         Status = this.Status,
                         Code = this.RxNorm,
                         Route = this.Route
                     };

            return vm;
        }

        public override string ToString()
        {
            // Falls back to the type name from object.ToString when Name is null.
            return Name ?? base.ToString();
        }

        /// <summary>
        /// Builds on the already computed SIGCalculated, so UpdateSIGCalculated must run first, as
        /// it does in UpdateSIGs. Most parts are joined with separator. A few are joined with one
        /// space or three spaces instead, and nothing is added before the first non-empty part.
        /// </summary>
        public string GetSIGComplete(string separator = "\n")
        {
            var issueDate = "";
            var medOrderName = Name;
            var pharmacyText = "";


            // Priority of names: DoseDefaults.MedicationName wins, then OrderableItem.Str, then
            // Name. If the chosen text is null or empty, Name is used. For example,
            // OrderableItem.Str "ASPIRIN" with no dose default gives "ASPIRIN". Reading Dosage
            // also creates the first step when none exists.
            if (OrderableItem != null) medOrderName = OrderableItem.Str;
            if (!string.IsNullOrEmpty(Dosage?.DoseDefaults?.MedicationName)) medOrderName = Dosage.DoseDefaults.MedicationName;
            var medOrderPlusSig = string.IsNullOrEmpty(medOrderName) ? Name : medOrderName;

            // The separator is added whenever a name is present, even if SIGCalculated is empty.
            medOrderPlusSig += (string.IsNullOrEmpty(medOrderPlusSig) ? "" : separator) + SIGCalculated;

            switch (OrderType)
            {
                case OrderType.NonVA:
                    // Each selected explanation becomes its own line. Comments follow on the same
                    // line after three spaces, last dose, location and source each start after
                    // separator, and Reason is appended after one space.
                    foreach (var explaination in HomeMedicationExplainations)
                        if (explaination.IsSelected) medOrderPlusSig += (string.IsNullOrEmpty(medOrderPlusSig) ? "" : separator) + explaination.Str;

                    medOrderPlusSig += string.IsNullOrEmpty(Comments) ? "" : (string.IsNullOrEmpty(medOrderPlusSig) ? "" : "   ") + Comments;
                    medOrderPlusSig += LastDose.HasValue ? (string.IsNullOrEmpty(medOrderPlusSig) ? "" : separator) + "Last Dose Taken: " + LastDose.Value.ToString("dd-MMM-yyyy HH:mm") : "";
                    if (HomeMedicationLocation != null) medOrderPlusSig += (string.IsNullOrEmpty(medOrderPlusSig) ? "" : separator) + "Medication Location: " + HomeMedicationLocation.Str;
                    if (HomeMedicationListSource != null) medOrderPlusSig += (string.IsNullOrEmpty(medOrderPlusSig) ? "" : separator) + "Home Medication Source: " + HomeMedicationListSource.Str;
                    if (!string.IsNullOrEmpty(Reason)) medOrderPlusSig += (string.IsNullOrEmpty(medOrderPlusSig) ? "" : " ") + "Reason for Medication: " + Reason;
                    break;

                case OrderType.Outpatient:
                    // All quantity details go on one line joined by single spaces, for example
                    // "Quantity: 30 Days Supply: 30 Refills:  2 Chronic Medication: NO Dispense as
                    // Written: NO". The earliest fill date is inserted only when
                    // EarliestDateVisible is true.
                    medOrderPlusSig += (string.IsNullOrEmpty(medOrderPlusSig) ? "" : separator)
                                       + string.Format("Quantity: " + QuantityText + " "
                                                       + string.Format("Days Supply: {0} ", DaysSupply)
                                                       + string.Format("Refills:  {0} ", Refills)
                                                       + "Chronic Medication: " + (IsChronicMedication ? "YES" : "NO") + " "
                                                       + (EarliestDateVisible ? "Earliest Fill Date: " + EarliestDate.ToShortDateString() + " " : "")
                                                       + "Dispense as Written: " + (DispenseAsWritten ? "YES" : "NO")
                        );

                    if (ClinicalIndicator != null) medOrderPlusSig += (string.IsNullOrEmpty(medOrderPlusSig) ? "" : " ") + "Indication: " + ClinicalIndicator.NarrativeText;

                    // The pharmacy line and the written date appear only when HasPharmacy is true.
                    // The date is fetched as a data element for OrderId, read as 0 when it is not
                    // an integer, and only the text before the first "." is kept. When no date
                    // comes back, or OrderId is empty, today's date from Context.FMToday is used.
                    if (HasPharmacy())
                    {
                        if (!string.IsNullOrEmpty(OrderId))
                        {
                            issueDate = MedsRpcCalls.FetchDataElement(Utility.StrToIntDef(OrderId, 0), 100, "4", "IE");
                            issueDate = issueDate.Piece(".");
                        }

                        if (!string.IsNullOrEmpty(issueDate)) issueDate = "Date Written: " + DateFunctions.DefaultDateFormat(DateFunctions.FMDateStrToFMDate(issueDate));
                        else issueDate = "Date Written: " + DateFunctions.DefaultDateFormat(Context.FMToday);

                        pharmacyText = "Pharmacy: " + Pharmacy.DisplayText;
                    }

                    if (!string.IsNullOrEmpty(pharmacyText)) medOrderPlusSig += (string.IsNullOrEmpty(medOrderPlusSig) ? "" : separator) + pharmacyText;
                    if (!string.IsNullOrEmpty(NotesToPharmacist)) medOrderPlusSig += (string.IsNullOrEmpty(medOrderPlusSig) ? "" : separator) + "Notes to Pharmacist: " + NotesToPharmacist;
                    // Joined with one space, so the written date ends the pharmacy or notes line
                    // instead of starting a new one.
                    if (!string.IsNullOrEmpty(issueDate)) medOrderPlusSig += (string.IsNullOrEmpty(medOrderPlusSig) ? "" : " ") + issueDate;
                    break;
                // IV and Inpatient orders get only the name and SIGCalculated.
                case OrderType.IV:
                    break;
                case OrderType.Inpatient:
                    break;
            }

            return medOrderPlusSig;
        }

        /// <summary>
        /// True only when PickupRouting exists with Code "E" and a Pharmacy is set. GetSIGComplete
        /// checks this before it reads Pharmacy.DisplayText.
        /// </summary>
        public bool HasPharmacy()
        { return PickupRouting != null && (PickupRouting.Code == "E" && Pharmacy != null); }

        /// <summary>
        /// Order matters here: SIGComplete embeds SIGCalculated, so SIGComplete must be rebuilt
        /// second.
        /// </summary>
        public void UpdateSIGs()
        {
            UpdateSIGCalculated();
            UpdateSIGComplete();
        }


        /// <summary>
        /// Returns a new empty dictionary until PopulateRowDetails has supplied one, so callers
        /// never get null.
        /// </summary>
        protected override Dictionary<string, string> GetRowDetailMap() { return _rowDetailLookup ?? new Dictionary<string, string>(); }

        /// <summary>
        /// Makes sure a first step exists and creates one on demand, so the step-backed properties
        /// always have a step to read or write.
        /// </summary>
        private ComplexMedStep GetFirstComplexStep()
        {
            if (ComplexSteps == null) ComplexSteps = new ObservableCollection<ComplexMedStep>();
            if (ComplexSteps.Count == 0) ComplexSteps.Add(new ComplexMedStep());
            return ComplexSteps[0];
        }

        /// <summary>
        /// The number stays empty unless OrderableItem is set with an IEN that parses as an int and
        /// ClinicalIndicator has a non-empty SNOMEDCode. Otherwise MedsRpcCalls is asked for it,
        /// with the current encounter's provider. For example, IEN "abc" gives an empty number and
        /// makes no service call.
        /// </summary>
        private void UpdateNadeanNumber()
        {
            int ien;
            if (OrderableItem == null || string.IsNullOrEmpty(ClinicalIndicator?.SNOMEDCode) || !int.TryParse(OrderableItem.SIEN, out ien)) NadeanNumber = string.Empty;
            else NadeanNumber = MedsRpcCalls.GetNadeanNumber(ien, ClinicalIndicator.SNOMEDCode, Context.Encounter.Provider);
        }

        /// <summary>
        /// Writes one line per complex step: the previous step's conjunction, then Verb, the dose,
        /// the route expansion, the schedule expansion and, when there is more than one step, the
        /// step's duration. For example, Verb "TAKE" and a first step with dose name "1 TABLET"
        /// (UnitsPerDose 0), route "BY MOUTH", schedule "DAILY", duration 7 days and conjunction
        /// "THEN" give "TAKE 1 TABLET BY MOUTH DAILY for 7 DAYS", and the second step's line
        /// starts with "THEN TAKE".
        /// </summary>
        private void UpdateSIGCalculated()
        {
            var result = "";
            var prevConj = "";
            foreach (var step in ComplexSteps)
            {
                var dose = " ";
                var route = "";
                var schedule = "";
                var duration = "";
                if (step.Dose != null)
                {
                    // With zero units per dose, the dose name is used. Otherwise DecimalToWords is
                    // tried: when it returns just the number's own string, the dose name is kept,
                    // and otherwise the words are followed by the dose noun.
                    if (step.Dose.UnitsPerDose == 0) dose += step.Dose.Name?.Trim();
                    else
                    {
                        var unitDoseAsText = MedsOrderValidation.DecimalToWords(step.Dose.UnitsPerDose);
                        if (unitDoseAsText.Equals(step.Dose.UnitsPerDose.ToString())) dose += step.Dose.Name.Trim();
                        else dose += (unitDoseAsText + " " + step.Dose.Noun).Trim();
                    }
                }
                if (step.Route != null) route = " " + step.Route.Expansion;
                if (step.Schedule != null) schedule = " " + step.Schedule.Expansion;
                if (step.Duration != null && ComplexSteps.Count > 1) duration = $" for {step.Duration.Amount} {(string.IsNullOrEmpty(step.Duration.Units) ? "" : step.Duration.Units).ToUpper()}";
                result += (string.IsNullOrEmpty(result) ? "" : "\n") + (string.IsNullOrEmpty(prevConj) ? "" : prevConj + " ") + Verb + dose + route + schedule + duration;
                // The conjunction is carried forward to prefix the next step's line, so the last
                // step's conjunction is never used.
                prevConj = step.Conjunction;
            }

            // Adds a tail to the last line, after one space: NonVA adds the start date and
            // Outpatient adds the patient instructions.
            switch (OrderType)
            {
                case OrderType.NonVA:
                    var sTS = StartDate.HasValue ? "Start Date: " + StartDate.Value.ToString("dd-MMM-yyyy") : "";
                    result += string.IsNullOrEmpty(sTS) ? "" : (string.IsNullOrEmpty(result) ? "" : " ") + sTS;
                    break;
                case OrderType.Outpatient:
                    result += string.IsNullOrEmpty(PatientInstructions) ? "" : (string.IsNullOrEmpty(result) ? "" : " ") + PatientInstructions;
                    break;
                case OrderType.IV:
                    break;
                case OrderType.Inpatient:
                    break;
            }

            SIGCalculated = result;
        }

        private void UpdateSIGComplete() { SIGComplete = GetSIGComplete(); }
    }
}
