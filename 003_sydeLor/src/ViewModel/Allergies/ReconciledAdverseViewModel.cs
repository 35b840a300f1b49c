/*
 * Builds one reconciled allergy row from a local record (RPMSAdverseViewModel) and the outside
 * source entries merged into it, and holds the clinician's chosen action for each side. The
 * constructor links the record and this row to each other and copies the record's fields. When the
 * record is still a stub, the row shows a loading placeholder and subscribes to the record's
 * change events so the copy is redone once the details arrive. The RPMS and CCDA action setters
 * may reset each other, and Actions combines both codes into one display string.
 */
using System.Collections.Generic;
using sydeLor.Model;
using sydeLor.Model.Allergies;
using ViewModelBase = CDACommon.ViewModel.BaseViewModel;
using System.ComponentModel;
using System;

namespace sydeLor.ViewModel.Allergies
{
    public class ReconciledAdverseViewModel : AllergyBaseVm, IReconciledObject
    {
        /// <summary>
        /// Source entries merged into this row; AddReconciledSourceAllergy adds each at most once,
        /// and ReconciledSources hands out this same list.
        /// </summary>
        private readonly List<SourceAdverseReactionViewModel> _reconciledSources = new List<SourceAdverseReactionViewModel>();

        /// <summary>
        /// Starts as Blank, so Actions shows only the RPMS text until a CCDA action is chosen.
        /// </summary>
        private CcdaActions _ccdaActionCode = CcdaActions.Blank;

        private string _allergyInactiveTimeStamp;

        private CausativeAgent _causativeAgentObject;

        private string _comments;

        private string _drugClasses;

        private string _enteredInErrorComment;

        private string _event;

        private AllergyEventType _eventType;

        private string _inactivatedBy;

        private string _inactivationDate;

        private string _inactivationReason;

        private string _ingredients;

        private bool _isSigned;

        private string _lastModified;

        private string _observedHistorical;

        private string _originated;

        private string _originationDate;

        private List<PatientSignSymptom> _patientSignsAndSymptoms;

        private ReactionType _reaction;

        /// <summary>
        /// Starts as ReviewedNoAction; FillFromRecord overwrites it with the local record's code.
        /// </summary>
        private RpmsActions _rpmsActionCode = RpmsActions.ReviewedNoAction;

        private List<SignSymptom> _signsAndSymptoms;

        private string _signsSymptoms;

        private string _source;

        private string _status;

        private string _verified;

        private string _verifiedBy;

        public ReconciledAdverseViewModel()
        {
        }

        /// <summary>
        /// Links both ways: the record's ReconciledRecord points back here, so code holding either
        /// side can reach the other.
        /// </summary>
        public ReconciledAdverseViewModel(RPMSAdverseViewModel rpmsItem)
        {
            RPMSRecord = rpmsItem;
            rpmsItem.ReconciledRecord = this;

            // Locks the same object that the record's IsRecordStub setter locks while it raises
            // its change event, so the stub flag can't flip between the check below and the
            // subscription, and the filled-in notice can't be missed.
            lock (RPMSRecord)
            {
                if (RPMSRecord.IsRecordStub)
                {
                    // Copies whatever the stub already holds so known fields show at once; the
                    // placeholder set next overwrites only CausativeAgent.
                    FillFromRecord();

                    // For now, to make it look like we are still loading while the queried details come in.  Eventually will be better to show ... indicators on each attached detail
                    CausativeAgent = "Loading...";
                    // WatchForRecordDetailsFilled reruns FillFromRecord when IsRecordStub turns
                    // false, which also replaces the placeholder with the real agent.
                    RPMSRecord.PropertyChanged += WatchForRecordDetailsFilled;
                }
                else
                {
                    FillFromRecord();
                }
            }
        }

        /// <summary>
        /// Builds the text from both action codes. With CCDA Blank, only the RPMS text is shown.
        /// With RPMS ReviewedNoAction and CCDA Added or NotSignificant, only the CCDA text is
        /// shown. Every other case gives the RPMS text, " | ", then the CCDA text. For example,
        /// ReviewedNoAction with Blank yields just the ReviewedNoAction text.
        /// </summary>
        public string Actions
        {
            get
            {
                if (CcdaActionCode == CcdaActions.Blank) return RpmsAction;
                if (RpmsActionCode == RpmsActions.ReviewedNoAction &&
                    (CcdaActionCode == CcdaActions.Added || CcdaActionCode == CcdaActions.NotSignificant))
                    return CcdaAction;
                return RpmsAction + " | " + CcdaAction;
            }
        }

        public string AllergyId { get; set; }

        public string AllergyInactiveTimeStamp
        {
            get => _allergyInactiveTimeStamp;
            set
            {
                _allergyInactiveTimeStamp = value;
                NotifyPropertyChanged(nameof(AllergyInactiveTimeStamp));
            }
        }

        public ARMatchItemViewModel ARMatchItem { get; set; }

        public CausativeAgent CausativeAgentObject
        {
            get => _causativeAgentObject;
            set
            {
                _causativeAgentObject = value;
                NotifyPropertyChanged(nameof(CausativeAgentObject));
            }
        }

        /// <summary>
        /// Comes from the Text extension on the enum, so it changes whenever CcdaActionCode does,
        /// which is why that setter also raises CcdaAction.
        /// </summary>
        public string CcdaAction => _ccdaActionCode.Text();

        public CcdaActions CcdaActionCode
        {
            get => _ccdaActionCode;
            set
            {
                _ccdaActionCode = value;
                // When the new CCDA action rules out an RPMS action, the RPMS side is reset
                // through its setter, which raises its own notifications and runs its own
                // exclusion check.
                if (_ccdaActionCode.ExcludesRpmsCode())
                    RpmsActionCode = RpmsActions.ReviewedNoAction;

                // Actions is derived from both codes, so it is raised here as well as from the
                // RPMS setter.
                NotifyPropertyChanged(nameof(CcdaActionCode));
                NotifyPropertyChanged(nameof(CcdaAction));
                NotifyPropertyChanged(nameof(Actions));
            }
        }

        public string CdaImageIen { get; set; }

        public string Comments
        {
            get => _comments;
            set
            {
                _comments = value;
                NotifyPropertyChanged(nameof(Comments));
            }
        }

        public string DrugClasses
        {
            get => _drugClasses;
            set
            {
                _drugClasses = value;
                NotifyPropertyChanged(nameof(DrugClasses));
            }
        }

        public string EnteredInErrorComment
        {
            get => _enteredInErrorComment;
            set
            {
                _enteredInErrorComment = value;
                NotifyPropertyChanged(nameof(EnteredInErrorComment));
            }
        }

        public string Event
        {
            get => _event;
            set
            {
                _event = value;
                NotifyPropertyChanged(nameof(Event));
            }
        }

        public AllergyEventType EventType
        {
            get => _eventType;
            set
            {
                _eventType = value;
                NotifyPropertyChanged(nameof(EventType));
            }
        }

        public string InactivatedBy

        {
            get => _inactivatedBy;
            set
            {
                _inactivatedBy = value;
                NotifyPropertyChanged(nameof(InactivatedBy));
            }
        }

        public string InactivationDate
        {
            get => _inactivationDate;
            set
            {
                _inactivationDate = value;
                NotifyPropertyChanged(nameof(InactivationDate));
            }
        }

        public string InactivationReason
        {
            get => _inactivationReason;
            set
            {
                _inactivationReason = value;
                NotifyPropertyChanged(nameof(InactivationReason));
            }
        }

        public string Ingredients
        {
            get => _ingredients;
            set
            {
                _ingredients = value;
                NotifyPropertyChanged(nameof(Ingredients));
            }
        }

        /// <summary>
        ///     Whether or not this allergy is signed
        /// </summary>
        public bool IsSigned
        {
            get => _isSigned;

            set
            {
                _isSigned = value;

                NotifyPropertyChanged(nameof(IsSigned));
            }
        }

        /// <summary>
        /// Returns LastModified cut before the first ordinal "by", less the four characters ahead
        /// of it. If "by" starts at index 20, Substring(0, 16) returns the first 16 characters.
        /// When "by" is absent or at index 0, the whole string comes back. LastModified must not be
        /// null here.
        /// </summary>
        public string LastDate
        {
            get
            {
                var i = LastModified.IndexOf("by", StringComparison.Ordinal);
                return i > 0 ? LastModified.Substring(0, i - 4) : LastModified;
            }
        }

        public string LastModified
        {
            get => _lastModified;
            set
            {
                _lastModified = value;
                NotifyPropertyChanged(nameof(LastModified));
                NotifyPropertyChanged(nameof(LastDate));
            }
        }

        public string ObservedHistorical
        {
            get => _observedHistorical;
            set
            {
                _observedHistorical = value;
                NotifyPropertyChanged(nameof(ObservedHistorical));
            }
        }

        public string Originated
        {
            get => _originated;
            set
            {
                _originated = value;
                NotifyPropertyChanged(nameof(Originated));
            }
        }

        public string OriginationDate
        {
            get => _originationDate;
            set
            {
                _originationDate = value;
                NotifyPropertyChanged(nameof(OriginationDate));
            }
        }

        public List<PatientSignSymptom> PatientSignsAndSymptoms
        {
            get => _patientSignsAndSymptoms;
            set
            {
                _patientSignsAndSymptoms = value;
                NotifyPropertyChanged(nameof(PatientSignsAndSymptoms));
            }
        }

        public ReactionType Reaction
        {
            get => _reaction;
            set
            {
                _reaction = value;
                NotifyPropertyChanged(nameof(Reaction));
            }
        }

        /// <summary>
        ///     This list of <see cref="SourceAdverseReactionViewModel" /> objects are combined together into this reconciled
        ///     object
        /// </summary>
        public List<SourceAdverseReactionViewModel> ReconciledSources => _reconciledSources;

        public string RpmsAction => _rpmsActionCode.Text();

        public RpmsActions RpmsActionCode
        {
            get => _rpmsActionCode;
            set
            {
                _rpmsActionCode = value;
                // ExcludesCcdaCode is given the current CCDA code; when it reports a conflict, the
                // CCDA side is cleared to Blank through its setter.
                if (_rpmsActionCode.ExcludesCcdaCode(CcdaActionCode))
                    CcdaActionCode = CcdaActions.Blank;

                NotifyPropertyChanged(nameof(RpmsActionCode));
                NotifyPropertyChanged(nameof(RpmsAction));
                NotifyPropertyChanged(nameof(Actions));
            }
        }

        public RPMSAdverseViewModel RPMSRecord { get; set; }


        public List<SignSymptom> SignsAndSymptoms
        {
            get => _signsAndSymptoms;
            set
            {
                _signsAndSymptoms = value;
                NotifyPropertyChanged(nameof(SignsAndSymptoms));
            }
        }

        public string SignsSymptoms
        {
            get => _signsSymptoms;
            set
            {
                _signsSymptoms = value;
                NotifyPropertyChanged(nameof(SignsSymptoms));
            }
        }

        public string Source
        {
            get => _source;
            set
            {
                _source = value;
                NotifyPropertyChanged(nameof(Source));
            }
        }

        public string Status
        {
            get => _status;
            set
            {
                _status = value;
                NotifyPropertyChanged(nameof(Status));
            }
        }

        public string Verified
        {
            get => _verified;
            set
            {
                _verified = value;
                NotifyPropertyChanged(nameof(Verified));
            }
        }

        public string VerifiedBy
        {
            get => _verifiedBy;
            set
            {
                _verifiedBy = value;
                NotifyPropertyChanged(nameof(VerifiedBy));
            }
        }

        /// <summary>
        /// Uses List.Contains, so adding the same source twice leaves one entry.
        /// </summary>
        public void AddReconciledSourceAllergy(SourceAdverseReactionViewModel ar)
        {
            if (!ReconciledSources.Contains(ar))
                ReconciledSources.Add(ar);
        }

        /// <summary>
        /// Copies the record's fields through the property setters, so each one raises its
        /// notification. It returns without change when there is no record, as after the
        /// parameterless constructor.
        /// </summary>
        private void FillFromRecord()
        {
            if (RPMSRecord == null) return;
            CausativeAgent = RPMSRecord.CausativeAgent;
            SignsSymptoms = RPMSRecord.SignsSymptoms;
            SignsAndSymptoms = RPMSRecord.SignsSymptomsObject;
            Event = RPMSRecord.Event;
            // Assigning through RpmsActionCode runs the exclusion check, which may clear the CCDA
            // action to Blank.
            RpmsActionCode = RPMSRecord.RpmsActionCode;
            AllergyId = RPMSRecord.AllergyId;
            AllergyInactiveTimeStamp = RPMSRecord.AllergyInactiveTimeStamp;
            Comments = RPMSRecord.Comments;
            DrugClasses = RPMSRecord.DrugClasses;
            InactivatedBy = RPMSRecord.InactivatedBy;
            InactivationDate = RPMSRecord.InactivationDate;
            ObservedHistorical = RPMSRecord.ObservedHistorical;
            InactivationReason = RPMSRecord.InactivationReason;
            Ingredients = RPMSRecord.Ingredients;
            LastModified = RPMSRecord.LastModified;
            OriginationDate = RPMSRecord.OriginationDate;
            Originated = RPMSRecord.Originated;
        }

        /// <summary>
        /// Receives every property change on the record but acts only when IsRecordStub becomes
        /// false; it fills this row once and then unsubscribes.
        /// </summary>
        private void WatchForRecordDetailsFilled(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(RPMSAdverseViewModel.IsRecordStub) && !RPMSRecord.IsRecordStub)
            {
                FillFromRecord();
                RPMSRecord.PropertyChanged -=
                    WatchForRecordDetailsFilled; // No reason to keep watching... detail is no longer a stub
            }
        }
    }
}
