/*
 * Holds one patient problem as a bindable view model and converts it to and from caret-delimited
 * text rows whose first piece is a tag. FromRecords walks a flat row list. It starts a new
 * ProblemRecord at each P row and attaches the tagged rows that follow (P1, A, H, N, Q, G, C, I,
 * O, T, S, R, E and ~t text lines) to that problem until the next P row. ToRecords goes the other
 * way for a new problem and emits one P row plus optional A and Q rows. PopulateCVGs refills the
 * plan, instruction and service collections of an existing instance from rows. The Laterality
 * setter decodes SNOMED codes into four flags through SetLaterality.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using NORVOTRO.Base;
using NORVOTRO.Model.Repository;
using NORVOTRO.Util;
using CIA_CSS;
using CSS_Encounter;
using CSS_Patient;
using CSS_Site;
using MSC.VC.Common;

namespace NORVOTRO.Model
{
    /// <summary>
    /// Setters of the model properties call NotifyPropertyChanged with the property's own name.
    /// Some also raise dependent names such as CombinedICD or NeedsLaterality, because those values
    /// are computed from others. ComVisible(false) keeps the type out of COM.
    /// </summary>
    [ComVisible(false)]
    public class ProblemRecord : BaseViewModel
    {
        #region "Constants"

        /// <summary>
        /// Field positions for A (asthma) rows, read with Piece("^", n). Piece 1 holds the row tag
        /// that FromRecords switches on, so data pieces in every row type start at 2.
        /// </summary>
        private const int A_CLASSIFICATION = 2;
        private const int A_CONTROL = 3;
        private const int A_V_ASTHMA_IEN = 4;
        /// <summary>
        /// Positions for C (care plan) rows. G rows use the identical layout, and
        /// LoadPlanningInstructionRecord reads the same positions through literal numbers.
        /// </summary>
        private const int C_C_PLAN_IEN = 2;
        private const int C_PROB_IEN = 3;
        private const int C_AUTHOR = 4;
        private const int C_DATE_ENTERED = 5;
        private const int C_STATUS = 6;
        private const int C_SIGNED_DATE = 7;
        /// <summary>
        /// Positions for E (education) rows. The date piece may join date and time with @, which
        /// FromRecords turns into a space before parsing.
        /// </summary>
        private const int E_TOPIC = 2;
        private const int E_DATE = 3;
        private const int E_PROVIDER_IEN = 4;
        private const int E_PROVIDER_NAME = 5;
        /// <summary>
        /// Positions for G (goal note) rows, the same order as the C rows above.
        /// </summary>
        private const int G_C_PLAN_IEN = 2;
        private const int G_PROB_IEN = 3;
        private const int G_AUTHOR = 4;
        private const int G_DATE_ENTERED = 5;
        private const int G_STATUS = 6;
        private const int G_SIGNED_DATE = 7;
        /// <summary>
        /// Positions for H (injury) rows. Piece 7 is the place text, which FromRecords cuts at the
        /// first ~.
        /// </summary>
        private const int H_EPISODICITY = 2;
        private const int H_ASSOCIATED_WITH = 3;
        private const int H_ONSET = 4;
        private const int H_CAUSE = 5;
        private const int H_CODE = 6;
        private const int H_PLACE = 7;
        private const int H_VISIT_IEN = 8;
        /// <summary>
        /// Positions for I (visit instruction) rows. O rows reuse these as well. With the signed
        /// date at 13, a signed row has 13 pieces, which is what LoadVisitInstructionRecord and
        /// LoadOBNoteRecord test for.
        /// </summary>
        private const int I_INSTR_IEN = 2;
        private const int I_PROB_IEN = 3;
        private const int I_VISIT_DATE = 4;
        private const int I_FACILITY = 5;
        private const int I_PROV_IEN = 6;
        private const int I_LOCATION = 7;
        private const int I_ENTERED_DATE = 8;
        private const int I_VISIT_IEN = 9;
        private const int I_VCAT = 10;
        private const int I_LOCKED = 11;
        private const int I_PROV_NAME = 12;
        private const int I_SIGNED = 13;
        /// <summary>
        /// Positions for N (comment) rows. The entered date is optional and falls back to the host
        /// date and time.
        /// </summary>
        private const int N_FACILITY_IEN = 2;
        private const int N_COMMENT_IEN = 3;
        private const int N_COMMENT_NUMBER = 4;
        private const int N_NARRATIVE = 5;
        private const int N_STATUS = 6;
        private const int N_ENTERED_DATE = 7;
        private const int N_ENTERED_BY = 8;
        /// <summary>
        /// Positions for P rows as received by FromRecords. ToRecords writes its outgoing P row in
        /// its own order, starting with the SNOMED concept ID in piece 2, not these positions.
        /// </summary>
        private const int P_PROBLEM_IEN = 2;

        /// <summary>
        /// Location of SNOMED ID field (after ^ delimiter)
        /// </summary>
        private const int P_SNOMED_CONCEPT_ID = 3;

        private const int P_SNOMED_DESC_ID = 4;
        private const int P_NUMBER_CODE = 5;
        private const int P_STATUS = 6;
        private const int P_ONSET_DATE = 7;
        private const int P_PROV_NARRATIVE = 8;
        private const int P_ICD = 9;
        private const int P_PRIORITY = 10;
        private const int P_CLASS = 11;
        private const int P_PIP = 12;
        private const int P_ADDITIONAL_ICD = 13;
        private const int P_INPATIENT_DX = 14;
        private const int P_VPOVIEN = 15;
        private const int P_POV_EVER = 16;
        private const int P_IS_ASTHMA = 17;
        private const int P_NEED_AB_QUALIFIER = 18;
        private const int P_LATERALITY_FLAG = 19;
        private const int P_LATERALITY = 20;
        private const int P_DEFAULT_STATUS = 21;
        /// <summary>
        /// Positions for P1 rows, which add frequency, eye flag and last hospital date to the
        /// problem opened by the preceding P row.
        /// </summary>
        private const int P1_PROBLEM_FREQ = 2;
        private const int P1_IS_EYE_DX = 3;
        private const int P1_LAST_HOSP_DATE = 4;
        /// <summary>
        /// Positions for Q (qualifier) rows as read. ToRecords writes Q rows in a different order:
        /// type, IEN, concept ID, entered-by, entered date, delete flag.
        /// </summary>
        private const int Q_QUAL_TYPE = 2;
        private const int Q_IEN = 3;
        private const int Q_SNOMED_CONCEPT_ID = 4;
        private const int Q_TEXT = 5;
        private const int Q_WHO_ENTERED = 6;
        private const int Q_DATE_ENTERED = 7;
        /// <summary>
        /// Positions for R (referral) rows. The date piece may contain @ between date and time.
        /// </summary>
        private const int R_REFERRAL = 2;
        private const int R_REFERRAL_DATE = 3;
        private const int R_STATUS = 4;
        private const int R_PROVIDER_IEN = 5;
        private const int R_PROVIDER_NAME = 6;
        /// <summary>
        /// Positions for S (service) rows, shared by the S case in FromRecords and by
        /// LoadServiceRecord.
        /// </summary>
        private const int S_CONSULT = 2;
        private const int S_CONSULT_DATE = 3;
        private const int S_STATUS = 4;
        private const int S_PROVIDER_IEN = 5;
        private const int S_PROVIDER_NAME = 6;
        /// <summary>
        /// Positions for T (treatment) rows. Both visit and entered dates here are parsed directly
        /// with Convert.ToDateTime.
        /// </summary>
        private const int T_TRIEN = 2;
        private const int T_SNOMED_CONCEPT_ID = 3;
        private const int T_PROB_IEN = 4;
        private const int T_VISIT_DATE = 5;
        private const int T_FACILITY = 6;
        private const int T_PROV_IEN = 7;
        private const int T_LOCATION_IEN = 8;
        private const int T_ENTERED_DATE = 9;
        private const int T_VISIT_IEN = 10;
        private const int T_VCAT = 11;
        private const int T_LOCKED = 12;
        private const int T_PROV_NAME = 13;
        private const int T_SNOMED_DESC = 14;
        private const int T_INSTRUCTION_TEXT = 2;

        #endregion "Constants"

        #region "Private members for Model properties"

        /// <summary>
        /// Backing fields for the notifying properties below. Most are written only through their
        /// setters. SetLaterality writes _laterality and the four laterality flags directly.
        /// </summary>
        private string _additionalICD;
        private string _asthmaControl;
        private string _class;
        private string _comprehensionLevel;
        private ProblemStatus _defaultStatus;
        private int _educationDuration;
        private int _frequency;
        private string _icd;
        private long _ien;
        private bool _isAsthmaRelated;
        private bool _isDBInpatientDx;
        private bool _isDBPOV;
        private bool _isEyeRelated;
        private bool _isInpatientDx;
        private bool _isPersonalHistory;
        private bool _isPOV;
        private DateTime _lastInpatientVisit;
        private bool _lateralityBilateral;
        private bool _lateralityLeft;
        private bool _lateralityRight;
        private bool _lateralityUnspecified;
        private string _location;
        private IPDate _onsetDate;
        private string _originalProviderText;
        private string _pip;
        private bool _povEver;
        private long _povien;
        private int? _priority;
        private string _problemID;
        private string _providerText;
        private ReadinessRecord _readinessToLearn;
        private bool _requireAbNorm;
        private bool _requireLaterality;
        private string _snomedConceptID;
        private string _snomedDesc;
        private string _snomedDescID;
        private ProblemStatus _status;
        /// <summary>
        /// Created here and again in the constructor, so a new record never starts with a null
        /// AsthmaClassification. The A case in FromRecords writes into it without a null check.
        /// </summary>
        private AsthmaClassRecord _asthmaClassification = new AsthmaClassRecord();
        /// <summary>
        /// Starts as empty text rather than null. The constructor then assigns empty through the
        /// setter so the laterality flags get set too.
        /// </summary>
        private string _laterality = "";
        private bool _displayLaterality;
        private bool _requireEpisodicity;

        #endregion "Private members for Model properties"

        #region "Private members for items not part of design"
        /// <summary>
        /// Written by the ICD setter on every assignment. It is true when the code text contains a
        /// | separator.
        /// </summary>
        private bool _isInitialMultipleICD;
        #endregion

        /// <summary>
        /// Initializes a new instance of the ProblemRecord class.
        /// </summary>
        public ProblemRecord()
        {
            // Every collection and child object is created up front. FromRecords and PopulateCVGs
            // call Add and Clear on them without null checks.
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
            // New problems default to Episodic. ToRecords also falls back to Episodic's name when
            // Status is null.
            Status = ProblemStatus.Episodic;
            ComprehensionLevel = string.Empty;
            ProviderText = string.Empty;
            // Assigning empty runs SetLaterality, which treats empty as unknown. A new record
            // therefore starts with LateralityUnspecified true and the other three flags false.
            Laterality = string.Empty;
            ProviderText = "";
            AsthmaControl = "";
            // Goes through the ICD setter, which sets IsInitialMultipleICD to false. Because the
            // backing field starts as null and differs from empty, the setter also raises ICD and
            // CombinedICD.
            ICD = "";
            SNOMEDDescID = "";
            EducationDuration = 0;

            // sets from problem list
            DisplayLaterality = false;
            // FromRecords overwrites IsAsthmaRelated and RequireLaterality from P row pieces 17
            // and 19. RequireEpisodicity and DisplayLaterality are not set by it.
            IsAsthmaRelated = false;
            RequireEpisodicity = false;
            RequireLaterality = false;
        }

        /// <summary>
        /// Each access asks VCInit for the current patient. FromRecords stores its Handle as the
        /// PatientIEN of every treatment.
        /// </summary>
        private static ICSS_Patient Patient { get { return VCInit.VCPatient(); } }

        /// <summary>
        /// Session supplies SiteName for Location, and HostDateTime as the fallback for missing
        /// dates in P1, H, N, G and C rows.
        /// </summary>
        private static ICSS_Session Session { get { return VCInit.VCSession(); } }

        /// <summary>
        /// ToRecords writes Site.Handle as the sixth piece of the outgoing P row.
        /// </summary>
        private static ICSS_Site Site { get { return VCInit.VCSite(); } }

        /// <summary>
        /// Creates a new encounter object as called for new encounter, existing
        /// encounter uses the current encounter object in cprsdata.
        /// </summary>
        private static NewEncounter Encounter
        {
            get
            {
                // Each read builds a fresh NewEncounter. FromRecords reads its IEN to compare with
                // an injury row's visit IEN.
                return new NewEncounter();
            }
        }

        #region "Public Properties"
        /// <summary>
        /// Additional ICD codes.  Used to do more than 1 ICD per problem.
        /// </summary>
        public string AdditionalICD
        {
            get { return _additionalICD; }
            set { _additionalICD = value; NotifyPropertyChanged("AdditionalICD"); }
        }

        public AsthmaClassRecord AsthmaClassification
        {
            get { return _asthmaClassification; }
            set { _asthmaClassification = value; NotifyPropertyChanged("AsthmaClassification"); }
        }

        public string AsthmaControl
        {
            get { return _asthmaControl; }

            set { _asthmaControl = value; NotifyPropertyChanged("AsthmaControl"); }
        }

        /// <summary>
        /// Filled from C rows, either by FromRecords or by PopulateCVGs. Following ~t rows append
        /// lines to the Texts of its last item.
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
        /// Computed on each read by ProblemRepos.GetCombinedICD and has no backing field. For that
        /// reason the ICD, SNOMEDConceptID and SNOMEDDescID setters raise CombinedICD themselves.
        /// </summary>
        public string CombinedICD { get { return ProblemRepos.GetCombinedICD(this, true); } }

        public ObservableCollection<CommentRecord> Comments { get; set; }

        public string ComprehensionLevel
        {
            get { return _comprehensionLevel; }
            set { _comprehensionLevel = value; NotifyPropertyChanged("ComprehensionLevel"); }
        }

        /// <summary>
        /// FromRecords sets this only when P row piece 21 is non-empty. Otherwise it keeps its
        /// unset value.
        /// </summary>
        public ProblemStatus DefaultStatus { get { return _defaultStatus; } set { _defaultStatus = value; NotifyPropertyChanged("DefaultStatus"); } }
        public bool DisplayLaterality { get { return _displayLaterality; } set { _displayLaterality = value; NotifyPropertyChanged("DisplayLaterality"); } }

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
        /// Educations, Referrals and Services have private setters, so callers change the contents
        /// of the constructor's instances rather than replacing them.
        /// </summary>
        public ObservableCollection<EducationRecord> Educations { get; private set; }

        public string FindingSNOMEDConceptID { get; set; }

        /// <summary>
        /// Loaded from piece 2 of a P1 row, with 0 passed as the default for ToIntDef.
        /// </summary>
        public int Frequency { get { return _frequency; } set { _frequency = value; NotifyPropertyChanged("Frequency"); } }

        public ObservableCollection<PlanningInstruction> GoalNotes { get; set; }

        /// <summary>
        /// True for any non-empty concept ID. Null and empty both give false.
        /// </summary>
        public bool HasSNOMEDConceptID { get { return !string.IsNullOrEmpty(SNOMEDConceptID); } }

        public string ICD
        {
            get { return _icd; }
            set
            {
                // Runs before the equality check, so the flag is refreshed even when the same code
                // is assigned again. Example: "A1|B2" sets it true, "A1" sets it false. A null
                // value throws here because Contains is called on it.
                IsInitialMultipleICD = value.Contains("|");

                // An unchanged code returns early, so neither ICD nor CombinedICD is raised.
                if (value == _icd) return;
                _icd = value;
                NotifyPropertyChanged("ICD");
                NotifyPropertyChanged("CombinedICD");
            }
        }
        /// <summary>
        /// Problem IEN from piece 2 of the P row. FromRecords keeps the final problem only when
        /// this is non-zero.
        /// </summary>
        public long IEN { get { return _ien; } set { _ien = value; NotifyPropertyChanged("IEN"); } }
        /// <summary>
        /// Holds only one injury. Each H row for the problem replaces the previous one.
        /// </summary>
        public InjuryRecord Injury { get; set; }
        public bool IsAsthmaRelated { get { return _isAsthmaRelated; } set { _isAsthmaRelated = value; NotifyPropertyChanged("IsAsthmaRelated"); } }
        public bool IsDBInpatientDx { get { return _isDBInpatientDx; } set { _isDBInpatientDx = value; NotifyPropertyChanged("IsDBInpatientDx"); } }
        public bool IsDBPOV { get { return _isDBPOV; } set { _isDBPOV = value; NotifyPropertyChanged("IsDBPOV"); } }
        public bool IsEyeRelated { get { return _isEyeRelated; } set { _isEyeRelated = value; NotifyPropertyChanged("IsEyeRelated"); } }

        public bool IsInitialMultipleICD { get { return _isInitialMultipleICD; } set { _isInitialMultipleICD = value; NotifyPropertyChanged("IsInitialMultipleICD"); } }
        /// <summary>
        /// IsInpatient and IsPrenatal are plain auto-properties and raise no change notification.
        /// IsPrenatal is driven by the PIP setter.
        /// </summary>
        public bool IsInpatient { get; set; }

        public bool IsInpatientDx
        {
            get
            {
                return _isInpatientDx;
            }

            set
            {
                _isInpatientDx = value;
                NotifyPropertyChanged("IsInpatientDx");
            }
        }

        public bool IsPersonalHistory
        {
            get
            {
                return _isPersonalHistory;
            }

            set
            {
                _isPersonalHistory = value;
                NotifyPropertyChanged("IsPersonalHistory");
            }
        }

        public bool IsPOV
        {
            get
            {
                return _isPOV;
            }

            set
            {
                _isPOV = value;
                NotifyPropertyChanged("IsPOV");
            }
        }

        public bool IsPrenatal { get; set; }

        public DateTime LastInpatientVisit { get { return _lastInpatientVisit; } set { _lastInpatientVisit = value; NotifyPropertyChanged("LastInpatientVisit"); } }

        public string Laterality
        {
            get { return _laterality; }
            set
            {
                _laterality = value;
                // SetLaterality runs on the raw value and may blank _laterality for unknown codes,
                // so the notifications after it report the cleaned value. NeedsLaterality is
                // raised because it reads Laterality.
                if (_laterality != null) SetLaterality(value);
                NotifyPropertyChanged("Laterality");
                NotifyPropertyChanged("NeedsLaterality");
            }
        }

        public bool LateralityBilateral { get { return _lateralityBilateral; } set { _lateralityBilateral = value; NotifyPropertyChanged("LateralityBilateral"); } }
        public bool LateralityLeft { get { return _lateralityLeft; } set { _lateralityLeft = value; NotifyPropertyChanged("LateralityLeft"); } }
        public bool LateralityRight { get { return _lateralityRight; } set { _lateralityRight = value; NotifyPropertyChanged("LateralityRight"); } }
        public bool LateralityUnspecified { get { return _lateralityUnspecified; } set { _lateralityUnspecified = value; NotifyPropertyChanged("LateralityUnspecified"); } }
        public string Location { get { return _location; } set { _location = value; NotifyPropertyChanged("Location"); } }
        /// <summary>
        /// Example: with RequireLaterality true, "261665006" is blanked and marked unspecified, so
        /// this is true. "7771000" sets LateralityLeft, so this is false. It also depends on
        /// LateralityUnspecified, but only the Laterality setter raises NeedsLaterality.
        /// </summary>
        public bool NeedsLaterality { get { return RequireLaterality && (string.IsNullOrEmpty(Laterality) || LateralityUnspecified); } }

        /// <summary>
        /// The setter stores the IPDate that IPDate.ToIPDate builds from the incoming value's
        /// Display text.
        /// </summary>
        public IPDate OnsetDate { get { return _onsetDate; } set { _onsetDate = IPDate.ToIPDate(value.Display); NotifyPropertyChanged("OnsetDate"); } }

        /// <summary>
        /// Used to set Italics, a lot like Dirty Bit of old vb-lib.
        /// </summary>
        public string OriginalProviderText
        {
            get
            {
                return _originalProviderText;
            }

            set
            {
                _originalProviderText = value;
                NotifyPropertyChanged("OriginalProviderText");
            }
        }

        /// <summary>
        /// PrenatalIndicator 1=Prenatal, blank is not
        /// </summary>
        public string PIP
        {
            get { return _pip; }
            set
            {
                
                _pip = value;

                // the PIP indicates the problem in on the report and the 
                // class is ad-hoc query for reports as well.
                IsPrenatal = value == "1";
                NotifyPropertyChanged("PIP");
            }
        }

        public bool POVEver { get { return _povEver; } set { _povEver = value; NotifyPropertyChanged("POVEver"); } }
        public long POVIEN { get { return _povien; } set { _povien = value; NotifyPropertyChanged("POVIEN"); } }
        /// <summary>
        /// FromRecords stores 999 when the P row priority is empty or "0". ToRecords writes an
        /// empty piece when this has no value, because a null int? converts to empty text.
        /// </summary>
        public int? Priority { get { return _priority; } set { _priority = value; NotifyPropertyChanged("Priority"); } }
        /// <summary>
        /// ToRecords sends the part after the first "-" of this value as piece 10, or the first
        /// part when there is nothing after a "-".
        /// </summary>
        public string ProblemID { get { return _problemID; } set { _problemID = value; NotifyPropertyChanged("ProblemID"); } }
        public string ProviderText { get { return _providerText; } set { _providerText = value; NotifyPropertyChanged("ProviderText"); } }
        /// <summary>
        /// A plain List, so adding or removing qualifiers raises no collection notification.
        /// ToRecords writes one Q row per entry.
        /// </summary>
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

        public ObservableCollection<Referral> Referrals { get; private set; }
        /// <summary>
        /// Set by FromRecords from P row piece 18 being "1".
        /// </summary>
        public bool RequireAbNorm { get { return _requireAbNorm; } set { _requireAbNorm = value; NotifyPropertyChanged("RequireAbNorm"); } }
        public bool RequireEpisodicity { get { return _requireEpisodicity; } set { _requireEpisodicity = value; NotifyPropertyChanged("RequireEpisodicity"); } }
        public bool RequireLaterality { get { return _requireLaterality; } set { _requireLaterality = value; NotifyPropertyChanged("RequireLaterality"); } }

        public ObservableCollection<Service> Services { get; private set; }

        /// <summary>
        /// 3rd field in problem file 
        /// </summary>
        public string SNOMEDConceptID
        {
            get
            {
                return _snomedConceptID;
            }

            set
            {
                _snomedConceptID = value;
                NotifyPropertyChanged("SNOMEDConceptID");
                NotifyPropertyChanged("CombinedICD");
            }
        }

        /// <summary>
        /// Problem narrative comes from provider entry, no surprise,
        /// this is just the readable version of the SNOMEDConceptID.
        /// </summary>
        public string SNOMEDDesc
        {
            get
            {
                return _snomedDesc;
            }

            set
            {
                _snomedDesc = value;
                NotifyPropertyChanged("SNOMEDDesc");
            }
        }

        public string SNOMEDDescID
        {
            get
            {
                return _snomedDescID;
            }

            set
            {
                _snomedDescID = value;
                NotifyPropertyChanged("SNOMEDDescID");
                NotifyPropertyChanged("CombinedICD");
            }
        }

        /// <summary>
        /// Status of the problem
        /// </summary>
        public ProblemStatus Status
        {
            get
            {
                return _status;
            }

            set
            {
                // Setting PersonalHx also sets IsPersonalHistory. Moving to any other status
                // leaves that flag as it was.
                if (value == ProblemStatus.PersonalHx) IsPersonalHistory = true;
                _status = value;
                NotifyPropertyChanged("Status");
            }
        }

        /// <summary>
        /// Filled only by FromRecords from T rows. PopulateCVGs clears the other five collections
        /// but never touches Treatments.
        /// </summary>
        public List<TreatmentRecord> Treatments { get; set; }
        /// <summary>
        /// The constructor gives every record its own Visit.
        /// </summary>
        public Visit Visit { get; set; }
        public ObservableCollection<VisitInstruction> VisitInstructions { get; set; }
        public ObservableCollection<VisitInstruction> OBNotes { get; set; }

        #endregion "Public Properties"

        /// <summary>
        /// items = list of things to examine for processing.
        /// visit = visit record.
        /// </summary>
        /// <param name="items"></param>
        /// <param name="visit"></param>
        public void PopulateCVGs(IList<string> items, Visit visit)
        {
            // The five target collections are emptied first, so the call replaces their contents
            // rather than merging. If a row fails partway, the rows parsed before it stay in
            // place.
            GoalNotes.Clear();
            CarePlans.Clear();
            VisitInstructions.Clear();
            OBNotes.Clear();
            Services.Clear();
            try
            {
                VisitInstruction vi = null;
                // currentType, curPlan and vi remember the last header row seen, so the ~t rows
                // that follow know which item's Texts to extend.
                InstructionType currentType = InstructionType.None;
                PlanningInstruction curPlan = null;
                foreach (string item in items)
                {
                    // Rows are classified by their leading text with StartsWith, tested in this
                    // order, and the first matching branch wins.
                    if (item.StartsWith("G"))
                    {
                        currentType = InstructionType.GoalNote;
                        curPlan = LoadPlanningInstructionRecord(item);
                        // Only goal notes with status A are added to the collection. A plan with
                        // another status still becomes curPlan.
                        if (curPlan.RecStatus == "A")
                        {
                            GoalNotes.Add(curPlan);
                        }
                    }
                    else if (item.StartsWith("C"))
                    {
                        currentType = InstructionType.CarePlan;
                        curPlan = LoadPlanningInstructionRecord(item);
                        if (curPlan.RecStatus == "A")
                        {
                            CarePlans.Add(curPlan);
                        }
                    }
                    else if (item.StartsWith("S"))
                    {
                        currentType = InstructionType.Service;
                        // Services are added whatever their status, and they take no ~t text.
                        Services.Add(LoadServiceRecord(item));
                    }
                    else if (item.StartsWith("I"))
                    {
                        currentType = InstructionType.VisitIns;
                        vi = LoadVisitInstructionRecord(item, visit);
                        if (vi.Status != "I")
                        {
                            VisitInstructions.Add(vi);
                        }
                    }
                    else if (item.StartsWith("O"))
                    {
                        currentType = InstructionType.OBNote;
                        vi = LoadOBNoteRecord(item, visit);
                        // OB notes are left out when their Status is "O", a different test from
                        // the "I" used for visit instructions.
                        if (vi.Status != "O")
                        {
                            OBNotes.Add(vi);
                        }
                    }
                    else if (item.StartsWith("~t"))
                    {
                        // The || binds so that goal note text needs only the type match. Care plan
                        // text also needs a loaded plan, a non-empty row and status A.
                        if ((currentType == InstructionType.GoalNote) || ((currentType == InstructionType.CarePlan) && (curPlan != null) && item.IsEmpty() == false && (curPlan.RecStatus == "A")))
                        {
                            // process word processing field
                            LoadWordProcessingField(curPlan.Texts, item);
                        }
                        else if (currentType == InstructionType.VisitIns || currentType == InstructionType.OBNote)
                        {
                            // Instruction and OB note text is appended only when an instruction
                            // has been loaded and the row is non-empty.
                            if (vi != null && item.IsEmpty() == false)
                            {
                                // process word processing field
                                LoadWordProcessingField(vi.Texts, item);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error, such as a date that Convert.ToDateTime cannot parse, ends the loop.
                // The error is shown in a message box instead of being thrown to the caller.
                MessageBox.Show("PopulateCVGs Error: " + ex.Message);
            }
        }

        #region "Utility functions"

        /// <summary>
        /// Create the record rows for this object.  This should be used only for new issues,
        /// not for editing existing issues.  We would have to create a means of getting an
        /// initial starting record set, edit and then return them to the calling system.  For
        /// current needs, this works fine.  Also assumes that this is a new Problem record
        /// i.e. ProblemIEN is 0.
        /// </summary>
        /// <param name="record">ProblemRecord</param>
        /// <returns>List of strings</returns>
        internal static IList<string> ToRecords(ProblemRecord record)
        {
            List<string> recRows = new List<string>();
            // Example: ProblemID "ABC-12" gives "12". For "12" the second piece comes back empty,
            // so the first piece "12" is used.
            var npi = record.ProblemID.Piece("-", 2);
            if (npi == "") npi = record.ProblemID.Piece("-", 1);
            // Writes back to the record before building the row. Class becomes "P" for personal
            // history and empty otherwise, and is then sent as piece 9.
            record.Class = record.IsPersonalHistory ? "P" : "";

            // A null Status is sent as the Episodic status name, the same default the constructor
            // sets.
            string statusDesc = record.Status != null ? record.Status.Name : ProblemStatus.Episodic.Name;
            // The trailing comments count pieces from 1 at the "P" tag. The onset date goes out
            // through ToFMDate in the current culture, or empty when there is none. Inpatient Dx
            // becomes "1" or "0". Any laterality containing the unknown code 261665006 is sent as
            // empty.
            AddRecRow(recRows,
                      "P", //1
                      record.SNOMEDConceptID,  //2
                      record.SNOMEDDescID,     //3
                      record.ProviderText,     //4
                      record.ICD,              //5
                      Site.Handle.ToString(),  //6
                      record.OnsetDate == null ? "" :
                      record.OnsetDate.ToFMDate().ToString(System.Globalization.CultureInfo.CurrentCulture),                //7
                      statusDesc,      //8
                      record.Class,    //9
                      npi,             //10
                      record.Priority.ToString(),  //11
                      record.IsInpatientDx ? "1" : "0",    //12
                      record.Laterality == null || record.Laterality.Contains("261665006") ? "" : record.Laterality    //13
                );

            // An A row is written when there is a classification text or an AsthmaControl other
            // than empty. It carries the classification, the control and the VAsthmaIEN.
            if ((record.AsthmaClassification != null &&
                 !string.IsNullOrEmpty(record.AsthmaClassification.Classification)) || record.AsthmaControl != "")
            {
                AddRecRow(recRows, "A", record.AsthmaClassification.Classification, record.AsthmaControl,
                          record.AsthmaClassification.VAsthmaIEN.ToString());
            }
            // Each qualifier becomes a Q row. An empty Term sets Delete to "1" on the qualifier
            // object itself before it is written. An IEN of 0 is sent as an empty piece.
            foreach (QualifierRecord record1 in record.Qualifiers)
            {
                if (record1.Term == "") record1.Delete = "1";
                AddRecRow(recRows, "Q", record1.Type,
                 record1.IEN == 0 ? "" : record1.IEN.ToString(),
                 record1.SNOMEDConceptID,
                 record1.EnteredByIEN.ToString(),
                 record1.EnteredDate,
                 record1.Delete);
            }
            // Rows come out in order: one P row, an optional A row, then one Q row per qualifier.
            return recRows;
        }

        #region "AddRecord"
        /// <summary>
        /// Create an array of value pairs to be saved as a record.
        /// Record rows are delimted by "^"
        /// Multiple record rows are delimted by vertical slashes "|" between
        /// each record.  Notice the first field is first of pair name, 2nd field is the value associated with it.
        /// For process construction, watch for each namedField, as it's easy to miss one.
        /// </summary>
        /// <param name="recRows"></param>
        /// <param name="rowData"></param>
        private static void AddRecRow(IList<string> recRows, params string[] rowData)
        {
            // string.Join turns null entries into empty text, so a null value still holds its
            // place and the later pieces keep their positions. Example: ("A", "x", null, "3")
            // gives "A^x^^3".
            string rec = string.Join("^", rowData);
            recRows.Add(rec);
        }

        private static string DateToFMDate(IPDate date = null)
        {
            return date == null ? null : date.Display;
        }

        /// <summary>
        /// Handling partial dates for the message system
        /// </summary>
        /// <param name="datestr"></param>
        /// <returns></returns>
        private static string GetProperDate(string datestr)
        {
            // The defaults come from DateTime.MinValue, so any part not supplied becomes month 1,
            // day 1 or year 1.
            DateTime now = DateTime.MinValue;
            int mo = now.Month;
            int day = now.Day;
            int year = now.Year;
            string tdate = datestr.Trim();

            // Example: "3/5/24" has three pieces and gives "3/5/2024". "7/85" gives "7/1/1985".
            // "2019" gives "1/1/2019". A non-numeric piece makes Convert.ToInt16 throw.
            switch (tdate.PieceCount("/"))
            {
                case 3: // mo/day/year format had 3 pieces
                    mo = Convert.ToInt16(tdate.Piece("/", 1));
                    day = Convert.ToInt16(tdate.Piece("/", 2));
                    year = Convert.ToInt16(tdate.Piece("/", 3));
                    // Two-digit years pivot at 40: 0 to 39 move into 2000 to 2039, and 40 to 99
                    // into 1940 to 1999. Years of 100 or more pass unchanged.
                    if (year >= 0 && year < 40)
                        year += 2000;
                    if (year >= 40 && year < 100)
                        year += 1900;
                    break;
                case 2: // mo/year format
                    mo = Convert.ToInt16(tdate.Piece("/", 1));
                    year = Convert.ToInt16(tdate.Piece("/", 2));
                    if (year >= 0 && year < 40)
                        year += 2000;
                    if (year >= 40 && year < 100)
                        year += 1900;
                    break;
                case 1:
                    year = Convert.ToInt16(tdate.Piece("/", 1));
                    if (year >= 0 && year < 40)
                        year += 2000;
                    if (year >= 40 && year < 100)
                        year += 1900;
                    break;
                default: // 0 is ok, set above
                    break;
            }
            // Formatted as month/day/year with no zero padding, the order MsParseExact hands to
            // Convert.ToDateTime.
            return string.Format("{0}/{1}/{2}", mo, day, year);
        }

        /// <summary>
        /// Handling partial dates for the message system
        /// </summary>
        /// <param name="timestr"></param>
        /// <returns></returns>
        private static string GetProperTime(string timestr)
        {
            // Hour and minute default to 0 from DateTime.MinValue when not supplied.
            DateTime now = DateTime.MinValue;
            int hh = now.Hour;
            int mm = now.Minute;
            string ttime = timestr.Trim();

            // A seconds piece is accepted but dropped. Example: "9:5:30" gives "9:05", and "14"
            // gives "14:00".
            switch (ttime.PieceCount(":"))
            {
                case 3: // hh:mm:ss had 3 pieces
                    hh = Convert.ToInt16(ttime.Piece(":", 1));
                    mm = Convert.ToInt16(ttime.Piece(":", 2));
                    break;
                case 2: // hh:mm
                    hh = Convert.ToInt16(ttime.Piece(":", 1));
                    mm = Convert.ToInt16(ttime.Piece(":", 2));
                    break;
                case 1:
                    hh = Convert.ToInt16(ttime.Piece(":", 1));
                    break;
                default: // 0 is ok, set above
                    break;
            }
            // Minutes are padded to two digits and hours are not, so the result reads like "9:05".
            return string.Format("{0}:{1:D2}", hh, mm);
        }

        private static void LoadWordProcessingField(WordProcessingField wp, string recData)
        {
            // Only the second caret piece is appended, which drops the tag before the first caret
            // and anything after a further caret.
            wp.AddRow(recData.Piece("^", 2));
        }

        private static DateTime MsParseExact(string dateString)
        {
            string newDate;
            string newTime;
            string tString = dateString.Trim();
            // The no-space branch runs when PieceCount reports at most 1 piece for a space, so a
            // lone date or time is routed here.
            if (tString.PieceCount(" ") <= 1)
            {
                // there is no space char between date and time, this needs special handling
                if (tString.Piece(" ", 1).Contains('/')) // it's a date
                {
                    // The missing half is passed to its helper as empty text, so only the half
                    // that is present comes from the row.
                    newDate = GetProperDate(tString.Piece(" ", 1));
                    newTime = GetProperTime("");
                }
                else  // it's a time
                {
                    newDate = GetProperDate("");
                    newTime = GetProperTime(tString.Piece(" ", 1));
                }
            }
            else // there's a space char between date and time, the norm
            {
                // Example: "3/5/24 14:30" gives "3/5/2024 14:30". Anything after a second space is
                // ignored.
                newDate = GetProperDate(tString.Piece(" ", 1));
                newTime = GetProperTime(tString.Piece(" ", 2));
            }
            string result = string.Concat(newDate, " ", newTime);
            // Convert.ToDateTime parses with the current culture, so the month/day/year text built
            // above is read in that culture's date order.
            DateTime dt = Convert.ToDateTime(result);
            return dt;
        }

        /*
        *     * SVC
        The name of the service selected.
        * DCONS
        The date/time service was consulted.
        * MYOU
        The status of the consult. Possible statuses are pending, active, or discontinued.
        * NPROV
        The DUZ # of the provider who requested the consult.
        * PROV
        The name of the provider who requested the consult.
        * PIEN
        The problem IEN.
        * CAT
        The category of the visit.
        * SPEC
        To be provided when the DX was documented in an exam or consult note.
         */

        /// <summary>
        /// NOTE (so look for where it is formatted like this):
        /// We are dealing with concepts and descriptions and other.  The database doesn't save ALL
        /// the information for a snomed entry, WHY? the answer is in the conundrum.  So we find
        /// the main id from the description for example and present that info to the user.
        /// When we save it, zip it off to the database.
        /// </summary>
        /// <param name="recRows"></param>
        /// <returns></returns>
        internal static List<ProblemRecord> FromRecords(IEnumerable<string> recRows)
        {
            // Rows arrive as one flat list. Each P row opens a problem, and every row after it up
            // to the next P belongs to that problem. Only the P case is wrapped in try/catch, so a
            // failure in any other row type leaves this method.
            List<ProblemRecord> recs = new List<ProblemRecord>();
            // This blank record receives any rows that come before the first P row. It is never
            // returned, because hasBeenSet is still false and its IEN stays 0.
            var record = new ProblemRecord();
            // currentGroup names the collection whose newest item receives ~t text. Null means
            // such text is dropped.
            string currentGroup = string.Empty;
            // Copied into the ProblemIEN of each comment row. It comes from the last P row that
            // parsed successfully.
            long problemIEN = 0;
            bool hasBeenSet = false;
            foreach (string recRow in recRows)
            {
                switch (recRow.Piece("^", 1))
                {
                    case "P": // new problem info, found once only
                        try
                        {
                            // The previous problem is added only when the next P row arrives, so
                            // by then it carries all of its child rows.
                            if (hasBeenSet)
                            {
                                recs.Add(record);
                            }
                            hasBeenSet = true;
                            // Piece 8 carries the narrative as "description|provider text".
                            // Example: "Asthma | wheeze" gives SNOMEDDesc "Asthma" and
                            // ProviderText "wheeze". Text without exactly one | gives an empty
                            // ProviderText.
                            var tnarr = recRow.Piece("^", 8);
                            // Initializer setters run in order, so the ICD, Status, PIP and
                            // Laterality setters apply their side effects here. In particular,
                            // piece 20 is decoded into the laterality flags by SetLaterality.
                            record = new ProblemRecord
                            {
                                IEN = recRow.Piece("^", P_PROBLEM_IEN).ToIntDef(0),
                                SNOMEDConceptID = recRow.Piece("^", P_SNOMED_CONCEPT_ID),
                                SNOMEDDescID = recRow.Piece("^", P_SNOMED_DESC_ID),
                                ProblemID = recRow.Piece("^", P_NUMBER_CODE),
                                Status = ProblemStatus.FromCode(recRow.Piece("^", P_STATUS)),
                                OnsetDate = IPDate.ToIPDate(recRow.Piece("^", P_ONSET_DATE)),
                                SNOMEDDesc = tnarr.Piece("|", 1).Trim(),
                                ProviderText = tnarr.PieceCount("|") == 2 ? tnarr.Piece("|", 2).Trim() : "",
                                ICD = recRow.Piece("^", P_ICD),
                                AdditionalICD = recRow.Piece("^", P_ADDITIONAL_ICD),
                                Location = Session.SiteName,
                                Class = recRow.Piece("^", P_CLASS),
                                PIP = recRow.Piece("^", P_PIP),
                                IsInpatientDx = recRow.Piece("^", P_INPATIENT_DX) == "1",
                                IsDBInpatientDx = recRow.Piece("^", P_INPATIENT_DX) == "1",
                                POVIEN = recRow.Piece("^", P_VPOVIEN).ToIntDef(0),
                                POVEver = recRow.Piece("^", P_POV_EVER) == "1",
                                IsAsthmaRelated = recRow.Piece("^", P_IS_ASTHMA) == "1",
                                RequireAbNorm = recRow.Piece("^", P_NEED_AB_QUALIFIER) == "1",
                                RequireLaterality = recRow.Piece("^", P_LATERALITY_FLAG) == "1",
                                Laterality = recRow.Piece("^", P_LATERALITY)
                            };

                            // DefaultStatus is set only when piece 21 has a code. Otherwise it
                            // keeps its unset value.
                            var def = recRow.Piece("^", P_DEFAULT_STATUS);
                            if (!string.IsNullOrEmpty(def))
                            {
                                record.DefaultStatus = ProblemStatus.FromCode(def);
                            }

                            // A non-zero POV IEN marks the problem as a POV. IsPOV and IsDBPOV,
                            // like IsInpatientDx and IsDBInpatientDx, start from the same loaded
                            // value.
                            record.IsPOV = record.POVIEN != 0;
                            record.IsDBPOV = record.POVIEN != 0;
                            // Class "P" means personal history, and the status read from piece 6
                            // is then replaced by PersonalHx.
                            record.IsPersonalHistory = record.Class == "P";
                            // Snapshot of the provider text as loaded, held apart from
                            // ProviderText.
                            record.OriginalProviderText = record.ProviderText;
                            if (record.IsPersonalHistory) record.Status = ProblemStatus.PersonalHx;

                            // Example: "3" gives priority 3, while "" or "0" gives 999. A
                            // non-numeric value or one beyond the Int16 range throws and lands in
                            // the catch below.
                            if (recRow.Piece("^", P_PRIORITY).Length > 0 && recRow.Piece("^", P_PRIORITY) != "0")
                                record.Priority = Convert.ToInt16(recRow.Piece("^", P_PRIORITY));
                            else
                                record.Priority = 999;
                            // Remembered so the comment rows that follow can be tagged with this
                            // problem's IEN.
                            problemIEN = record.IEN;
                        }
                        catch (Exception ex)
                        {
                            // A bad P row is reported and dropped. The previous problem was
                            // already added above. The rows that follow attach to a blank record,
                            // which the next P row discards because hasBeenSet is false.
                            Utility.ShowError("Error: " + ex.Message + "  Trace: " + ex.StackTrace, "Error in ProblemRecord FromRecord");
                            record = new ProblemRecord();
                            hasBeenSet = false;
                            problemIEN = 0;
                        }
                        break;

                    case "P1":
                        // A missing last hospital date falls back to today's host date.
                        string r = recRow.Piece("^", P1_LAST_HOSP_DATE);
                        // P1 rows apply to whichever problem the last P row opened, so they must
                        // follow it.
                        record.Frequency = recRow.Piece("^", P1_PROBLEM_FREQ).ToIntDef(0);
                        record.IsEyeRelated = recRow.Piece("^", P1_IS_EYE_DX) == "1";
                        record.LastInpatientVisit = string.IsNullOrEmpty(r) ? Session.HostDateTime.Date : DateFunctions.FMDateStrToDate(r);
                        break;

                    case "A": // asthma
                        // Asthma data is written into the record's existing AsthmaClassification.
                        // A non-zero VAsthmaIEN turns IsAsthmaRelated on but never turns it off.
                        record.AsthmaClassification.Classification = recRow.Piece("^", A_CLASSIFICATION);
                        record.AsthmaControl = recRow.Piece("^", A_CONTROL);
                        record.AsthmaClassification.VAsthmaIEN = recRow.Piece("^", A_V_ASTHMA_IEN).ToIntDef(0);
                        if (record.IsAsthmaRelated == false)
                            record.IsAsthmaRelated = record.AsthmaClassification.VAsthmaIEN != 0;
                        break;

                    case "H": // injury information --------------------------------------------
                        // A missing onset becomes the host date as a short date string before
                        // IPDate parsing.
                        string rs = string.IsNullOrEmpty(recRow.Piece("^", H_ONSET)) ? Session.HostDateTime.ToShortDateString() : recRow.Piece("^", H_ONSET);
                        var ij = new InjuryRecord
                        {
                            Episodicity = recRow.Piece("^", H_EPISODICITY),
                            AssociatedWith = recRow.Piece("^", H_ASSOCIATED_WITH),
                            Onset = IPDate.ToIPDate(rs),
                            Cause = recRow.Piece("^", H_CAUSE),
                            Code = recRow.Piece("^", H_CODE),
                            Place = recRow.Piece("^", H_PLACE),
                            VisitIEN = recRow.Piece("^", H_VISIT_IEN).ToIntDef(0)
                        };

                        // A place of just "~" is kept as it is. Otherwise everything from the
                        // first ~ on is cut. Example: "HOME~2" becomes "HOME".
                        if (ij.Place != "~")
                        {
                            if (ij.Place.Contains("~"))
                            {
                                var s = ij.Place.Substring(0, ij.Place.IndexOf('~'));
                                ij.Place = s;
                            }
                        }

                        if (ij.VisitIEN != 0)
                        {
                            // An injury tied to a visit whose IEN differs from the encounter's IEN
                            // is marked REVISIT. A visit IEN of 0 keeps the episodicity from the
                            // row.
                            if (Encounter.IEN != ij.VisitIEN) ij.Episodicity = "REVISIT";
                        }
                        record.Injury = ij;
                        break;

                    case "N":           // condition has commentary associated with it
                        // An empty entered date falls back to the host date and time. A non-empty
                        // one is parsed with Convert.ToDateTime.
                        var comment = new CommentRecord
                    {
                        FacilityIEN = recRow.Piece("^", N_FACILITY_IEN).ToIntDef(0),
                        CommentIEN = recRow.Piece("^", N_COMMENT_IEN).ToIntDef(0),
                        Number = recRow.Piece("^", N_COMMENT_NUMBER),
                        Narrative = recRow.Piece("^", N_NARRATIVE),
                        Status = recRow.Piece("^", N_STATUS),
                        EnteredDate = !string.IsNullOrEmpty(recRow.Piece("^", N_ENTERED_DATE)) ? Convert.ToDateTime(recRow.Piece("^", N_ENTERED_DATE)) : Session.HostDateTime,
                        Author = recRow.Piece("^", N_ENTERED_BY),
                        ProblemIEN = problemIEN
                    };
                        record.Comments.Add(comment);
                        break;

                    case "Q":           // qualifiers for the problem being processed
                        // Loaded qualifiers start selected with Delete "0". ToRecords later sets
                        // Delete to "1" for any qualifier whose Term was emptied.
                        var qr = new QualifierRecord
                    {
                        Type = recRow.Piece("^", Q_QUAL_TYPE),
                        IEN = recRow.Piece("^", Q_IEN).ToIntDef(0),
                        SNOMEDConceptID = recRow.Piece("^", Q_SNOMED_CONCEPT_ID),
                        Term = recRow.Piece("^", Q_TEXT),
                        EnteredByIEN = recRow.Piece("^", Q_WHO_ENTERED).ToIntDef(0),
                        EnteredDate = recRow.Piece("^", Q_DATE_ENTERED),
                        Delete = "0",
                        IsSelected = true
                    };
                        record.Qualifiers.Add(qr);
                        break;

                    case "G":           // goal notes
                        var pig = new PlanningInstruction
                    {
                        IEN = recRow.Piece("^", G_C_PLAN_IEN).ToIntDef(0),
                        ProblemIEN = recRow.Piece("^", G_PROB_IEN).ToIntDef(0),
                        Author = recRow.Piece("^", G_AUTHOR),
                        EnteredDate = !string.IsNullOrEmpty(recRow.Piece("^", G_DATE_ENTERED)) ? Convert.ToDateTime(recRow.Piece("^", G_DATE_ENTERED)) : Session.HostDateTime,
                        RecStatus = recRow.Piece("^", G_STATUS)
                    };
                        // The signed date is set only when its piece is non-empty. Otherwise the
                        // planning instruction keeps its default.
                        if (!string.IsNullOrEmpty(recRow.Piece("^", G_SIGNED_DATE)))
                        {
                            pig.SignedDate = Convert.ToDateTime(recRow.Piece("^", G_SIGNED_DATE));
                        }
                        // skip inactives, deleted, replaced
                        if (pig.RecStatus == "I" || pig.RecStatus == "REPLACED" || pig.RecStatus == "R")
                        {
                            // Rows with status I, REPLACED or R are not kept, and clearing
                            // currentGroup drops their ~t text. Unlike PopulateCVGs, which keeps
                            // only status A, any other status is kept here.
                            currentGroup = null;
                        }
                        else
                        {
                            record.GoalNotes.Add(pig);
                            // The group name sends the following ~t rows to this newest goal note.
                            currentGroup = "GoalNotes";
                        }
                        break;

                    case "C":          // care notes
                        // Same handling as goal note rows, using the C positions and the CarePlans
                        // collection.
                        var pic = new PlanningInstruction
                    {
                        IEN = recRow.Piece("^", C_C_PLAN_IEN).ToIntDef(0),
                        ProblemIEN = recRow.Piece("^", C_PROB_IEN).ToIntDef(0),
                        Author = recRow.Piece("^", C_AUTHOR),
                        EnteredDate = !string.IsNullOrEmpty(recRow.Piece("^", C_DATE_ENTERED)) ? Convert.ToDateTime(recRow.Piece("^", C_DATE_ENTERED)) : Session.HostDateTime,
                        RecStatus = recRow.Piece("^", C_STATUS)
                    };
                        if (!string.IsNullOrEmpty(recRow.Piece("^", C_SIGNED_DATE)))
                        {
                            pic.SignedDate = Convert.ToDateTime(recRow.Piece("^", C_SIGNED_DATE));
                        }
                        // skip inactives, deleted, replaced
                        if (pic.RecStatus == "I" || pic.RecStatus == "REPLACED" || pic.RecStatus == "R")
                        {
                            currentGroup = null;
                        }
                        else
                        {
                            record.CarePlans.Add(pic);
                            currentGroup = "CarePlans";
                        }
                        break;

                    case "I":          // Visit Instructions
                        // VisitDate is parsed directly, while EnteredDate goes through
                        // MsParseExact so a date-only or time-only value still parses.
                        var iv = new VisitInstruction
                    {
                        IEN = recRow.Piece("^", I_INSTR_IEN).ToIntDef(0),
                        ProblemIEN = recRow.Piece("^", I_PROB_IEN).ToIntDef(0),
                        VisitDate = Convert.ToDateTime(recRow.Piece("^", I_VISIT_DATE)),
                        Facility = recRow.Piece("^", I_FACILITY),
                        ProviderIEN = recRow.Piece("^", I_PROV_IEN).ToIntDef(0),
                        Location = recRow.Piece("^", I_LOCATION),
                        EnteredDate = MsParseExact(recRow.Piece("^", I_ENTERED_DATE)),
                        VisitIEN = recRow.Piece("^", I_VISIT_IEN).ToIntDef(0),
                        VisitCategory = recRow.Piece("^", I_VCAT),
                        IsLocked = recRow.Piece("^", I_LOCKED) == "1",
                        ProviderName = recRow.Piece("^", I_PROV_NAME)
                    };
                        if (!string.IsNullOrEmpty(recRow.Piece("^", I_SIGNED)))
                        {
                            iv.SignedDate = Convert.ToDateTime(recRow.Piece("^", I_SIGNED));
                        }
                        // skip inactives, deleted, replaced
                        if (iv.Status == "I" || iv.Status == "REPLACED" || iv.Status == "R")
                        {
                            currentGroup = null;
                        }
                        else
                        {
                            record.VisitInstructions.Add(iv);
                            // A kept instruction becomes the target of the following ~t rows.
                            currentGroup = "VisitInstructions";
                        }
                        break;

                    case "O":          // Visit Instructions
                        // OB rows share the I_ positions and differ only in the collection and
                        // group name they feed.
                        var ob = new VisitInstruction
                    {
                        IEN = recRow.Piece("^", I_INSTR_IEN).ToIntDef(0),
                        ProblemIEN = recRow.Piece("^", I_PROB_IEN).ToIntDef(0),
                        VisitDate = Convert.ToDateTime(recRow.Piece("^", I_VISIT_DATE)),
                        Facility = recRow.Piece("^", I_FACILITY),
                        ProviderIEN = recRow.Piece("^", I_PROV_IEN).ToIntDef(0),
                        Location = recRow.Piece("^", I_LOCATION),
                        EnteredDate = MsParseExact(recRow.Piece("^", I_ENTERED_DATE)),
                        VisitIEN = recRow.Piece("^", I_VISIT_IEN).ToIntDef(0),
                        VisitCategory = recRow.Piece("^", I_VCAT),
                        IsLocked = recRow.Piece("^", I_LOCKED) == "1",
                        ProviderName = recRow.Piece("^", I_PROV_NAME)
                    };
                        if (!string.IsNullOrEmpty(recRow.Piece("^", I_SIGNED)))
                        {
                            ob.SignedDate = Convert.ToDateTime(recRow.Piece("^", I_SIGNED));
                        }
                        // skip inactives, deleted, replaced
                        if (ob.Status == "I" || ob.Status == "REPLACED" || ob.Status == "R")
                        {
                            currentGroup = null;
                        }
                        else
                        {
                            record.OBNotes.Add(ob);
                            currentGroup = "OBNotes";
                        }
                        break;

                    case "T":           // Treatment
                        // Treatments are always kept and carry the current patient handle. They
                        // leave currentGroup unchanged.
                        var treat = new TreatmentRecord
                    {
                        IEN = recRow.Piece("^", T_TRIEN).ToIntDef(0),
                        SNOMEDConceptID = recRow.Piece("^", T_SNOMED_CONCEPT_ID),
                        ProblemIEN = recRow.Piece("^", T_PROB_IEN).ToIntDef(0),
                        VisitDate = Convert.ToDateTime(recRow.Piece("^", T_VISIT_DATE)),
                        Facility = recRow.Piece("^", T_FACILITY),
                        ProviderIEN = recRow.Piece("^", T_PROV_IEN).ToIntDef(0),
                        Location = recRow.Piece("^", T_LOCATION_IEN),
                        EnteredDate = Convert.ToDateTime(recRow.Piece("^", T_ENTERED_DATE)),
                        VisitIEN = recRow.Piece("^", T_VISIT_IEN).ToIntDef(0),
                        VisitCategory = recRow.Piece("^", T_VCAT),
                        IsLocked = recRow.Piece("^", T_LOCKED) == "1",  
                        ProviderName = recRow.Piece("^", T_PROV_NAME),
                        SNOMEDDesc = recRow.Piece("^", T_SNOMED_DESC),
                        PatientIEN = Patient.Handle,
                        IsSelected = true
                    };
                        record.Treatments.Add(treat);
                        break;

                    case "S":           // Services
                        // SVC^SPECI^DCONS^COMPLETED
                        var svc = new Service
                    {
                        ServiceName = recRow.Piece("^", S_CONSULT),
                        ConsultDate = Convert.ToDateTime(recRow.Piece("^", S_CONSULT_DATE)),
                        Status = recRow.Piece("^", S_STATUS),
                        ProviderIEN = recRow.Piece("^", S_PROVIDER_IEN).ToIntDef(0),
                        ProviderName = recRow.Piece("^", S_PROVIDER_NAME)
                    };
                        record.Services.Add(svc);
                        break;

                    case "R":           // referrals
                        var referral = new Referral
                    {
                        ReferralName = recRow.Piece("^", R_REFERRAL),
                        ReferralDate = Convert.ToDateTime(recRow.Piece("^", R_REFERRAL_DATE).Replace('@', ' ')),
                        Status = recRow.Piece("^", R_STATUS),
                        ProviderIEN = recRow.Piece("^", R_PROVIDER_IEN).ToIntDef(0),
                        ProviderName = recRow.Piece("^", R_PROVIDER_NAME)
                    };
                        record.Referrals.Add(referral);
                        break;

                    case "E":           // education
                        var education = new EducationRecord
                    {
                        Topic = recRow.Piece("^", E_TOPIC),
                        EducationDate = Convert.ToDateTime(recRow.Piece("^", E_DATE).Replace('@', ' ')),
                        ProviderIEN = recRow.Piece("^", E_PROVIDER_IEN).ToIntDef(0),
                        ProviderName = recRow.Piece("^", E_PROVIDER_NAME)
                    };
                        record.Educations.Add(education);
                        break;

                    case "~t":          // this is word processing field data
                        // The text is the second caret piece with surrounding spaces trimmed.
                        string recText = recRow.Piece("^", 2).Trim();
                        // The continue moves on to the next row when no group is open, for example
                        // after a skipped status row.
                        if (currentGroup == null) continue;
                        switch (currentGroup)
                        {
                            case "GoalNotes":
                                var goalCount = record.GoalNotes.Count;
                                // Appends to the most recently added item of the open group. The
                                // group is set only right after an Add, so that item exists.
                                record.GoalNotes[goalCount - 1].Texts.AddRow(recText);
                                break;

                            case "CarePlans":
                                var careCount = record.CarePlans.Count;
                                record.CarePlans[careCount - 1].Texts.AddRow(recText);
                                break;

                            case "VisitInstructions":
                                var visitCount = record.VisitInstructions.Count;
                                record.VisitInstructions[visitCount - 1].Texts.AddRow(recText);
                                break;

                            case "OBNotes":
                                var obCount = record.OBNotes.Count;
                                record.OBNotes[obCount - 1].Texts.AddRow(recText);
                                break;
                        }
                        break;

                    case "~e":
                        // ~e rows are accepted and ignored.
                        break;
                }
            }

            // finish
            if (record.IEN != 0) recs.Add(record);
            // The final problem is kept only if its IEN is non-zero. Earlier problems were added
            // at the next P row whatever their IEN.
            return recs;
        }

        /// <summary>
        /// Used by PopulateCVGs for G and C rows. A tag of C makes a care plan and anything else a
        /// goal note. The literal positions match the G_ and C_ constants.
        /// </summary>
        private PlanningInstruction LoadPlanningInstructionRecord(string recData)
        {
            var planInstr = new PlanningInstruction
            {
                IType = recData.Piece("^", 1) == "C" ? InstructionType.CarePlan
                    : InstructionType.GoalNote,
                IEN = recData.Piece("^", 2).ToIntDef(0),
                ProblemIEN = recData.Piece("^", 3).ToIntDef(0),
                Author = recData.Piece("^", 4),
                EnteredDate = Convert.ToDateTime(recData.Piece("^", 5)),
                RecStatus = recData.Piece("^", 6),
                SignedDate = DateTime.MinValue
            };
            var pc = recData.PieceCount("^");
            // A signed date is read only when the row has exactly 7 pieces and piece 7 is
            // non-empty. Dates on or before 1/1/1920 count as unsigned and leave
            // DateTime.MinValue. Example: "3/5/2024" is kept, "1/1/1900" is not.
            if (pc == 7)  // <= this data only comes down if and only if status is signed from host
            {
                if (!recData.Piece("^", 7).IsEmpty())
                {
                    var d = Convert.ToDateTime(recData.Piece("^", 7));
                    var y = d > Convert.ToDateTime("1/1/1920");
                    planInstr.SignedDate = y ? d : DateTime.MinValue;
                }
            }

            return planInstr;
        }

        /// <summary>
        /// Reads the same S_ positions as the S case in FromRecords, without its surrounding loop
        /// state.
        /// </summary>
        private Service LoadServiceRecord(string recData)
        {
            var svc = new Service
            {
                ServiceName = recData.Piece("^", S_CONSULT),
                ConsultDate = Convert.ToDateTime(recData.Piece("^", S_CONSULT_DATE)),
                Status = recData.Piece("^", S_STATUS),
                ProviderIEN = recData.Piece("^", S_PROVIDER_IEN).ToIntDef(0),
                ProviderName = recData.Piece("^", S_PROVIDER_NAME)
            };
            return svc;
        }

        private VisitInstruction LoadVisitInstructionRecord(string recData, Visit visit)
        {
            var vi = new VisitInstruction
            {
                IEN = recData.Piece("^", 2).ToIntDef(0),
                ProblemIEN = recData.Piece("^", 3).ToIntDef(0),
                VisitDate = Convert.ToDateTime(recData.Piece("^", 4)),
                Facility = recData.Piece("^", 5),
                ProviderIEN = recData.Piece("^", 6).ToIntDef(0),
                Location = recData.Piece("^", 7),
                EnteredDate = Convert.ToDateTime(recData.Piece("^", 8)),
                VisitIEN = recData.Piece("^", 9).ToIntDef(0),
                VisitCategory = recData.Piece("^", 10),
                IsLocked = recData.Piece("^", 11) == "1",
                ProviderName = recData.Piece("^", 12),
                SignedDate = DateTime.MinValue
            };
            // IsCurrentVisit needs the visit date to equal visit.ResolvedVisitDate exactly, time
            // of day included. A null visit gives false.
            vi.IsCurrentVisit = visit != null && vi.VisitDate == visit.ResolvedVisitDate;
            var pc = recData.PieceCount("^");
            // A signed date needs exactly 13 pieces, a non-empty piece 13 and a date after
            // 1/1/1920. Otherwise SignedDate stays DateTime.MinValue.
            if (pc == 13)  // <= this data only comes down if and only if status is signed from host
            {
                if (!recData.Piece("^", 13).IsEmpty())
                {
                    var d = Convert.ToDateTime(recData.Piece("^", 13));
                    var y = d > Convert.ToDateTime("1/1/1920");
                    if (y) vi.SignedDate = d;
                }
            }

            return vi;
        }

        /// <summary>
        /// Same layout and signed-date rule as LoadVisitInstructionRecord, for O rows that feed
        /// OBNotes.
        /// </summary>
        private VisitInstruction LoadOBNoteRecord(string recData, Visit visit)
        {
            var vi = new VisitInstruction
            {
                IEN = recData.Piece("^", 2).ToIntDef(0),
                ProblemIEN = recData.Piece("^", 3).ToIntDef(0),
                VisitDate = Convert.ToDateTime(recData.Piece("^", 4)),
                Facility = recData.Piece("^", 5),
                ProviderIEN = recData.Piece("^", 6).ToIntDef(0),
                Location = recData.Piece("^", 7),
                EnteredDate = Convert.ToDateTime(recData.Piece("^", 8)),
                VisitIEN = recData.Piece("^", 9).ToIntDef(0),
                VisitCategory = recData.Piece("^", 10),
                IsLocked = recData.Piece("^", 11) == "1",
                ProviderName = recData.Piece("^", 12),
                SignedDate = DateTime.MinValue
            };
            vi.IsCurrentVisit = visit != null && vi.VisitDate == visit.ResolvedVisitDate;
            var pc = recData.PieceCount("^");
            if (pc == 13)  // <= this data only comes down if and only if status is signed from host
            {
                if (!recData.Piece("^", 13).IsEmpty())
                {
                    var d = Convert.ToDateTime(recData.Piece("^", 13));
                    var y = d > Convert.ToDateTime("1/1/1920");
                    if (y) vi.SignedDate = d;
                }
            }
            return vi;
        }

        /// <summary>
        /// Q: Setting Laterality Values
        /// R: 261665006 UNK for Laterality = null or RETURN;    --> Unknown
        /// R: '7771000' is a subtype of '79924002'  LEFT
        /// R: '24028007' is a subtype of '79924002' RIGHT
        /// R: '51440002' is a subtype of '79924002' BILATERAL
        /// R: '79924002' is the parent of all 3 above
        /// </summary>
        /// <param name="laterality"></param>
        public void SetLaterality(string laterality)
        {
            // The four flags are cleared through their fields, which raises no notification. Only
            // the flag set below notifies, through its property.
            _lateralityUnspecified = false;
            _lateralityLeft = false;
            _lateralityRight = false;
            _lateralityBilateral = false;

            // Empty input, a bare "|", the unknown code or the listed values also blank
            // _laterality, so the Laterality getter returns empty afterward. A null argument would
            // throw at Contains, which the Laterality setter avoids by testing for null first.
            if (laterality == string.Empty || laterality == "|" || laterality.Contains("261665006") || laterality == "272741003" || laterality == "272741003|")
            {
                _laterality = string.Empty;
                LateralityUnspecified = true;
                return;
            }
            // Codes are tested by containment in left, right, bilateral order, and the first match
            // wins. A value matching none of them leaves all four flags false.
            if (laterality.Contains("7771000")) { LateralityLeft = true; return; }
            if (laterality.Contains("24028007")) { LateralityRight = true; return; }
            if (laterality.Contains("51440002")) { LateralityBilateral = true; }
        }
        #endregion "AddRecord"
        #endregion "Utility functions"
    }
}
