/*
 * Holds one problem as a bindable view model whose setters raise change notifications, and
 * converts it to and from caret-delimited server rows. FromRecords reads rows in order: each "P"
 * row starts a new problem, and the typed rows after it (qualifiers, comments, injury, fracture,
 * plans, instructions, treatments, services, referrals, education) attach to that current problem.
 * "~t" rows add text lines to the item opened most recently. FromStubData builds light records
 * from short rows, and PopulateCVGs refills the plan and instruction lists of an existing record
 * from the same kinds of row. ToRecords goes the other way, writing a P row, an optional asthma
 * row and one row per qualifier.
 */
using NORVOTRO.Base;
using NORVOTRO.Model.Repository;
using NORVOTRO.Util;
using MSC.VC.Common;
using CDACommon.Service.Message;
using static CDACommon.VueCentric.Context;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace NORVOTRO.Model
{
    /// <summary>
    /// Derived properties such as CombinedICD, NeedsLaterality and HasFractureHealings have no
    /// backing field and are recomputed on every read. For that reason, the setters of the values
    /// they depend on also raise the derived property's name, so bindings read it again.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class ProblemRecord : BaseViewModel
    {
        #region Ien_Record_Formats
        /// <summary>
        /// Piece positions in the caret-delimited server rows, grouped by the record type held in
        /// piece 1 (A, C, E, F, G, H, I, N, P, P1, Q, R, S, T, and the "~t" text rows). Positions
        /// are 1-based as passed to Piece, which is why every group starts at 2, just after the
        /// type.
        /// </summary>
        private const Int16 A_CLASSIFICATION = 2;
        private const Int16 A_CONTROL = 3;
        private const Int16 A_V_ASTHMA_IEN = 4;

        /// <summary>
        /// LoadPlanningInstructionRecord also reads goal ("G") rows through these C_ positions in
        /// PopulateCVGs. That works because they hold the same numbers, 2 through 7, as the G_
        /// positions below.
        /// </summary>
        private const Int16 C_C_PLAN_IEN = 2;
        private const Int16 C_PROB_IEN = 3;
        private const Int16 C_AUTHOR = 4;
        private const Int16 C_DATE_ENTERED = 5;
        private const Int16 C_STATUS = 6;
        private const Int16 C_SIGNED_DATE = 7;

        private const Int16 E_TOPIC = 2;
        private const Int16 E_DATE = 3;
        private const Int16 E_PROVIDER_IEN = 4;
        private const Int16 E_PROVIDER_NAME = 5;

        private const Int16 F_SUMMARY = 2;
        private const Int16 F_DETAILS = 3;

        private const Int16 G_C_PLAN_IEN = 2;
        private const Int16 G_PROB_IEN = 3;
        private const Int16 G_AUTHOR = 4;
        private const Int16 G_DATE_ENTERED = 5;
        private const Int16 G_STATUS = 6;
        private const Int16 G_SIGNED_DATE = 7;

        private const Int16 H_EPISODICITY = 2;
        private const Int16 H_ASSOCIATED_WITH = 3;
        private const Int16 H_ONSET = 4;
        private const Int16 H_CAUSE = 5;
        private const Int16 H_CODE = 6;
        private const Int16 H_PLACE = 7;
        private const Int16 H_VISIT_IEN = 8;

        /// <summary>
        /// The I_ positions serve both visit instruction ("I") rows and OB note ("O") rows, in
        /// FromRecords and in LoadVisitInstructionRecord and LoadOBNoteRecord.
        /// </summary>
        private const Int16 I_INSTR_IEN = 2;
        private const Int16 I_PROB_IEN = 3;
        private const Int16 I_VISIT_DATE = 4;
        private const Int16 I_FACILITY = 5;
        private const Int16 I_PROV_IEN = 6;
        private const Int16 I_LOCATION = 7;
        private const Int16 I_ENTERED_DATE = 8;
        private const Int16 I_VISIT_IEN = 9;
        private const Int16 I_VCAT = 10;
        private const Int16 I_LOCKED = 11;
        private const Int16 I_PROV_NAME = 12;
        private const Int16 I_SIGNED = 13;

        private const Int16 N_FACILITY_IEN = 2;
        private const Int16 N_COMMENT_IEN = 3;
        private const Int16 N_COMMENT_NUMBER = 4;
        private const Int16 N_NARRATIVE = 5;
        private const Int16 N_STATUS = 6;
        private const Int16 N_ENTERED_DATE = 7;
        private const Int16 N_ENTERED_BY = 8;

        /// <summary>
        /// Layout of the "P" row that opens each problem in FromRecords. Piece 8 carries the SNOMED
        /// description and the provider text joined by "|", and the parser splits them apart.
        /// </summary>
        private const Int16 P_PROBLEM_IEN = 2;
        private const Int16 P_SNOMED_CONCEPT_ID = 3;
        private const Int16 P_SNOMED_DESC_ID = 4;
        private const Int16 P_NUMBER_CODE = 5;
        private const Int16 P_STATUS = 6;
        private const Int16 P_ONSET_DATE = 7;
        private const Int16 P_PROV_NARRATIVE = 8;
        private const Int16 P_ICD = 9;
        private const Int16 P_PRIORITY = 10;
        private const Int16 P_CLASS = 11;
        private const Int16 P_PIP = 12;
        private const Int16 P_ADDITIONAL_ICD = 13;
        private const Int16 P_INPATIENT_DX = 14;
        private const Int16 P_VPOVIEN = 15;
        private const Int16 P_POV_EVER = 16;
        private const Int16 P_IS_ASTHMA = 17;
        private const Int16 P_NEED_AB_QUALIFIER = 18;
        private const Int16 P_LATERALITY_FLAG = 19;
        private const Int16 P_LATERALITY = 20;
        private const Int16 P_DEFAULT_STATUS = 21;
        private const Int16 P_LSTMOD = 22;
        private const Int16 P_NO_REDISCLOSE = 23;

        /// <summary>
        /// "P1" rows extend the problem opened by the preceding "P" row with inpatient frequency,
        /// the eye flag and the last hospital date.
        /// </summary>
        private const Int16 P1_PROBLEM_FREQ = 2;
        private const Int16 P1_IS_EYE_DX = 3;
        private const Int16 P1_LAST_HOSP_DATE = 4;

        private const Int16 Q_QUAL_TYPE = 2;
        private const Int16 Q_IEN = 3;
        private const Int16 Q_SNOMED_CONCEPT_ID = 4;
        private const Int16 Q_TEXT = 5;
        private const Int16 Q_WHO_ENTERED = 6;
        private const Int16 Q_DATE_ENTERED = 7;

        private const Int16 R_REFERRAL = 2;
        private const Int16 R_REFERRAL_DATE = 3;
        private const Int16 R_STATUS = 4;
        private const Int16 R_PROVIDER_IEN = 5;
        private const Int16 R_PROVIDER_NAME = 6;

        private const Int16 S_CONSULT = 2;
        private const Int16 S_CONSULT_DATE = 3;
        private const Int16 S_STATUS = 4;
        private const Int16 S_PROVIDER_IEN = 5;
        private const Int16 S_PROVIDER_NAME = 6;

        private const Int16 T_TRIEN = 2;
        private const Int16 T_SNOMED_CONCEPT_ID = 3;
        private const Int16 T_PROB_IEN = 4;
        private const Int16 T_VISIT_DATE = 5;
        private const Int16 T_FACILITY = 6;
        private const Int16 T_PROV_IEN = 7;
        private const Int16 T_LOCATION_IEN = 8;
        private const Int16 T_ENTERED_DATE = 9;
        private const Int16 T_VISIT_IEN = 10;
        private const Int16 T_VCAT = 11;
        private const Int16 T_LOCKED = 12;
        private const Int16 T_PROV_NAME = 13;
        private const Int16 T_SNOMED_DESC = 14;

        /// <summary>
        /// Shares the value 2 with other names but applies to "~t" rows: the single text line sits
        /// in piece 2, after the "~t" marker.
        /// </summary>
        private const Int16 T_INSTRUCTION_TEXT = 2;
        #endregion  

        string _additionalICD;
        AsthmaClassRecord _asthmaClassification = new AsthmaClassRecord();
        string _asthmaControl;
        string _class;
        string _comprehensionLevel;
        ProblemStatus _defaultStatus;
        int _educationDuration;
        int _frequency; // Frequency of I4 tally at inpatient dates
        /// <summary>
        /// An empty collection here means the options are not loaded yet. The FractureHealings
        /// getter may then fill it from ProblemRepos.
        /// </summary>
        ObservableCollection<HealingRecord> _fractureHealings = new ObservableCollection<HealingRecord>();
        string _icd;
        long _ien;
        bool _isAsthmaRelated;
        bool _isDBInpatientDx;
        bool _isDBPOV;
        bool _isEyeRelated;
        bool _isInitialMultipleICD;
        bool _isInpatientDx;
        bool _isPersonalHistory;
        bool _isPOV;
        /// <summary>
        /// DateTime.MinValue here means the P1 row sent "0" for the last hospital date.
        /// </summary>
        DateTime _lastInpatientVisit;
        /// <summary>
        /// SetLaterality clears all four flags before setting at most one, so after a Laterality
        /// assignment no more than one of them is true.
        /// </summary>
        bool _lateralityBilateral;
        bool _lateralityLeft;
        bool _lateralityRight;
        bool _lateralityUnspecified;
        /// <summary>
        /// Holds the laterality value as received or chosen. SetLaterality blanks it again when the
        /// value means unspecified.
        /// </summary>
        string _laterality = "";
        string _location;

        bool _noRedisclose;

        IPDate _onsetDate;
        string _originalProviderText;
        string _pip;
        bool _povEver;
        /// <summary>
        /// A non-zero value marks the problem as a purpose of visit. FromRecords derives both IsPOV
        /// and IsDBPOV from it.
        /// </summary>
        long _povien;
        /// <summary>
        /// Nullable. FromRecords stores 999 when the priority piece is blank or "0". ToRecords
        /// writes an empty piece when this is null, because a null int? formats as "".
        /// </summary>
        int? _priority;
        string _problemID; //ICDCode
        string _providerText;
        ReadinessRecord _readinessToLearn;
        bool _requireAbNorm;
        bool _requireFractureHealing;
        bool _requireLaterality;
        string _snomedConceptID;
        string _snomedDesc;
        string _snomedDescID;
        ProblemStatus _status;

        /// <summary>
        /// Set to true only by FromStubData. Records built that way carry IEN, provider text,
        /// concept ID, ICD and sometimes status and the eye flag. Their collections exist but are
        /// empty.
        /// </summary>
        public bool IsStub;

        /// <summary>
        /// Creates every collection so the parsers can call Add without null checks, then sets
        /// defaults. Laterality is assigned "" through its setter, so SetLaterality runs: a new
        /// record starts with LateralityUnspecified true and the other three side flags false.
        /// Status starts as Episodic, which is also what ToRecords writes when Status is null.
        /// </summary>
        public ProblemRecord()
        {
            Visit = new Visit();
            AsthmaClassification = new AsthmaClassRecord();
            Comments = new ObservableCollection<CommentRecord>();
            Qualifiers = new List<QualifierRecord>();
            GoalNotes = new ObservableCollection<PlanningInstruction>();
            CarePlans = new ObservableCollection<PlanningInstruction>();
            VisitInstructions = new ObservableCollection<VisitInstruction>();
            OBNotes = new ObservableCollection<VisitInstruction>();
            Treatments = new List<TreatmentRecord>();
            Services = new ObservableCollection<Service>();
            Referrals = new ObservableCollection<Referral>();
            Educations = new ObservableCollection<EducationRecord>();
            ReadinessToLearn = new ReadinessRecord();
            Status = ProblemStatus.Episodic;
            ComprehensionLevel = "";
            ProviderText = "";
            Laterality = "";
            ProviderText = "";
            AsthmaControl = "";
            ICD = "";
            SNOMEDDescID = "";
            EducationDuration = 0;
            DisplayLaterality = false;
            IsAsthmaRelated = false;
            RequireEpisodicity = false;
            RequireLaterality = false;
        }

        #region Properties

        public string AdditionalICD
        {
            get { return _additionalICD; }
            set
            {
                _additionalICD = value;
                NotifyPropertyChanged("AdditionalICD");
            }
        }

        public AsthmaClassRecord AsthmaClassification
        {
            get { return _asthmaClassification; }
            set
            {
                _asthmaClassification = value;
                NotifyPropertyChanged("AsthmaClassification");
            }
        }

        public string AsthmaControl
        {
            get { return _asthmaControl; }
            set
            {
                _asthmaControl = value;
                NotifyPropertyChanged("AsthmaControl");
            }
        }

        /// <summary>
        /// Holds only active care plans. FromRecords skips rows whose status is I, REPLACED or R,
        /// and PopulateCVGs keeps only RecStatus "A".
        /// </summary>
        public ObservableCollection<PlanningInstruction> CarePlans { get; set; }

        public string Class
        {
            get { return _class; }
            set
            {
                _class = value;
                NotifyPropertyChanged("Class");
            }
        }

        /// <summary>
        /// Calls ProblemRepos.GetCombinedICD with this record on every read and caches nothing. The
        /// ICD, SNOMEDConceptID and SNOMEDDescID setters raise "CombinedICD" so bound views refresh
        /// it.
        /// </summary>
        public string CombinedICD => ProblemRepos.GetCombinedICD(this, true); // Calculated

        public ObservableCollection<CommentRecord> Comments { get; set; }

        public string ComprehensionLevel
        {
            get { return _comprehensionLevel; }
            set
            {
                _comprehensionLevel = value;
                NotifyPropertyChanged("ComprehensionLevel");
            }
        }

        /// <summary>
        /// FromRecords sets this only when the P row's default-status piece is non-empty. Otherwise
        /// it keeps whatever value it already had.
        /// </summary>
        public ProblemStatus DefaultStatus //New 12/6/21
        {
            get { return _defaultStatus; }
            set
            {
                _defaultStatus = value;
                NotifyPropertyChanged("DefaultStatus");
            }
        }

        /// <summary>
        /// Set to false by the constructor. Nothing else in this class changes it.
        /// </summary>
        bool _displayLaterality;
        public bool DisplayLaterality
        {
            get { return _displayLaterality; }
            set
            {
                _displayLaterality = value;
                NotifyPropertyChanged("DisplayLaterality");
            }
        }

        public int EducationDuration
        {
            get { return _educationDuration; }
            set
            {
                _educationDuration = value;
                NotifyPropertyChanged("EducationDuration");
            }
        }

        /// <summary>
        /// Get-only. FromRecords fills it with one EducationRecord per "E" row.
        /// </summary>
        public ObservableCollection<EducationRecord> Educations { get; }

        public string FindingSNOMEDConceptID { get; set; }

        string _fractureSummary;
        /// <summary>
        /// The setter raises no change notification. The FractureHealings getter also writes
        /// _fractureSummary directly, through an out argument, when it loads options.
        /// </summary>
        public string FractureSummary
        {
            get { return _fractureSummary; }
            set
            {
                _fractureSummary = value;
            }
        }

        /// <summary>
        /// Loads options lazily on read. This happens only when RequireFractureHealing is true
        /// (which is never the case for inpatient records), the problem is a purpose of visit, and
        /// no options are held yet. It first asks ProblemRepos for an option string by
        /// SNOMEDConceptID, then turns that string into records plus the summary. The load raises
        /// no notification. Once the collection is non-empty it is reused.
        /// </summary>
        public ObservableCollection<HealingRecord> FractureHealings
        {
            get
            {
                if (RequireFractureHealing && IsPOV && _fractureHealings.Count == 0)
                {
                    var conceptString = ProblemRepos.GetFractureHealings(this.SNOMEDConceptID);
                    _fractureHealings = ProblemRepos.GetFractureHealings(conceptString, out _fractureSummary);
                }
                return _fractureHealings;
            }
            // Derives RequireFractureHealing from the new collection: null or empty turns it off,
            // any item turns it on. HasFractureHealings is raised as well because it mirrors that
            // flag. The collection that an "F" row builds in FromRecords always holds at least the
            // NA/Unk entry, so that assignment always turns the flag on.
            set
            {
                _fractureHealings = value;
                RequireFractureHealing = (value != null && value.Count > 0);
                NotifyPropertyChanged("FractureHealings");
                NotifyPropertyChanged("HasFractureHealings");
            }
        }

        /// <summary>
        /// Frequency of I4 tally at inpatient dates
        /// </summary>
        public int Frequency
        {
            get { return _frequency; }
            set
            {
                _frequency = value;
                NotifyPropertyChanged("Frequency");
            }
        }

        public ObservableCollection<PlanningInstruction> GoalNotes { get; set; }

        /// <summary>
        /// Mirrors RequireFractureHealing, so it also reads false for inpatient records.
        /// </summary>
        public bool HasFractureHealings => RequireFractureHealing;
        public bool HasSNOMEDConceptID => !string.IsNullOrEmpty(this.SNOMEDConceptID);

        /// <summary>
        /// Several codes may arrive joined by "|". A value that contains "|" marks the record as
        /// having multiple codes from the start.
        /// </summary>
        public string ICD
        {
            get => _icd;
            set
            {

                // Runs before the equality check, so the flag is recomputed on every assignment,
                // even when the value is unchanged. For example, "A|B" sets it true, and a later
                // "A" sets it false. Reading Contains requires a non-null value.
                IsInitialMultipleICD = value.Contains("|");

                // Assigning the current value again skips both notifications.
                if (value == _icd)
                    return;
                _icd = value;
                NotifyPropertyChanged("ICD");
                NotifyPropertyChanged("CombinedICD");
            }
        }

        public long IEN
        {
            get { return _ien; }
            set
            {
                _ien = value;
                NotifyPropertyChanged("IEN");
            }
        }

        /// <summary>
        /// Filled from an "H" row by FromRecords. It stays null for problems that have no such row.
        /// </summary>
        public InjuryRecord Injury { get; set; }

        public bool IsAsthmaRelated
        {
            get { return _isAsthmaRelated; }
            set
            {
                _isAsthmaRelated = value;
                NotifyPropertyChanged("IsAsthmaRelated");
            }
        }

        /// <summary>
        /// The IsDB* flags keep the values read from the server, while IsInpatientDx and IsPOV
        /// start equal to them and may then be edited. ToRecords writes IsInpatientDx, so comparing
        /// the two shows whether the user changed it.
        /// </summary>
        public bool IsDBInpatientDx
        {
            get { return _isDBInpatientDx; }
            set
            {
                _isDBInpatientDx = value;
                NotifyPropertyChanged("IsDBInpatientDx");
            }
        }

        public bool IsDBPOV
        {
            get { return _isDBPOV; }
            set
            {
                _isDBPOV = value;
                NotifyPropertyChanged("IsDBPOV");
            }
        }

        public bool IsEyeRelated
        {
            get { return _isEyeRelated; }
            set
            {
                _isEyeRelated = value;
                NotifyPropertyChanged("IsEyeRelated");
            }
        }

        /// <summary>
        /// Within this class only the ICD setter assigns this.
        /// </summary>
        public bool IsInitialMultipleICD
        {
            get => _isInitialMultipleICD;
            set
            {
                _isInitialMultipleICD = value;
                NotifyPropertyChanged("IsInitialMultipleICD");
            }
        }

        /// <summary>
        /// A plain auto property with no notification. While it is true, RequireFractureHealing
        /// reads false whatever flag is stored.
        /// </summary>
        public bool IsInpatient { get; set; }

        public bool IsInpatientDx
        {
            get { return _isInpatientDx; }
            set
            {
                _isInpatientDx = value;
                NotifyPropertyChanged("IsInpatientDx");
            }
        }

        public bool IsPersonalHistory
        {
            get { return _isPersonalHistory; }
            set
            {
                _isPersonalHistory = value;
                NotifyPropertyChanged("IsPersonalHistory");
            }
        }

        public bool IsPOV
        {
            get { return _isPOV; }
            set
            {
                _isPOV = value;
                NotifyPropertyChanged("IsPOV");
            }
        }

        /// <summary>
        /// Set as a side effect of the PIP setter, without a notification of its own.
        /// </summary>
        public bool IsPrenatal { get; set; }

        public DateTime LastInpatientVisit
        {
            get { return _lastInpatientVisit; }
            set
            {
                _lastInpatientVisit = value;
                NotifyPropertyChanged("LastInpatientVisit");
            }
        }

        /// <summary>
        /// Stores the value, then for any non-null value calls SetLaterality to update the four
        /// side flags. SetLaterality may replace the stored value with "" when it means
        /// unspecified; for example, assigning "|" leaves Laterality "" and LateralityUnspecified
        /// true. NeedsLaterality is raised because it depends on both values.
        /// </summary>
        public string Laterality
        {
            get => _laterality;
            set
            {
                _laterality = value;
                if (_laterality != null)
                {
                    SetLaterality(value);
                }
                NotifyPropertyChanged("Laterality");
                NotifyPropertyChanged("NeedsLaterality");
            }
        }

        public bool LateralityBilateral
        {
            get { return _lateralityBilateral; }
            set
            {
                _lateralityBilateral = value;
                NotifyPropertyChanged("LateralityBilateral");
            }
        }

        public bool LateralityLeft
        {
            get { return _lateralityLeft; }
            set
            {
                _lateralityLeft = value;
                NotifyPropertyChanged("LateralityLeft");
            }
        }

        public bool LateralityRight
        {
            get { return _lateralityRight; }
            set
            {
                _lateralityRight = value;
                NotifyPropertyChanged("LateralityRight");
            }
        }

        public bool LateralityUnspecified
        {
            get { return _lateralityUnspecified; }
            set
            {
                _lateralityUnspecified = value;
                NotifyPropertyChanged("LateralityUnspecified");
            }
        }

        public string Location
        {
            get { return _location; }
            set
            {
                _location = value;
                NotifyPropertyChanged("Location");
            }
        }

        /// <summary>
        /// For example, with RequireLaterality true and Laterality "", this is true. After a value
        /// that sets LateralityLeft, it turns false.
        /// </summary>
        public bool NeedsLaterality => RequireLaterality && (string.IsNullOrEmpty(Laterality) || LateralityUnspecified);

        /// <summary>
        /// Read from P piece 23, where "1" means true. ToRecords writes it back as "1" or "0" in
        /// the last piece of the P row.
        /// </summary>
        public bool NoRedisclose { get => _noRedisclose; set { _noRedisclose = value; NotifyPropertyChanged(nameof(NoRedisclose)); } }

        /// <summary>
        /// Stores the result of IPDate.ToIPDate on the value's Display text, not the passed object
        /// itself; null clears the onset.
        /// </summary>
        public IPDate OnsetDate
        {
            get { return _onsetDate; }
            set
            {
                _onsetDate = IPDate.ToIPDate(value?.Display);
                NotifyPropertyChanged("OnsetDate");
            }
        }

        public string OriginalProviderText
        {
            get { return _originalProviderText; }
            set
            {
                _originalProviderText = value;
                NotifyPropertyChanged("OriginalProviderText");
            }
        }

        /// <summary>
        /// "1" makes IsPrenatal true; any other value makes it false. The notification raised is
        /// "PIP".
        /// </summary>
        public string PIP
        {
            get { return _pip; }
            set
            {
                _pip = value;
                IsPrenatal = value == "1";
                NotifyPropertyChanged("PIP");
            }
        }

        // POV Ever
        public bool POVEver
        {
            get { return _povEver; }
            set
            {
                _povEver = value;
                NotifyPropertyChanged("POVEver");
            }
        }

        // POV IEN
        public long POVIEN
        {
            get { return _povien; }
            set
            {
                _povien = value;
                NotifyPropertyChanged("POVIEN");
            }
        }

        public int? Priority
        {
            get { return _priority; }
            set
            {
                _priority = value;
                NotifyPropertyChanged("Priority");
            }
        }

        public string ProblemID
        {
            get { return _problemID; }
            set
            {
                _problemID = value;
                NotifyPropertyChanged("ProblemID");
            }
        }

        public string ProviderText
        {
            get { return _providerText; }
            set
            {
                _providerText = value;
                NotifyPropertyChanged("ProviderText");
            }
        }

        public List<QualifierRecord> Qualifiers { get; set; }

        public ReadinessRecord ReadinessToLearn
        {
            get { return _readinessToLearn; }
            set
            {
                _readinessToLearn = value;
                NotifyPropertyChanged("ReadinessToLearn");
            }
        }

        public ObservableCollection<Referral> Referrals { get; }

        public bool RequireAbNorm
        {
            get { return _requireAbNorm; }
            set
            {
                _requireAbNorm = value;
                NotifyPropertyChanged("RequireAbNorm");
            }
        }

        /// <summary>
        /// The getter returns false for inpatient records whatever was stored. The setter raises no
        /// notification. FromRecords resets it to false for every P row, and an "F" row after that
        /// P row turns it on.
        /// </summary>
        public bool RequireFractureHealing
        {
            get { return !IsInpatient && _requireFractureHealing; }
            set => _requireFractureHealing = value;
        }

        bool _requireEpisodicity;
        public bool RequireEpisodicity
        {
            get { return _requireEpisodicity; }
            set
            {
                _requireEpisodicity = value;
                NotifyPropertyChanged("RequireEpisodicity");
            }
        }

        public bool RequireLaterality
        {
            get => _requireLaterality;
            set
            {
                _requireLaterality = value;
                NotifyPropertyChanged("RequireLaterality");
            }
        }

        public ObservableCollection<Service> Services { get; private set; }

        public string SNOMEDConceptID
        {
            get => _snomedConceptID;
            set
            {
                _snomedConceptID = value;
                NotifyPropertyChanged("SNOMEDConceptID");
                NotifyPropertyChanged("CombinedICD");
            }
        }


        public string SNOMEDDesc
        {
            get { return _snomedDesc; }
            set
            {
                _snomedDesc = value;
                NotifyPropertyChanged("SNOMEDDesc");
            }
        }

        public string SNOMEDDescID
        {
            get => _snomedDescID;
            set
            {
                _snomedDescID = value;
                NotifyPropertyChanged("SNOMEDDescID");
                NotifyPropertyChanged("CombinedICD");
            }
        }
        /// <summary>
        /// PersonalHx also sets IsPersonalHistory to true. Other statuses leave IsPersonalHistory
        /// as it was, so moving a problem away from personal history means clearing that flag
        /// separately. ToRecords derives Class ("P" or "") from IsPersonalHistory, not from Status.
        /// </summary>
        public ProblemStatus Status
        {
            get { return _status; }
            set
            {
                if (value == ProblemStatus.PersonalHx)
                {
                    IsPersonalHistory = true;
                }
                _status = value;
                NotifyPropertyChanged("Status");
            }
        }

        public List<TreatmentRecord> Treatments { get; set; }

        /// <summary>
        /// The constructor sets this to a new Visit, so it is non-null on fresh records.
        /// </summary>
        public NORVOTRO.Model.Visit Visit { get; set; }

        public ObservableCollection<VisitInstruction> VisitInstructions { get; set; }
        public ObservableCollection<VisitInstruction> OBNotes { get; set; }

        #endregion Properties

        public void PopulateCVGs(IList<string> items)
        {
            GoalNotes.Clear();
            CarePlans.Clear();
            VisitInstructions.Clear();
            OBNotes.Clear();
            Services.Clear();

            try
            {
                VisitInstruction vInstr = null;
                PlanningInstruction pInstr = null;
                // These three locals carry state across iterations, so each "~t" row goes to the
                // most recent header of its kind. They are not reset when a header is filtered
                // out. For goal notes and care plans, the RecStatus check at the text step keeps
                // text off inactive items. For instructions, the text goes to an object that was
                // never added to a list.
                var instrType = InstructionType.None;

                foreach (var rec in items)
                {
                    // Record type is chosen by the row's leading characters through StartsWith,
                    // not by comparing piece 1 exactly as FromRecords does.
                    if (rec.StartsWith("G"))
                    {
                        instrType = InstructionType.GoalNote;
                        pInstr = LoadPlanningInstructionRecord(rec);
                        // Only goal notes whose RecStatus is "A" are kept; care plans below follow
                        // the same rule.
                        if (pInstr.RecStatus == "A")
                            GoalNotes.Add(pInstr);
                    }
                    else if (rec.StartsWith("C"))
                    {
                        instrType = InstructionType.CarePlan;
                        pInstr = LoadPlanningInstructionRecord(rec);
                        if (pInstr.RecStatus == "A")
                            CarePlans.Add(pInstr);
                    }
                    else if (rec.StartsWith("S"))
                    {
                        instrType = InstructionType.Service;
                        Services.Add(LoadServiceRecord(rec));
                    }
                    else if (rec.StartsWith("I"))
                    {
                        instrType = InstructionType.VisitIns;
                        vInstr = LoadVisitInstructionRecord(rec);
                        // Visit instructions are kept unless their Status is "I". OB notes further
                        // down are kept unless their Status is "O".
                        if (vInstr.Status != "I")
                            VisitInstructions.Add(vInstr);
                    }
                    else if (rec.StartsWith("O"))
                    {
                        instrType = InstructionType.OBNote;
                        vInstr = LoadOBNoteRecord(rec);
                        if (vInstr.Status != "O")
                            OBNotes.Add(vInstr);
                    }
                    else if (rec.StartsWith("~t"))
                    {
                        // A text row is routed by the type of the last header seen. Blank rows are
                        // skipped, and goal and care plan text is added only while the current
                        // item is active.
                        if (instrType == InstructionType.GoalNote && !rec.IsEmpty() && pInstr.RecStatus == "A")
                        {
                            LoadWordProcessingField(pInstr.Texts, rec);
                        }
                        else if (instrType == InstructionType.CarePlan && pInstr != null && !rec.IsEmpty() && pInstr.RecStatus == "A")
                        {
                            LoadWordProcessingField(pInstr.Texts, rec);
                        }
                        else if ((instrType == InstructionType.VisitIns || instrType == InstructionType.OBNote) && vInstr != null && !rec.IsEmpty())
                        {
                            LoadWordProcessingField(vInstr.Texts, rec);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors surface to the user in a message box and are not rethrown, so callers
                // cannot tell a partial load from a full one.
                MessageBox.Show("PopulateCVGs Error: " + ex.Message);
            }
        }



        /// <summary>
        /// Builds lightweight records from short rows. Using the sample row shown, the result gets
        /// IEN 12, the narrative as ProviderText, the concept ID, ICD "786.00", a status from
        /// "REVISIT" and IsEyeRelated true. Each item needs at least four pieces, or indexing
        /// pieces[3] throws.
        /// </summary>
        public static List<ProblemRecord> FromStubData(IEnumerable<string> data)
        {
            var records = new List<ProblemRecord>();
            foreach (var item in data)
            {
                var pieces = item.Split('^');
                // 12^SHORTNESS OF BREATH (FINDING)^267036007^786.00^REVISIT^1
                var problem = new ProblemRecord();
                problem.IEN = pieces[0].ToIntDef(0);
                problem.ProviderText = pieces[1];
                problem.SNOMEDConceptID = pieces[2];
                problem.ICD = pieces[3];
                // Status and the eye flag are read only when a fifth piece exists. Otherwise
                // Status stays Episodic from the constructor. The eye flag also needs a sixth
                // piece equal to "1".
                if (pieces.Length >= 5)
                {
                    problem.Status = ProblemStatus.FromCode(pieces[4]);
                    problem.IsEyeRelated = pieces.Length > 5 && pieces[5] == "1";
                }
                problem.IsStub = true;
                records.Add(problem);
            }
            return records;
        }

        /// <summary>
        /// Parses a stream of typed rows into problems. The local problem is the current target,
        /// and each "P" row replaces it after saving the previous one. Rows that come before the
        /// first "P" land on a throwaway record that is never added, because added is still false
        /// and its IEN stays 0. Input with no "P" row therefore returns an empty list.
        /// </summary>
        public static List<ProblemRecord> FromRecords(IEnumerable<string> recRows)
        {
            var r = new List<ProblemRecord>();
            var problem = new ProblemRecord();
            // Names the list whose last item receives the next "~t" row. It is null when text
            // should be dropped, either before any qualifying header or after an inactive one.
            var procCategory = string.Empty;
            // The IEN of the most recent P row, copied into every comment read after it.
            long problemIEN = 0;
            // Tells the next "P" row whether there is a finished problem to save first. The very
            // first "P" row has nothing to save.
            var added = false;

            // PIECE 1=REC TYPE 2=IEN OR KEY
            foreach (var row in recRows)
            {
                switch (row.Piece("^", 1))
                {
                    case "P":
                        try
                        {
                            // Saves the problem built so far before starting the next one. The
                            // last problem is saved after the loop.
                            if (added) r.Add(problem);
                            added = true;
                            // The narrative piece holds "description|provider text". For example,
                            // "ASTHMA|wheezing" gives SNOMEDDesc "ASTHMA" and ProviderText
                            // "wheezing". Without a second "|" piece, ProviderText becomes "".
                            var pr = row.Piece("^", 8);
                            problem = new ProblemRecord
                            {
                                IEN = row.Piece("^", C_C_PLAN_IEN).ToIntDef(0),
                                SNOMEDConceptID = row.Piece("^", P_SNOMED_CONCEPT_ID),
                                SNOMEDDescID = row.Piece("^", P_SNOMED_DESC_ID),
                                ProblemID = row.Piece("^", P_NUMBER_CODE),
                                Status = ProblemStatus.FromCode(row.Piece("^", P_STATUS)),
                                OnsetDate = IPDate.ToIPDate(row.Piece("^", P_ONSET_DATE)),
                                SNOMEDDesc = pr.Piece("|", 1).Trim(),
                                ProviderText = pr.PieceCount("|") == 2 ? pr.Piece("|", 2).Trim() : "",
                                ICD = row.Piece("^", P_ICD),
                                AdditionalICD = row.Piece("^", P_ADDITIONAL_ICD),
                                // We don't know the Location until we run IPLGetProblems because
                                // the ENCOUNTER LOCATION may not be the location of the Care Plan
                                // in the case when the primary provider is responsible for other provider's care plans.
                                Location = Session.SiteName,
                                Class = row.Piece("^", P_CLASS),
                                PIP = row.Piece("^", P_PIP),
                                IsInpatientDx = row.Piece("^", P_INPATIENT_DX) == "1",
                                IsDBInpatientDx = row.Piece("^", P_INPATIENT_DX) == "1",
                                POVIEN = row.Piece("^", P_VPOVIEN).ToIntDef(0),
                                POVEver = row.Piece("^", P_POV_EVER) == "1",
                                IsAsthmaRelated = row.Piece("^", P_IS_ASTHMA) == "1",
                                RequireAbNorm = row.Piece("^", P_NEED_AB_QUALIFIER) == "1",
                                RequireLaterality = row.Piece("^", P_LATERALITY_FLAG) == "1",
                                Laterality = row.Piece("^", P_LATERALITY),
                                NoRedisclose = row.Piece("^", P_NO_REDISCLOSE) == "1"
                            };
                            // Resetting here means only an "F" row that follows this P row turns
                            // fracture healing on.
                            problem.RequireFractureHealing = false;
                            var defaultStatus = row.Piece("^", P_DEFAULT_STATUS);
                            // DefaultStatus is set only when the server sent a value.
                            if (!string.IsNullOrEmpty(defaultStatus))
                                problem.DefaultStatus = ProblemStatus.FromCode(defaultStatus);
                            // Both the editable IsPOV and the server copy IsDBPOV start from
                            // whether POVIEN is non-zero.
                            problem.IsPOV = problem.POVIEN != 0;
                            problem.IsDBPOV = problem.POVIEN != 0;
                            // Class "P" marks personal history, and the status is then forced to
                            // PersonalHx, overriding the status piece. OriginalProviderText keeps
                            // the provider text as loaded.
                            problem.IsPersonalHistory = problem.Class == "P";
                            problem.OriginalProviderText = problem.ProviderText;
                            if (problem.IsPersonalHistory) problem.Status = ProblemStatus.PersonalHx;
                            // A blank or "0" priority becomes 999. Any other value goes through
                            // Convert.ToInt16, so "3" gives 3. Non-numeric or out-of-range text
                            // throws and is caught below.
                            if (row.Piece("^", P_PRIORITY).Length == 0 || row.Piece("^", P_PRIORITY) == "0")
                                problem.Priority = 999; //added in 2.x
                            else
                            {
                                problem.Priority = Convert.ToInt16(row.Piece("^", P_PRIORITY));
                            }

                            problemIEN = problem.IEN;
                        }
                        catch (Exception ex)
                        {
                            // Reports the failure and moves on to the next row. Rows up to the
                            // next "P" row go to a throwaway record that is never added.
                            MessageService.ErrorMessage(ex, "Error in ProblemRecord FromRecord");
                            problem = new ProblemRecord();
                            added = false;
                            problemIEN = 0;
                            continue;

                        }
                        break;
                    case "P1":
                        // A blank last-hospital date falls back to the date of
                        // Session.HostDateTime. A value of "0" means no inpatient visit and maps
                        // to DateTime.MinValue. Anything else goes through FMDateStrToDate.
                        var floodHospDate = (string.IsNullOrEmpty(row.Piece("^", P1_LAST_HOSP_DATE)) ? Session.HostDateTime.ToShortDateString() : row.Piece("^", P1_LAST_HOSP_DATE));

                        if (floodHospDate == "0")
                            problem.LastInpatientVisit = DateTime.MinValue;
                        else if (string.IsNullOrEmpty(row.Piece("^", P1_LAST_HOSP_DATE)))
                            problem.LastInpatientVisit = Session.HostDateTime.Date;
                        else
                            problem.LastInpatientVisit = DateFunctions.FMDateStrToDate(floodHospDate);

                        problem.Frequency = row.Piece("^", P1_PROBLEM_FREQ).ToIntDef(0);
                        problem.IsEyeRelated = row.Piece("^", P1_IS_EYE_DX) == "1";
                        break;
                    // Asthma rows fill the classification and control. A non-zero VAsthmaIEN also
                    // turns IsAsthmaRelated on, but an asthma row never turns it off.
                    case "A":
                        problem.AsthmaClassification.Classification = row.Piece("^", A_CLASSIFICATION);
                        problem.AsthmaControl = row.Piece("^", A_CONTROL);
                        problem.AsthmaClassification.VAsthmaIEN = row.Piece("^", A_V_ASTHMA_IEN).ToIntDef(0);
                        if (!problem.IsAsthmaRelated)
                            problem.IsAsthmaRelated = problem.AsthmaClassification.VAsthmaIEN != 0;
                        break;
                    // Fracture rows carry a summary in piece 2 and a ";"-separated list of healing
                    // options in piece 3. Each option text goes to a HealingRecord. All options of
                    // one problem share the group name "H" plus the IEN; for IEN 42 that is "H42".
                    // An NA/Unk option is always added last, and assigning the list through the
                    // setter turns RequireFractureHealing on.
                    case "F":
                        problem.RequireFractureHealing = true;
                        problem.FractureSummary = row.Piece("^", 2);
                        var hdr = row.Piece("^", 3);
                        var numOfHeals = hdr.PieceCount(";");
                        var hr = new ObservableCollection<HealingRecord>();
                        for (int i = 1; i <= numOfHeals; i++)
                        {
                            var pair = hdr.Piece(";", i);
                            var hr1 = new HealingRecord(pair) { GroupName = "H" + problem.IEN.ToString() };
                            hr.Add(hr1);
                        }
                        // Healing status not known
                        var hr2 = new HealingRecord("NA/Unk|") { GroupName = "H" + problem.IEN.ToString() };
                        hr.Add(hr2);
                        problem.FractureHealings = hr;
                        break;
                    case "H":
                        // A blank onset falls back to today's host date before IPDate.ToIPDate.
                        var visit = (string.IsNullOrEmpty(row.Piece("^", H_ONSET)) ? Session.HostDateTime.ToShortDateString() : row.Piece("^", H_ONSET));

                        var injury = new InjuryRecord
                        {
                            Episodicity = row.Piece("^", H_EPISODICITY),
                            AssociatedWith = row.Piece("^", H_ASSOCIATED_WITH),
                            Onset = IPDate.ToIPDate(visit),
                            Cause = row.Piece("^", H_CAUSE),
                            Code = row.Piece("^", H_CODE),
                            Place = row.Piece("^", H_PLACE),
                            VisitIEN = row.Piece("^", H_VISIT_IEN).ToIntDef(0)
                        };
                        // A place of exactly "~" is kept as it is. Otherwise everything from the
                        // first "~" on is cut, so "HOME~X" becomes "HOME".
                        if (injury.Place != "~")
                        {
                            if (injury.Place.Contains("~"))
                            {
                                var newPlace = injury.Place.Substring(0, injury.Place.IndexOf('~'));
                                injury.Place = newPlace;
                            }
                        }
                        // An injury tied to a different visit than the current encounter is shown
                        // as a revisit. A VisitIEN of 0 keeps the episodicity the server sent.
                        if (injury.VisitIEN != 0 && Encounter.Handle != injury.VisitIEN)
                            injury.Episodicity = "REVISIT";
                        problem.Injury = injury;
                        break;
                    // Comment rows belong to the latest P row through problemIEN. A blank entered
                    // date falls back to Session.HostDateTime. Otherwise the text is parsed with
                    // Convert.ToDateTime under the current culture.
                    case "N":
                        var com = new CommentRecord
                        {
                            FacilityIEN = row.Piece("^", N_FACILITY_IEN).ToIntDef(0),
                            CommentIEN = row.Piece("^", N_COMMENT_IEN).ToIntDef(0),
                            Number = row.Piece("^", N_COMMENT_NUMBER),
                            Narrative = row.Piece("^", N_NARRATIVE),
                            Status = row.Piece("^", N_STATUS),
                            EnteredDate = string.IsNullOrEmpty(row.Piece("^", N_ENTERED_DATE)) ? Session.HostDateTime : Convert.ToDateTime(row.Piece("^", N_ENTERED_DATE)),
                            Author = row.Piece("^", N_ENTERED_BY),
                            ProblemIEN = problemIEN
                        };
                        problem.Comments.Add(com);
                        break;
                    // Loaded qualifiers start selected and not deleted. ToRecords writes their
                    // Delete value back.
                    case "Q":
                        var qua = new QualifierRecord
                        {
                            Type = row.Piece("^", Q_QUAL_TYPE),
                            IEN = row.Piece("^", Q_IEN).ToIntDef(0),
                            SNOMEDConceptID = row.Piece("^", Q_SNOMED_CONCEPT_ID),
                            Term = row.Piece("^", Q_TEXT),
                            EnteredByIEN = row.Piece("^", Q_WHO_ENTERED).ToIntDef(0),
                            EnteredDate = row.Piece("^", Q_DATE_ENTERED),
                            Delete = "0",
                            IsSelected = true
                        };
                        problem.Qualifiers.Add(qua);
                        break;
                    case "G":
                        var goal = new PlanningInstruction
                        {
                            IEN = row.Piece("^", G_C_PLAN_IEN).ToIntDef(0),
                            ProblemIEN = row.Piece("^", G_PROB_IEN).ToIntDef(0),
                            Author = row.Piece("^", G_AUTHOR),
                            EnteredDate = string.IsNullOrEmpty(row.Piece("^", G_DATE_ENTERED)) ? Session.HostDateTime : Convert.ToDateTime(row.Piece("^", G_DATE_ENTERED)),
                            RecStatus = row.Piece("^", G_STATUS),
                            IType = InstructionType.GoalNote
                        };
                        // A signed date is set only when the piece is present.
                        if (!string.IsNullOrEmpty(row.Piece("^", G_SIGNED_DATE)))
                            goal.SignedDate = Convert.ToDateTime(row.Piece("^", G_SIGNED_DATE));
                        // Inactive or replaced goals (I, REPLACED, R) are skipped. Setting
                        // procCategory to null drops their following "~t" text instead of
                        // attaching it to an earlier goal. This break leaves the switch early.
                        if (goal.RecStatus == "I" || goal.RecStatus == "REPLACED" || goal.RecStatus == "R")
                        {
                            procCategory = null;
                            break;
                        }
                        else
                        {
                            problem.GoalNotes.Add(goal);
                            procCategory = "GoalNotes";
                        }
                        break;
                    case "C":
                        var care = new PlanningInstruction
                        {
                            IEN = row.Piece("^", C_C_PLAN_IEN).ToIntDef(0),
                            ProblemIEN = row.Piece("^", C_PROB_IEN).ToIntDef(0),
                            Author = row.Piece("^", C_AUTHOR),
                            EnteredDate = string.IsNullOrEmpty(row.Piece("^", C_DATE_ENTERED)) ? Session.HostDateTime : Convert.ToDateTime(row.Piece("^", C_DATE_ENTERED)),
                            RecStatus = row.Piece("^", C_STATUS),
                            IType = InstructionType.CarePlan
                        };
                        if (!string.IsNullOrEmpty(row.Piece("^", C_SIGNED_DATE)))
                            care.SignedDate = Convert.ToDateTime(row.Piece("^", C_SIGNED_DATE));

                        if (care.RecStatus == "I" || care.RecStatus == "REPLACED" || care.RecStatus == "R")
                        {
                            procCategory = null;
                            break;
                        }
                        else
                        {
                            problem.CarePlans.Add(care);
                            procCategory = "CarePlans";
                        }
                        break;
                    // VisitDate is parsed directly with Convert.ToDateTime. EnteredDate goes
                    // through MsParseExact, which fills in missing date or time parts before
                    // converting.
                    case "I":
                        var visitInstruction = new VisitInstruction (InstructionType.VisitIns)
                        {
                            IEN = row.Piece("^", I_INSTR_IEN).ToIntDef(0),
                            ProblemIEN = row.Piece("^", I_PROB_IEN).ToIntDef(0),
                            VisitDate = Convert.ToDateTime(row.Piece("^", I_VISIT_DATE)),
                            Facility = row.Piece("^", I_FACILITY),
                            ProviderIEN = row.Piece("^", I_PROV_IEN).ToIntDef(0),
                            Location = row.Piece("^", I_LOCATION),
                            EnteredDate = MsParseExact(row.Piece("^", I_ENTERED_DATE)),
                            VisitIEN = row.Piece("^", I_VISIT_IEN).ToIntDef(0),
                            VisitCategory = row.Piece("^", I_VCAT),
                            IsLocked = row.Piece("^", I_LOCKED) == "1",
                            ProviderName = row.Piece("^", I_PROV_NAME)
                        };
                        if (!string.IsNullOrEmpty(row.Piece("^", I_SIGNED)))
                            visitInstruction.SignedDate = Convert.ToDateTime(row.Piece("^", I_SIGNED));

                        // Instructions whose Status reads I, REPLACED or R are not added, and
                        // their following text is dropped.
                        if (visitInstruction.Status == "I" || visitInstruction.Status == "REPLACED" || visitInstruction.Status == "R")
                        {
                            procCategory = null;
                            break;
                        }
                        else
                        {
                            problem.VisitInstructions.Add(visitInstruction);
                            procCategory = "VisitInstructions";
                        }
                        break;
                    // Same layout as the "I" case, but the record is created as an OB note and
                    // goes to OBNotes.
                    case "O":
                        {
                            var obNote = new VisitInstruction (InstructionType.OBNote)
                            {
                                IEN = row.Piece("^", I_INSTR_IEN).ToIntDef(0),
                                ProblemIEN = row.Piece("^", I_PROB_IEN).ToIntDef(0),
                                VisitDate = Convert.ToDateTime(row.Piece("^", I_VISIT_DATE)),
                                Facility = row.Piece("^", I_FACILITY),
                                ProviderIEN = row.Piece("^", I_PROV_IEN).ToIntDef(0),
                                Location = row.Piece("^", I_LOCATION),
                                EnteredDate = MsParseExact(row.Piece("^", I_ENTERED_DATE)),
                                VisitIEN = row.Piece("^", I_VISIT_IEN).ToIntDef(0),
                                VisitCategory = row.Piece("^", I_VCAT),
                                IsLocked = row.Piece("^", I_LOCKED) == "1",
                                ProviderName = row.Piece("^", I_PROV_NAME)
                            };
                            if (!string.IsNullOrEmpty(row.Piece("^", I_SIGNED)))
                                obNote.SignedDate = Convert.ToDateTime(row.Piece("^", I_SIGNED));

                            if (obNote.Status == "I" || obNote.Status == "REPLACED" || obNote.Status == "R")
                            {
                                procCategory = null;
                                break;
                            }
                            else
                            {
                                problem.OBNotes.Add(obNote);
                                procCategory = "OBNotes";
                            }
                        }
                        break;
                    // PatientIEN comes from the current Patient.Handle, not from the row. Loaded
                    // treatments start selected.
                    case "T":
                        var treatment = new TreatmentRecord
                        {
                            IEN = row.Piece("^", T_TRIEN).ToIntDef(0),
                            SNOMEDConceptID = row.Piece("^", T_SNOMED_CONCEPT_ID),
                            ProblemIEN = row.Piece("^", T_PROB_IEN).ToIntDef(0),
                            VisitDate = Convert.ToDateTime(row.Piece("^", T_VISIT_DATE)),
                            Facility = row.Piece("^", T_FACILITY),
                            ProviderIEN = row.Piece("^", T_PROV_IEN).ToIntDef(0),
                            Location = row.Piece("^", T_LOCATION_IEN),
                            EnteredDate = Convert.ToDateTime(row.Piece("^", T_ENTERED_DATE)),
                            VisitIEN = row.Piece("^", T_VISIT_IEN).ToIntDef(0),
                            VisitCategory = row.Piece("^", T_VCAT),
                            IsLocked = row.Piece("^", T_LOCKED) == "1",
                            ProviderName = row.Piece("^", T_PROV_NAME),
                            SNOMEDDesc = row.Piece("^", T_SNOMED_DESC),
                            PatientIEN = Patient.Handle,
                            IsSelected=true
                        };
                        problem.Treatments.Add(treatment);
                        break;
                    // Service rows become Service items. A date that does not parse throws, and
                    // nothing in this case catches it.
                    case "S":
                        var srv1 = new Service
                        {
                            ServiceName = row.Piece("^", S_CONSULT),
                            ConsultDate = Convert.ToDateTime(row.Piece("^", S_CONSULT_DATE)),
                            Status = row.Piece("^", S_STATUS),
                            ProviderIEN = row.Piece("^", S_PROVIDER_IEN).ToIntDef(0),
                            ProviderName = row.Piece("^", S_PROVIDER_NAME),
                        };
                        problem.Services.Add(srv1);
                        break;
                    // The '@' between date and time is replaced by a space so Convert.ToDateTime
                    // can read it; for example, "3/5/2025@14:30" becomes "3/5/2025 14:30". The "E"
                    // case below does the same.
                    case "R":
                        var ref1 = new Referral
                        {
                            ReferralName = row.Piece("^", R_REFERRAL),
                            ReferralDate = Convert.ToDateTime(row.Piece("^", R_REFERRAL_DATE).Replace('@', ' ')),
                            Status = row.Piece("^", R_STATUS),
                            ProviderIEN = row.Piece("^", R_PROVIDER_IEN).ToIntDef(0),
                            ProviderName = row.Piece("^", R_PROVIDER_NAME),
                        };
                        problem.Referrals.Add(ref1);
                        break;
                    case "E":
                        var edu1 = new EducationRecord
                        {
                            Topic = row.Piece("^", E_TOPIC),
                            EducationDate = Convert.ToDateTime(row.Piece("^", E_DATE).Replace('@', ' ')),
                            ProviderIEN = row.Piece("^", E_PROVIDER_IEN).ToIntDef(0),
                            ProviderName = row.Piece("^", E_PROVIDER_NAME)
                        };
                        problem.Educations.Add(edu1);
                        break;
                    // Text lines are trimmed and added to the last item of the list named by
                    // procCategory. procCategory is set only right after an Add, so that list
                    // always has at least one item here.
                    case "~t":
                        var nn1 = row.Piece("^", T_INSTRUCTION_TEXT).Trim();
                        if (procCategory != null)
                            switch (procCategory)
                            {
                                case "GoalNotes":
                                    var gcount = problem.GoalNotes.Count;
                                    problem.GoalNotes[gcount - 1].Texts.AddRow(nn1);
                                    break;
                                case "CarePlans":
                                    var ccount = problem.CarePlans.Count;
                                    problem.CarePlans[ccount - 1].Texts.AddRow(nn1);
                                    break;
                                case "VisitInstructions":
                                    var vcount = problem.VisitInstructions.Count;
                                    problem.VisitInstructions[vcount - 1].Texts.AddRow(nn1);
                                    break;
                                case "OBNotes":
                                    var oBcount = problem.OBNotes.Count;
                                    problem.OBNotes[oBcount - 1].Texts.AddRow(nn1);
                                    break;
                            }
                        break;
                }
            }

            // The final problem is saved only when its IEN is non-zero.
            if (problem.IEN != 0) r.Add(problem);
            return r;
        }

        /// <summary>
        /// Writes a problem back as rows: one P row, an A row when asthma data exist, and one Q row
        /// per qualifier. It also changes the record it is given: Class is rewritten from
        /// IsPersonalHistory, and qualifiers with an empty term are marked deleted.
        /// </summary>
        internal static IList<string> ToRecords(ProblemRecord record)
        {
            var l = new List<string>();

            // The number sent is the part after the first "-" of ProblemID, or the whole ID when
            // there is no second piece. For example, "X-17" gives "17", and "17" gives "17".
            var num = record.ProblemID.Piece("-", 2);
            if (num == "") num = record.ProblemID.Piece("-", 1);

            record.Class = record.IsPersonalHistory ? "P" : "";


            // A null Status is written as Episodic.
            var status = record.Status != null ? record.Status.Name
                : ProblemStatus.Episodic.Name;


            // The outgoing P row order differs from the incoming layout: type, concept ID,
            // description ID, provider text, ICD, site handle, FileMan onset date, status name,
            // class, number, priority, inpatient flag, laterality and no-redisclose. A null
            // Laterality, or one containing 261665006, is sent as "", matching one of the values
            // SetLaterality treats as unspecified.
            AddRecRow(l, new string[] {
            "P",
            record.SNOMEDConceptID,
            record.SNOMEDDescID,
            record.ProviderText,
            record.ICD,
            Site.Handle.ToString(),
            record.OnsetDate == null ? "" : record.OnsetDate.ToFMDate().ToString(CultureInfo.CurrentCulture),
            status,
            record.Class,
            num,
            record.Priority.ToString(),
            record.IsInpatientDx ? "1" : "0",
            (record.Laterality?.Contains("261665006") ?? true) ? "" : record.Laterality,
            record.NoRedisclose ? "1" : "0" });

            // The A row is written when a classification is present or AsthmaControl differs from
            // "".
            if ((record.AsthmaClassification != null && !string.IsNullOrEmpty(record.AsthmaClassification.Classification)) || record.AsthmaControl != "")
            {
                AddRecRow(l, new string[] { "A",
                    record.AsthmaClassification.Classification,
                    record.AsthmaControl,
                    record.AsthmaClassification.VAsthmaIEN.ToString() });
            }

            foreach (var qu in record.Qualifiers)
            {
                // An empty term marks the qualifier itself as deleted, so the change persists on
                // the record. An IEN of 0 is sent as an empty piece.
                if (qu.Term == "") qu.Delete = "1";
                AddRecRow(l, new string[] { "Q", qu.Type,
                    qu.IEN == 0 ? "" : qu.IEN.ToString(), qu.SNOMEDConceptID,
                    qu.EnteredByIEN.ToString(), qu.EnteredDate, qu.Delete });
            }

            return l;
        }

        /// <summary>
        /// Joins the pieces with "^" without escaping, so a field that itself contains "^" moves
        /// every later piece one position.
        /// </summary>
        static void AddRecRow(IList<string> recRows, params string[] rowData)
        {
            var s = string.Join("^", rowData);
            recRows.Add(s);
        }

        /// <summary>
        /// Returns the date's Display text, or null when no date is given.
        /// </summary>
        static string DateToFMDate(IPDate date = null)
        {
            if (date == null) return null;
            return date.Display;
        }

        /// <summary>
        /// Turns "H", "H:M" or "H:M:S" text into "H:MM" and drops the seconds; "14:5:30" becomes
        /// "14:05" and "9" becomes "9:00". Missing parts stay 0 from the default DateTime.
        /// Non-numeric parts make Convert.ToInt16 throw a FormatException.
        /// </summary>
        static string GetProperTime(string timestr)
        {
            DateTime convstr = new DateTime();
            int hour = convstr.Hour;
            int minute = convstr.Minute;
            string formattedtimestr = timestr.Trim();

            switch (formattedtimestr.PieceCount(":"))
            {
                case 3:
                    hour = Convert.ToInt16(formattedtimestr.Piece(":", 1));
                    minute = Convert.ToInt16(formattedtimestr.Piece(":", 2));

                    break;
                case 2:
                    hour = Convert.ToInt16(formattedtimestr.Piece(":", 1));
                    minute = Convert.ToInt16(formattedtimestr.Piece(":", 2));
                    break;
                case 1:
                    hour = Convert.ToInt16(formattedtimestr.Piece(":", 1));
                    break;
                case 0:
                    break;
            }
            // D2 pads minutes to two digits. The hour is left unpadded.
            return string.Format("{0}:{1:D2}", hour, minute); ;

        }

        /// <summary>
        /// Turns "M/D/Y", "M/Y" or "Y" text into "M/D/YYYY". Missing month and day stay 1 from the
        /// default DateTime. For example, "3/5/25" becomes "3/5/2025", "7/85" becomes "7/1/1985",
        /// and "2024" becomes "1/1/2024". Four-digit years pass through unchanged.
        /// </summary>
        static string GetProperDate(string datestr)
        {
            DateTime convstr = new DateTime();
            int month = convstr.Month;
            int day = convstr.Day;
            int year = convstr.Year;
            string formatteddatestr = datestr.Trim();

            switch (formatteddatestr.PieceCount("/"))
            {
                case 3:
                    month = Convert.ToInt16(formatteddatestr.Piece("/", 1));
                    day = Convert.ToInt16(formatteddatestr.Piece("/", 2));
                    year = Convert.ToInt16(formatteddatestr.Piece("/", 3));
                    // The two-digit pivot uses exclusive ranges, so only one adjustment can apply:
                    // 39 becomes 2039 and 40 becomes 1940.
                    if (year >= 0 && year < 40)
                        year += 2000;
                    if (year >= 40 && year < 100)
                        year += 1900;
                    break;
                case 2:
                    month = Convert.ToInt16(formatteddatestr.Piece("/", 1));
                    year = Convert.ToInt16(formatteddatestr.Piece("/", 2));
                    if (year >= 0 && year < 40)
                        year += 2000;
                    if (year >= 40 && year < 100)
                        year += 1900;
                    break;
                case 1:
                    year = Convert.ToInt16(formatteddatestr.Piece("/", 1));
                    if (year >= 0 && year < 40)
                        year += 2000;
                    if (year >= 40 && year < 100)
                        year += 1900;
                    break;
                case 0:
                    break;
            }

            return string.Format("{0}/{1}/{2}", month, day, year);
        }

        /// <summary>
        /// Unlike the "~t" case in FromRecords, this step does not trim the text before adding it.
        /// </summary>
        static void LoadWordProcessingField(WordProcessingField wp, string recData)
        {
            //In a Word Processing field, remove the "~t" and add it without formatting 
            var txt = recData.Piece("^", T_INSTRUCTION_TEXT);
            wp.AddRow(txt);
        }

        /// <summary>
        /// Splits the text into a date part and a time part on the space, normalizes each with
        /// GetProperDate and GetProperTime, joins them with a space and converts under the current
        /// culture. For example, "3/5/25 14:5" becomes "3/5/2025 14:05". When the text has no
        /// separate pieces, a token containing '/' is read as the date; otherwise it is read as the
        /// time.
        /// </summary>
        static DateTime MsParseExact(string dateString)
        {
            string dtarray, formatteddtarray, tmarray, formattedtmarray;
            string dateTimeStr = null;
            string fdatetimestr = dateString.Trim();
            if (fdatetimestr.PieceCount(" ") <= 1)
            {
                if (fdatetimestr.Piece(" ", 1).Contains('/'))
                {
                    dtarray = fdatetimestr.Piece(" ", 1);
                    formatteddtarray = GetProperDate(dtarray);
                    tmarray = "";
                    formattedtmarray = GetProperTime(tmarray);
                }
                else
                {
                    dtarray = "";
                    formatteddtarray = GetProperDate(dtarray);
                    tmarray = fdatetimestr.Piece(" ", 1);
                    formattedtmarray = GetProperTime(tmarray);
                }
            }
            else
            {
                dtarray = fdatetimestr.Piece(" ", 1);
                formatteddtarray = GetProperDate(dtarray);
                tmarray = fdatetimestr.Piece(" ", 2);
                formattedtmarray = GetProperTime(tmarray);
            }

            dateTimeStr = formatteddtarray + " " + formattedtmarray;

            return Convert.ToDateTime(dateTimeStr);
        }

        /// <summary>
        /// Reads both goal and care plan rows through the C_ positions; piece 1 "C" means care plan
        /// and anything else means goal note. EnteredDate must parse or the caller's catch takes
        /// over. A signed date is read only when the row has exactly seven pieces and piece 7 is
        /// filled. Dates on or before 1/1/1920 leave SignedDate at MinValue, which marks the item
        /// unsigned.
        /// </summary>
        PlanningInstruction LoadPlanningInstructionRecord(string recData)
        {
            var prob = new PlanningInstruction
            {
                IType = (recData.Piece("^", 1) == "C" ? InstructionType.CarePlan : InstructionType.GoalNote),
                IEN = recData.Piece("^", C_C_PLAN_IEN).ToIntDef(0),
                ProblemIEN = recData.Piece("^", C_PROB_IEN).ToIntDef(0),
                Author = recData.Piece("^", C_AUTHOR),
                EnteredDate = Convert.ToDateTime(recData.Piece("^", C_DATE_ENTERED)),
                RecStatus = recData.Piece("^", C_STATUS),
                SignedDate = DateTime.MinValue
            };
            var pieces = recData.PieceCount("^");
            if (pieces == 7 && !recData.Piece("^", 7).IsEmpty())
            {
                var dt = Convert.ToDateTime(recData.Piece("^", 7));
                var isGreater = (dt > Convert.ToDateTime("1/1/1920"));
                prob.SignedDate = isGreater ? dt : DateTime.MinValue;
            }

            return prob;

        }

        /// <summary>
        /// Uses the same positions as the S_ constants, written as literals.
        /// </summary>
        Service LoadServiceRecord(string recData)
        {
            var srv1 = new Service
            {
                ServiceName = recData.Piece("^", 2),
                ConsultDate = Convert.ToDateTime(recData.Piece("^", 3)),
                Status = recData.Piece("^", 4),
                ProviderIEN = recData.Piece("^", 5).ToIntDef(0),
                ProviderName = recData.Piece("^", 6),
            };

            return srv1;
        }

        /// <summary>
        /// IsCurrentVisit is true when the instruction's visit is the current encounter. The signed
        /// date is read only from a thirteenth piece when the row has exactly thirteen, and only
        /// when it is later than 1/1/1920. Unlike FromRecords, EnteredDate is parsed directly with
        /// Convert.ToDateTime.
        /// </summary>
        VisitInstruction LoadVisitInstructionRecord(string recData)
        {
            var visitInstruction = new VisitInstruction(InstructionType.VisitIns)
            {
                IEN = recData.Piece("^", I_INSTR_IEN).ToIntDef(0),
                ProblemIEN = recData.Piece("^", I_PROB_IEN).ToIntDef(0),
                VisitDate = Convert.ToDateTime(recData.Piece("^", I_VISIT_DATE)),
                Facility = recData.Piece("^", I_FACILITY),
                ProviderIEN = recData.Piece("^", I_PROV_IEN).ToIntDef(0),
                Location = recData.Piece("^", I_LOCATION),
                EnteredDate = Convert.ToDateTime(recData.Piece("^", I_ENTERED_DATE)),
                VisitIEN = recData.Piece("^", I_VISIT_IEN).ToIntDef(0),
                VisitCategory = recData.Piece("^", I_VCAT),
                IsLocked = recData.Piece("^", I_LOCKED) == "1",
                ProviderName = recData.Piece("^", I_PROV_NAME),
                SignedDate = DateTime.MinValue
            };
            visitInstruction.IsCurrentVisit = visitInstruction.VisitIEN == Encounter.Handle;
            var pieces = recData.PieceCount("^");
            if (pieces == 13 && !recData.Piece("^", 13).IsEmpty())
            {
                var dt = Convert.ToDateTime(recData.Piece("^", 13));
                var isGreater = (dt > Convert.ToDateTime("1/1/1920"));
                if (isGreater)
                    visitInstruction.SignedDate = dt;
            }

            return visitInstruction;
        }

        /// <summary>
        /// Same parsing as LoadVisitInstructionRecord, but the record is created as an OB note.
        /// </summary>
        VisitInstruction LoadOBNoteRecord(string recData)
        {
            var obNote = new VisitInstruction(InstructionType.OBNote)
            {
                IEN = recData.Piece("^", I_INSTR_IEN).ToIntDef(0),
                ProblemIEN = recData.Piece("^", I_PROB_IEN).ToIntDef(0),
                VisitDate = Convert.ToDateTime(recData.Piece("^", I_VISIT_DATE)),
                Facility = recData.Piece("^", I_FACILITY),
                ProviderIEN = recData.Piece("^", I_PROV_IEN).ToIntDef(0),
                Location = recData.Piece("^", I_LOCATION),
                EnteredDate = Convert.ToDateTime(recData.Piece("^", I_ENTERED_DATE)),
                VisitIEN = recData.Piece("^", I_VISIT_IEN).ToIntDef(0),
                VisitCategory = recData.Piece("^", I_VCAT),
                IsLocked = recData.Piece("^", I_LOCKED) == "1",
                ProviderName = recData.Piece("^", I_PROV_NAME),
                SignedDate = DateTime.MinValue
            };
            obNote.IsCurrentVisit = obNote.VisitIEN == Encounter.Handle;
            var pieces = recData.PieceCount("^");
            if (pieces == 13 && !recData.Piece("^", 13).IsEmpty())
            {
                var dt = Convert.ToDateTime(recData.Piece("^", 13));
                var isGreater = (dt > Convert.ToDateTime("1/1/1920"));
                if (isGreater)
                    obNote.SignedDate = dt;
            }

            return obNote;
        }

        /// <summary>
        /// Clears the four flags through their backing fields, then sets at most one of them
        /// through its property. The checks run in order and the first match wins. "", "|", any
        /// value containing 261665006, and exactly 272741003 or "272741003|" count as unspecified.
        /// Values containing 7771000, 24028007 or 51440002 set Left, Right or Bilateral. Any other
        /// value leaves all four false. The argument must be non-null.
        /// </summary>
        public void SetLaterality(string laterality)
        {
            _lateralityUnspecified = _lateralityLeft = _lateralityRight = _lateralityBilateral = false;
            if (laterality == "" || laterality == "|" || laterality.Contains("261665006") || laterality == "272741003" || laterality == "272741003|")
            {
                // Writing the field rather than the property avoids calling SetLaterality again
                // from the Laterality setter.
                _laterality = "";
                LateralityUnspecified = true;
            }
            else if (laterality.Contains("7771000"))
            {
                LateralityLeft = true;
            }
            else if (laterality.Contains("24028007"))
            {
                LateralityRight = true;
            }
            else if (laterality.Contains("51440002"))
            {
                LateralityBilateral = true;
            }
        }

    }
}
