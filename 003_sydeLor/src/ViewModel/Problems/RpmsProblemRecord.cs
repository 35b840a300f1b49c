/*
 * Holds one stored problem-list entry as a bindable view model. Each setter raises a change
 * notice, and the derived text properties (ProblemText, StatusText, OnsetText, LastDateText) are
 * re-announced whenever the values they read change. FromSourceRecord builds a new entry from a
 * document problem, stamps it with the current site, encounter and user, and attaches an audit
 * comment. ToRecords flattens an entry into caret-delimited rows: one problem row, an optional
 * asthma row, then one row per qualifier. SetLaterality turns laterality text into four flag
 * properties, and ProblemDetailsViewModel pairs stored and document problems while forwarding
 * reconcile commands from a provider.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using MSC.VC.Common;
using MSC.VC.Common.Extensions;
using CDACommon.VueCentric;
using sydeLor.Model;
using sydeLor.Model.Document;
using sydeLor.Model.Problems;
using NORVOTRO.Model;
using TreatmentRecord = sydeLor.Model.Problems.TreatmentRecord;
using VisitInstruction = sydeLor.Model.Problems.VisitInstruction;

namespace sydeLor.ViewModel.Problems
{
    /// <summary>
    /// Every settable property stores its backing field and then raises a change notice. The
    /// setters of values shown in GetRowDetailMap also call _raiseDetailTextChanged, so the detail
    /// rows stay in step with edits.
    /// </summary>
    public class RpmsProblemRecord : ProblemBase, IMayBeStub
    {
        private string _additionalIcd;
        private AsthmaClassRecord _asthmaClassification;
        private string _asthmaControl;
        private ObservableCollection<PlanningInstruction> _carePlans;
        private CdaDocumentRecord _cdaDocument;
        private string _class;
        private ObservableCollection<CommentRecord> _comments;
        private string _comprehensionLevel;
        private ProblemStatus _defaultStatus;
        private string _educationDuration;
        private ObservableCollection<EducationRecord> _educations;
        private string _enteredBy;
        /// <summary>
        /// Backs LastEdit. DateTime.MinValue is treated as "no date", which makes LastDateText
        /// empty.
        /// </summary>
        private DateTime _enteredDate;
        private int _frequency;
        private ObservableCollection<PlanningInstruction> _goalNotes;
        private string _icd;
        private string _id;

        private InjuryRecord _injury;
        private bool _isAsthma;
        private bool _isAsthmaRelated;
        private bool _isDBInpatientDx;
        private bool _isDBPOV;
        private bool _isEyeRelated;
        private bool _isInpatient;
        private bool _isInpatientDx;
        private bool _isPersonalHistory;
        private bool _isPov;
        private bool _isPrenatal;
        private bool _isRecordStub;
        private DateTime _lastInpatientVisit;
        /// <summary>
        /// Holds the raw laterality text. The four laterality bool fields below are derived from it
        /// by SetLaterality.
        /// </summary>
        private string _laterality;
        private bool _lateralityBilateral;
        private bool _lateralityLeft;
        private bool _lateralityRight;
        private bool _lateralityUnspecified;
        private string _location;
        private IPDate _onsetDate;
        private string _originalProviderText;
        private string _pip;
        private bool _povEver;
        private string _povIen;
        /// <summary>
        /// A null priority goes out as an empty field in the problem row built by ToRecords.
        /// </summary>
        private int? _priority;
        /// <summary>
        /// Holds a dash-separated value. ToRecords sends its second piece, or the first when the
        /// second is empty, as the problem IEN.
        /// </summary>
        private string _problemID;
        private string _providerText;
        private List<QualifierRecord> _qualifiers;
        private ReadinessRecord _readinessToLearn;
        private ObservableCollection<Referral> _referrals;
        private bool _requireAbNorm;
        private bool _requireLaterality;

        private ObservableCollection<ServiceRecord> _services;
        private string _snomedDesc;
        private string _snomedDescID;
        private ProblemStatus _status;
        private List<TreatmentRecord> _treatments;
        private ObservableCollection<VisitInstruction> _visitInstructions;
        /// <summary>
        /// Backs the Visit property.
        /// </summary>
        private Visit _vist;

        /// <summary>
        /// Every collection starts empty rather than null, so callers such as FromSourceRecord can
        /// Add straight away. Status sits at Loading until a real status is assigned.
        /// </summary>
        public RpmsProblemRecord()
        {
            Visit = new Visit();
            AsthmaClassification = new AsthmaClassRecord();
            IsAsthma = false;
            Status = ProblemStatus.Loading;
            Comments = new ObservableCollection<CommentRecord>();
            Qualifiers = new List<QualifierRecord>();
            GoalNotes = new ObservableCollection<PlanningInstruction>();
            CarePlans = new ObservableCollection<PlanningInstruction>();
            VisitInstructions = new ObservableCollection<VisitInstruction>();
            Treatments = new List<TreatmentRecord>();
            Services = new ObservableCollection<ServiceRecord>();
            Referrals = new ObservableCollection<Referral>();
            Educations = new ObservableCollection<EducationRecord>();
            Injury = new InjuryRecord();
            ComprehensionLevel = "";
            EducationDuration = "";
            ReadinessToLearn = new ReadinessRecord();
        }

        public string AdditionalICD
        {
            get { return _additionalIcd; }
            set
            {
                _additionalIcd = value;
                NotifyPropertyChanged(nameof(AdditionalICD));
            }
        }

        public AsthmaClassRecord AsthmaClassification
        {
            get { return _asthmaClassification; }
            set
            {
                _asthmaClassification = value;
                NotifyPropertyChanged(nameof(AsthmaClassification));
            }
        }

        public string AsthmaControl
        {
            get { return _asthmaControl; }
            set
            {
                _asthmaControl = value;
                NotifyPropertyChanged(nameof(AsthmaControl));
            }
        }

        public ObservableCollection<PlanningInstruction> CarePlans
        {
            get { return _carePlans; }
            set
            {
                _carePlans = value;
                NotifyPropertyChanged(nameof(CarePlans));
            }
        }

        public CdaDocumentRecord CdaDocumentRecord
        {
            get { return _cdaDocument; }
            set
            {
                _cdaDocument = value;
                NotifyPropertyChanged(nameof(CdaDocumentRecord));
            }
        }

        public string Class
        {
            get { return _class; }
            set
            {
                _class = value;
                NotifyPropertyChanged(nameof(Class));
            }
        }

        public ObservableCollection<CommentRecord> Comments
        {
            get { return _comments; }
            set
            {
                _comments = value;
                NotifyPropertyChanged(nameof(Comments));
            }
        }

        public string ComprehensionLevel
        {
            get { return _comprehensionLevel; }
            set
            {
                _comprehensionLevel = value;
                NotifyPropertyChanged(nameof(ComprehensionLevel));
            }
        }

        public ProblemStatus DefaultStatus
        {
            get { return _defaultStatus; }
            set
            {
                _defaultStatus = value;
                NotifyPropertyChanged(nameof(DefaultStatus));
            }
        }

        public string EducationDuration
        {
            get { return _educationDuration; }
            set
            {
                _educationDuration = value;
                NotifyPropertyChanged(nameof(EducationDuration));
            }
        }

        public ObservableCollection<EducationRecord> Educations
        {
            get { return _educations; }
            set
            {
                _educations = value;
                NotifyPropertyChanged(nameof(Educations));
            }
        }

        public string EnteredBy
        {
            get { return _enteredBy; }
            set
            {
                _enteredBy = value;
                NotifyPropertyChanged(nameof(EnteredBy));
                this._raiseDetailTextChanged();
            }
        }

        public int Frequency
        {
            get { return _frequency; }
            set
            {
                _frequency = value;
                NotifyPropertyChanged(nameof(Frequency));
            }
        }

        public ObservableCollection<PlanningInstruction> GoalNotes
        {
            get { return _goalNotes; }
            set
            {
                _goalNotes = value;
                NotifyPropertyChanged(nameof(GoalNotes));
            }
        }

        /// <summary>
        /// Returns true as soon as any treatment, care plan, goal note or visit instruction exists,
        /// stopping at the first hit. A null care-plan, goal-note or visit-instruction collection
        /// counts as empty.
        /// </summary>
        public bool HasCommitments
        {
            get
            {
                if (TreatmentSummary.Any())
                    return true;

                if (CarePlans != null)
                    if (CarePlans.Count > 0)
                        return true;

                if (GoalNotes != null)
                    if (GoalNotes.Count > 0)
                        return true;

                if (VisitInstructions != null)
                    if (VisitInstructions.Count > 0)
                        return true;

                return false;
            }
        }

        public string ICD
        {
            get { return _icd; }
            set
            {
                _icd = value;
                NotifyPropertyChanged(nameof(ICD));
                this._raiseDetailTextChanged();
            }
        }

        public string ID
        {
            get { return _id; }
            set
            {
                _id = value;
                NotifyPropertyChanged(nameof(ID));
                this._raiseDetailTextChanged();
            }
        }

        public InjuryRecord Injury
        {
            get { return _injury; }
            set
            {
                _injury = value;
                NotifyPropertyChanged(nameof(Injury));
            }
        }

        public bool IsAsthma
        {
            get { return _isAsthma; }
            set
            {
                _isAsthma = value;
                NotifyPropertyChanged(nameof(IsAsthma));
            }
        }

        public bool IsAsthmaRelated
        {
            get { return _isAsthmaRelated; }
            set
            {
                _isAsthmaRelated = value;
                NotifyPropertyChanged(nameof(IsAsthmaRelated));
            }
        }

        public bool IsDBInpatientDx
        {
            get { return _isDBInpatientDx; }
            set
            {
                _isDBInpatientDx = value;
                NotifyPropertyChanged(nameof(IsDBInpatientDx));
            }
        }

        public bool IsDBPOV
        {
            get { return _isDBPOV; }
            set
            {
                _isDBPOV = value;
                NotifyPropertyChanged(nameof(IsDBPOV));
            }
        }

        public bool IsEyeRelated
        {
            get { return _isEyeRelated; }
            set
            {
                _isEyeRelated = value;
                NotifyPropertyChanged(nameof(IsEyeRelated));
            }
        }

        public bool IsInpatient
        {
            get { return _isInpatient; }
            set
            {
                _isInpatient = value;
                NotifyPropertyChanged(nameof(IsInpatient));
            }
        }

        public bool IsInpatientDx
        {
            get { return _isInpatientDx; }
            set
            {
                _isInpatientDx = value;
                NotifyPropertyChanged(nameof(IsInpatientDx));
            }
        }

        public bool IsPersonalHistory
        {
            get { return _isPersonalHistory; }
            set
            {
                _isPersonalHistory = value;
                NotifyPropertyChanged(nameof(IsPersonalHistory));
            }
        }

        public bool IsPOV
        {
            get { return _isPov; }
            set
            {
                _isPov = value;
                NotifyPropertyChanged(nameof(IsPOV));
            }
        }

        public bool IsPrenatal
        {
            get { return _isPrenatal; }
            set
            {
                _isPrenatal = value;
                NotifyPropertyChanged(nameof(IsPrenatal));
            }
        }

        public bool IsRecordStub
        {
            get { return _isRecordStub; }
            set
            {
                _isRecordStub = value;
                NotifyPropertyChanged(nameof(IsRecordStub));
            }
        }

        /// <summary>
        /// DateTime.MinValue is LastEdit's unset value, so it shows as an empty string instead of a
        /// formatted minimum date.
        /// </summary>
        public string LastDateText
        {
            get
            {
                if (LastEdit == DateTime.MinValue)
                    return string.Empty;
                return LastEdit.ToShortDateString();
            }
        }

        public DateTime LastEdit
        {
            get { return _enteredDate; }
            set
            {
                _enteredDate = value;
                NotifyPropertyChanged(nameof(LastEdit));
                // LastDateText is derived from LastEdit, so its notice is raised together with
                // LastEdit's.
                NotifyPropertyChanged(nameof(LastDateText));
                this._raiseDetailTextChanged();
            }
        }

        public DateTime LastInpatientVisit
        {
            get { return _lastInpatientVisit; }
            set
            {
                _lastInpatientVisit = value;
                NotifyPropertyChanged(nameof(LastInpatientVisit));
            }
        }

        /// <summary>
        /// A null value is stored but leaves the four laterality flags as they were. Any other
        /// value goes through SetLaterality, which may replace the stored text with an empty string
        /// before the notice below is raised.
        /// </summary>
        public string Laterality
        {
            set
            {
                _laterality = value;
                if (_laterality != null)
                    SetLaterality(value);
                NotifyPropertyChanged(nameof(Laterality));
            }
            get { return _laterality; }
        }

        public bool LateralityBilateral
        {
            get { return _lateralityBilateral; }
            set
            {
                _lateralityBilateral = value;
                NotifyPropertyChanged(nameof(LateralityBilateral));
            }
        }

        public bool LateralityLeft
        {
            get { return _lateralityLeft; }
            set
            {
                _lateralityLeft = value;
                NotifyPropertyChanged(nameof(LateralityLeft));
            }
        }

        public bool LateralityRight
        {
            get { return _lateralityRight; }
            set
            {
                _lateralityRight = value;
                NotifyPropertyChanged(nameof(LateralityRight));
            }
        }

        public bool LateralityUnspecified
        {
            get { return _lateralityUnspecified; }
            set
            {
                _lateralityUnspecified = value;
                NotifyPropertyChanged(nameof(LateralityUnspecified));
            }
        }

        public string Location
        {
            get { return _location; }
            set
            {
                _location = value;
                NotifyPropertyChanged(nameof(Location));
            }
        }

        /// <summary>
        /// Read-only alias of OnsetDate. The OnsetDate setter raises its notice.
        /// </summary>
        public IPDate Onset => OnsetDate;

        public IPDate OnsetDate
        {
            get { return _onsetDate; }
            set
            {
                _onsetDate = value;
                NotifyPropertyChanged(nameof(OnsetDate));
                // Onset and OnsetText both read OnsetDate, so each gets a notice whenever the
                // onset changes.
                NotifyPropertyChanged(nameof(Onset));
                NotifyPropertyChanged(nameof(OnsetText));
                this._raiseDetailTextChanged();
            }
        }

        /// <summary>
        /// Null when no onset date is set, because of the null-conditional access.
        /// </summary>
        public string OnsetText => Onset?.Display;

        public string OriginalProviderText
        {
            get { return _originalProviderText; }
            set
            {
                _originalProviderText = value;
                NotifyPropertyChanged(nameof(OriginalProviderText));
            }
        }

        public string PIP
        {
            get { return _pip; }
            set
            {
                _pip = value;
                NotifyPropertyChanged(nameof(PIP));
            }
        }

        public bool POVEver
        {
            get { return _povEver; }
            set
            {
                _povEver = value;
                NotifyPropertyChanged(nameof(POVEver));
            }
        }

        public string POVIEN
        {
            get { return _povIen; }
            set
            {
                _povIen = value;
                NotifyPropertyChanged(nameof(POVIEN));
            }
        }

        public int? Priority
        {
            get { return _priority; }
            set
            {
                _priority = value;
                NotifyPropertyChanged(nameof(Priority));
            }
        }

        public string ProblemID
        {
            get { return _problemID; }
            set
            {
                _problemID = value;
                NotifyPropertyChanged(nameof(ProblemID));
                this._raiseDetailTextChanged();
            }
        }

        /// <summary>
        /// Joins both texts with a pipe when both are present: SNOMEDDesc "A" with ProviderText "B"
        /// gives "A|B". With only provider text it returns that text alone; otherwise it returns
        /// SNOMEDDesc, which may itself be null or empty.
        /// </summary>
        public override string ProblemText
        {
            get
            {
                if (!string.IsNullOrEmpty(ProviderText))
                {
                    if (!string.IsNullOrEmpty(SNOMEDDesc))
                        return $"{SNOMEDDesc}|{ProviderText}";
                    return ProviderText;
                }
                return SNOMEDDesc;
            }
        }

        public string ProviderText
        {
            get { return _providerText; }
            set
            {
                _providerText = value;
                NotifyPropertyChanged(nameof(ProviderText));
                // ProblemText reads ProviderText, so ProblemText is re-announced whenever
                // ProviderText changes; SNOMEDDesc does the same below.
                NotifyPropertyChanged(nameof(ProblemText));
                this._raiseDetailTextChanged();
            }
        }

        public List<QualifierRecord> Qualifiers
        {
            get { return _qualifiers; }
            // Only the constructor replaces the list. Other code adds to or edits the existing
            // list, and ToRecords writes one Q row per entry in it.
            private set
            {
                _qualifiers = value;
                NotifyPropertyChanged(nameof(Qualifiers));
            }
        }

        public ReadinessRecord ReadinessToLearn
        {
            get { return _readinessToLearn; }
            set
            {
                _readinessToLearn = value;
                NotifyPropertyChanged(nameof(ReadinessToLearn));
            }
        }

        public ObservableCollection<Referral> Referrals
        {
            get { return _referrals; }
            set
            {
                _referrals = value;
                NotifyPropertyChanged(nameof(Referrals));
            }
        }

        public bool RequireAbNorm
        {
            get { return _requireAbNorm; }
            set
            {
                _requireAbNorm = value;
                NotifyPropertyChanged(nameof(RequireAbNorm));
            }
        }

        public bool RequireLaterality
        {
            get { return _requireLaterality; }
            set
            {
                _requireLaterality = value;
                NotifyPropertyChanged(nameof(RequireLaterality));
            }
        }

        public ObservableCollection<ServiceRecord> Services
        {
            get { return _services; }
            set
            {
                _services = value;
                NotifyPropertyChanged(nameof(Services));
            }
        }

        /// <summary>
        /// Overrides only to add the detail-text refresh on set; the value itself stays in the base
        /// class.
        /// </summary>
        public override string SNOMEDConceptID
        {
            get => base.SNOMEDConceptID;
            set
            {
                base.SNOMEDConceptID = value;
                _raiseDetailTextChanged();
            }
        }

        public string SNOMEDDesc
        {
            get { return _snomedDesc; }
            set
            {
                _snomedDesc = value;
                NotifyPropertyChanged(nameof(SNOMEDDesc));
                NotifyPropertyChanged(nameof(ProblemText));
                this._raiseDetailTextChanged();
            }
        }

        public string SNOMEDDescID
        {
            get { return _snomedDescID; }
            set
            {
                _snomedDescID = value;
                NotifyPropertyChanged(nameof(SNOMEDDescID));
                this._raiseDetailTextChanged();
            }
        }

        public ProblemStatus Status
        {
            get { return _status; }
            set
            {
                // PersonalHx is never stored. Instead it sets IsPersonalHistory and stores
                // Inactive, so Status reads Inactive afterwards and ToRecords later writes class P
                // from the flag. The check compares references, so only that exact ProblemStatus
                // instance triggers the mapping.
                if (ReferenceEquals(value, ProblemStatus.PersonalHx))
                {
                    IsPersonalHistory = true;
                    _status = ProblemStatus.Inactive;
                }
                else
                {
                    _status = value;
                }

                NotifyPropertyChanged(nameof(Status));
                NotifyPropertyChanged(nameof(StatusText));
                this._raiseDetailTextChanged();
            }
        }

        /// <summary>
        /// Upper-cases the status name, so a name of "Chronic" would display as "CHRONIC". It is
        /// null when Status or its Name is null.
        /// </summary>
        public string StatusText => Status?.Name?.ToUpper();

        public List<TreatmentRecord> Treatments
        {
            get { return _treatments; }
            set
            {
                _treatments = value;
                NotifyPropertyChanged(nameof(Treatments));
            }
        }

        /// <summary>
        /// Lazy projection of each treatment's SNOMEDDesc, evaluated again on every enumeration, so
        /// HasCommitments always sees the current Treatments list.
        /// </summary>
        public IEnumerable<string> TreatmentSummary => Treatments.Select(t => t.SNOMEDDesc);

        public Visit Visit
        {
            get { return _vist; }
            set
            {
                _vist = value;
                NotifyPropertyChanged(nameof(Visit));
            }
        }

        public ObservableCollection<VisitInstruction> VisitInstructions
        {
            get { return _visitInstructions; }
            set
            {
                _visitInstructions = value;
                NotifyPropertyChanged(nameof(VisitInstructions));
            }
        }
        /// <summary>
        /// Builds an unsaved entry from a document problem. The document's problem text becomes
        /// SNOMEDDesc, the onset is converted by IPDate.ToIPDate, the status starts at Chronic, and
        /// the site handle and inpatient flag come from the current context. ProblemID is set to
        /// "-", whose pieces split on "-" are both empty, so ToRecords sends an empty problem IEN
        /// for it.
        /// </summary>
        public static RpmsProblemRecord FromSourceRecord(SourceProblemRecord sourceProblem)
        {

            // The initializer runs after the constructor, so Status moves from Loading to Chronic,
            // and the Visit created by the constructor is replaced by a new one.
            var rpmsProblemRecord = new RpmsProblemRecord()
            {
                Location = Context.Site.Handle.ToString(),
                IsInpatient = Context.Encounter.Inpatient,
                ProblemID = "-",
                SNOMEDDesc = sourceProblem.ProblemText,
                OnsetDate = IPDate.ToIPDate(sourceProblem.Onset),
                SNOMEDConceptID = sourceProblem.SNOMEDConceptID,
                CdaDocumentRecord = sourceProblem.CdaDocument,
                Status = ProblemStatus.Chronic,
                Visit = new Visit()
            };
            // The audit comment takes its problem IEN from the new record before anything here
            // assigns one, and its timestamp from the session's host date and time. Its narrative
            // writes the document's creation date as two-digit month and day with a four-digit
            // year, then names the document's Source value.
            CommentRecord cr = new CommentRecord
            {
                ProblemIEN = Utility.StrToIntDef(rpmsProblemRecord.IEN, 0),
                FacilityIEN = Context.Site.Handle,
                Author = Context.User.Name,
                EnteredDate = Context.Session.HostDateTime,
                Narrative = "This problem was reconciled from CCDA " + sourceProblem.CdaDocument.CreatedDate.ToString("MM/dd/yyyy") + " submitted by " + sourceProblem.Source + "."
            };
            // Comments was created empty by the constructor, so this audit comment is always the
            // first comment on the new entry.
            rpmsProblemRecord.Comments.Add(cr);
            return rpmsProblemRecord;

        }
        /// <summary>
        /// Produces caret-joined rows in a fixed order: one P row with the problem fields, then an
        /// A row when asthma data is present, then one Q row per qualifier. It also writes back
        /// into the record: Class is reset from IsPersonalHistory, and qualifiers with an empty
        /// term are marked for deletion.
        /// </summary>
        public static IList<string> ToRecords(RpmsProblemRecord record)
        {
            var returnList = new List<string>();
            // Takes the problem IEN from the second "-"-separated piece of ProblemID and falls
            // back to the first piece when the second is empty. A ProblemID of "-" yields an empty
            // IEN either way.
            var problemIEN = record.ProblemID.Piece("-", 2);
            if (problemIEN == "")
                problemIEN = record.ProblemID.Piece("-", 1);

            // Recomputed on every call from IsPersonalHistory, overwriting any earlier Class. "P"
            // marks a personal-history problem; otherwise the value is empty.
            record.Class = record.IsPersonalHistory ? "P" : "";
            // A null status is sent as the Episodic status name rather than left blank.
            string status = record.Status != null ? record.Status.Name : ProblemStatus.Episodic.Name;
            // Field order after the P tag: concept ID, description ID, provider text, ICD, site
            // handle, onset from ToFMDate (empty when there is no onset), status, class, problem
            // IEN, priority, inpatient-diagnosis flag (1 or 0), then laterality. A null priority
            // prints as empty because a null int? formats to an empty string. Laterality is
            // blanked when it is null or contains 261665006, the same code SetLaterality treats as
            // unspecified.
            AddRecRow(returnList,
 "P",
 record.SNOMEDConceptID,
 record.SNOMEDDescID,
 record.ProviderText,
 record.ICD,
 Context.Site.Handle.ToString(),
 record.OnsetDate == null ? "" : record.OnsetDate.ToFMDate().ToString(CultureInfo.CurrentCulture),
 status,
 record.Class,
 problemIEN,
 record.Priority.ToString(),
 record.IsInpatientDx ? "1" : "0",
 record.Laterality?.Contains("261665006") == false ? record.Laterality : "");
            // The A row is written only when an asthma classification object exists and either its
            // Classification is non-empty or AsthmaControl is non-empty. Its fields are
            // classification, control and VAsthmaIEN, in that order.
            if (record.AsthmaClassification != null && (!string.IsNullOrEmpty(record.AsthmaClassification.Classification) || !string.IsNullOrEmpty(record.AsthmaControl)))
            {
                AddRecRow(returnList,
                    "A",
                    record.AsthmaClassification.Classification,
                    record.AsthmaControl,
                    record.AsthmaClassification.VAsthmaIEN == 0 ? "" : record.AsthmaClassification.VAsthmaIEN.ToString());
            }

            // Each qualifier gives Q followed by type, IEN, concept ID, entered-by IEN, entered
            // date and delete flag, in the list's own order.
            foreach (var qual in record.Qualifiers)
            {
                // A qualifier whose Term is exactly the empty string gets Delete "1" on the
                // qualifier object itself before its row is built, so the flag stays on the record
                // after this call; a null Term is not flagged.
                if (qual.Term == "")
                    qual.Delete = "1";
                AddRecRow(returnList,
                    "Q",
                    qual.Type,
                    qual.IEN == 0 ? "" : qual.IEN.ToString(),
                    qual.SNOMEDConceptID,
                    qual.EnteredByIEN.ToString(),
                    qual.EnteredDate,
                    qual.Delete);
            }

            return returnList;
        }


        /// <summary>
        /// Clears all four flags, then sets at most one of them from the codes found in the text;
        /// text that matches none of the listed codes leaves all four false. The checks run in
        /// order, so a value containing several codes takes the first matching branch.
        /// </summary>
        public void SetLaterality(string laterality)
        {
            _lateralityUnspecified = false;
            _lateralityLeft = false;
            _lateralityRight = false;
            _lateralityBilateral = false;

            // Empty text, a bare pipe, anything containing 261665006, or exactly 272741003 with or
            // without a trailing pipe counts as unspecified. In that case the stored laterality
            // text is also cleared, so Laterality reads empty afterwards.
            if (laterality == "" || laterality == "|" ||
               laterality.Contains("261665006") || laterality == "272741003"
               || laterality == "272741003|")
            {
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

        /// <summary>
        /// Maps display labels to current values, in insertion order. Every value except Last Edit
        /// comes from a property whose setter, or for ProblemText whose inputs' setters, call
        /// _raiseDetailTextChanged; Last Edit comes from LastDateText, which reads LastEdit.
        /// </summary>
        protected override Dictionary<string, string> GetRowDetailMap()
        {
            var map = new Dictionary<string, string>
            {
                ["Problem ID:"] = ProblemID,
                ["Problem:"] = ProblemText,
                ["ID:"] = ID,
                ["Mapped ICD:"] = ICD,
                ["Status:"] = StatusText,
                ["Description:"] = SNOMEDDesc,
                ["Onset:"] = OnsetText,
                ["Last Edit:"] = LastDateText,
                ["Recorded By:"] = EnteredBy,
                ["Concept Code:"] = SNOMEDConceptID,
                ["Desc Code:"] = SNOMEDDescID,
            };
            return map;
        }

        /// <summary>
        /// Joins the fields with "^" and appends the result. string.Join writes null fields as
        /// empty text, so each field keeps its position even when a value is missing.
        /// </summary>
        private static void AddRecRow(IList<string> recRows, params string[] rowData)
        {
            var data = string.Join("^", rowData);
            recRows.Add(data);
        }
    }

    /// <summary>
    /// Specializes the generic details view model for stored problems versus document problems,
    /// adding only named command properties.
    /// </summary>
    public class ProblemDetailsViewModel : DetailsViewModel<RpmsProblemRecord, SourceProblemRecord>
    {
        public ProblemDetailsViewModel(IProvideReconcileCommands commandProvider,
            IEnumerable<RpmsProblemRecord> rpmsObjects,
            IEnumerable<SourceProblemRecord> sourceObjects) : base(commandProvider, rpmsObjects, sourceObjects){}
        /// <summary>
        /// Each command property forwards to the matching command on the provider passed to the
        /// base constructor and reads it anew on every get, so each binding name here maps
        /// one-to-one to a provider command.
        /// </summary>
        public System.Windows.Input.ICommand ProblemChangeCommand => CommandProvider.RpmsChangeCommand;
        public System.Windows.Input.ICommand ProblemDeleteCommand => CommandProvider.RpmsDeleteCommand;
        public System.Windows.Input.ICommand ProblemReviewedNoActionCommand => CommandProvider.RpmsReviewedNoActionCommand;
        public System.Windows.Input.ICommand SourceProbAddCommand => CommandProvider.SourceAddCommand;
        public System.Windows.Input.ICommand SourceProbDoNotAddNotClinicallySignificantCommand => CommandProvider.SourceDoNotAddNotSignificantCommand;
        public System.Windows.Input.ICommand SourceProbDoNotAddRedundantCommand => CommandProvider.SourceDoNotAddRedundantCommand;
    }
}
