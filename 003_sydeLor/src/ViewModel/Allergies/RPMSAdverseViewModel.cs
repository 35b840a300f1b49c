/*
 * Holds one allergy record from the local health record, which may first be created as a stub with
 * only a few fields and be filled in later. Most text setters raise a change notification and then
 * call _raiseDetailTextChanged so the detail text follows the data. Status, IEN, AllergyId, the
 * action code, and the sign/symptom list and object setters do not make that call.
 * ReconciledAdverseViewModel watches IsRecordStub so it can copy this record once its details
 * arrive.
 */
using System;
using System.Collections.Generic;
using sydeLor.Model;

namespace sydeLor.ViewModel.Allergies
{
    public class RPMSAdverseViewModel : AllergyBaseVm, IMayBeStub
    {
        private string _allergyId;

        /// <summary>
        /// Backs AllergyInactiveTimeStamp.
        /// </summary>
        private string _allergyInactiveTimeSwap;

        private string _comments;

        private string _drugClasses;

        private string _event;

        private string _ien;

        private string _inactivatedBy;

        private string _inactivationDate;

        private string _inactivationReason;

        private string _ingredients;

        private bool _isRecordStub;

        private string _lastModified;

        private string _observedHistorical;

        private string _originated;

        private string _originationDate;

        /// <summary>
        /// Set by the ReconciledAdverseViewModel constructor to the row built from this record.
        /// </summary>
        private ReconciledAdverseViewModel _reconciledRecord;

        private RpmsActions _rpmsActionCode = RpmsActions.ReviewedNoAction;

        /// <summary>
        /// Starts empty rather than null, so SignsSymptoms can join it before any names are set.
        /// </summary>
        private List<string> _signsAndSymptomNames = new List<string>();

        private IList<string> _signsSymptomsList;

        private List<SignSymptom> _signsSymptomsObject;

        private string _source;

        private string _status;

        private string _verified;

        private string _verifiedBy;

        public RPMSAdverseViewModel()
        {
        }

        public string AllergyId
        {
            get => _allergyId;
            set
            {
                _allergyId = value;
                NotifyPropertyChanged(nameof(AllergyId));
            }
        }

        public string AllergyInactiveTimeStamp
        {
            get => _allergyInactiveTimeSwap;
            set
            {
                _allergyInactiveTimeSwap = value;
                NotifyPropertyChanged(nameof(AllergyInactiveTimeStamp));
            }
        }

        /// <summary>
        /// Like most text setters here, this one also calls _raiseDetailTextChanged after its own
        /// notification, since the value appears in GetRowDetailMap.
        /// </summary>
        public string Comments
        {
            get => _comments;
            set
            {
                _comments = value;
                NotifyPropertyChanged(nameof(Comments));
                _raiseDetailTextChanged();
            }
        }

        public string DrugClasses
        {
            get => _drugClasses;
            set
            {
                _drugClasses = value;
                NotifyPropertyChanged(nameof(DrugClasses));
                _raiseDetailTextChanged();
            }
        }

        public string Event
        {
            get => _event;
            set
            {
                _event = value;
                NotifyPropertyChanged(nameof(Event));
                _raiseDetailTextChanged();
            }
        }

        public string IEN
        {
            get => _ien;
            set
            {
                _ien = value;
                NotifyPropertyChanged(nameof(IEN));
            }
        }

        public string InactivatedBy
        {
            get => _inactivatedBy;
            set
            {
                _inactivatedBy = value;
                NotifyPropertyChanged(nameof(InactivatedBy));
                _raiseDetailTextChanged();
            }
        }

        public string InactivationDate
        {
            get => _inactivationDate;
            set
            {
                _inactivationDate = value;
                NotifyPropertyChanged(nameof(InactivationDate));
                _raiseDetailTextChanged();
            }
        }

        public string InactivationReason
        {
            get => _inactivationReason;
            set
            {
                _inactivationReason = value;
                NotifyPropertyChanged(nameof(InactivationReason));
                _raiseDetailTextChanged();
            }
        }

        public string Ingredients
        {
            get => _ingredients;
            set
            {
                _ingredients = value;
                NotifyPropertyChanged(nameof(Ingredients));
                _raiseDetailTextChanged();
            }
        }

        /// <summary>
        ///     Whether or not this instance was only partially loaded for speed, and needs additional data loaded.
        ///     This class can be populated with a few piece of valuable detail outside the constructor.
        /// </summary>
        public bool IsRecordStub
        {
            get => _isRecordStub;

            set
            {
                // Change handlers run while this lock is held, including
                // WatchForRecordDetailsFilled. The reconciled row's constructor takes the same
                // lock while it checks the flag and subscribes, so it sees either the new flag or
                // the event that announces it.
                lock (this)
                {
                    _isRecordStub = value;
                    NotifyPropertyChanged(nameof(IsRecordStub));
                }
            }
        }

        /// <summary>
        /// Turns LastModified into a short date. It keeps the text before the first "by" less four
        /// characters, then the part before any '@', reads that with Convert.ToDateTime under the
        /// current culture, and returns ToShortDateString. For example, "03/15/2021@14:30" has no
        /// "by", splits to "03/15/2021", and comes back in the culture's short format. Null or
        /// empty gives an empty string, and text Convert.ToDateTime cannot read makes it throw a
        /// FormatException.
        /// </summary>
        public string LastDate
        {
            get
            {
                if (string.IsNullOrEmpty(LastModified))
                    return string.Empty;

                var i = LastModified.IndexOf("by", StringComparison.Ordinal);
                var lastDateTime = i > 0 ? LastModified.Substring(0, i - 4) : LastModified;
                DateTime dt;
                if (lastDateTime.Contains("@"))
                    lastDateTime = lastDateTime.Split('@')[0];
                dt = Convert.ToDateTime(lastDateTime);
                return dt.ToShortDateString();
            }
        }

        public string LastModified
        {
            get => _lastModified;

            set
            {
                _lastModified = value;
                NotifyPropertyChanged(nameof(LastModified));
                _raiseDetailTextChanged();
            }
        }

        public string ObservedHistorical
        {
            get => _observedHistorical;

            set
            {
                _observedHistorical = value;
                NotifyPropertyChanged(nameof(ObservedHistorical));
                _raiseDetailTextChanged();
            }
        }

        public string Originated
        {
            get => _originated;

            set
            {
                _originated = value;
                NotifyPropertyChanged(nameof(Originated));
                _raiseDetailTextChanged();
            }
        }

        public string OriginationDate
        {
            get => _originationDate;

            set
            {
                _originationDate = value;
                NotifyPropertyChanged(nameof(OriginationDate));
                _raiseDetailTextChanged();
            }
        }

        public ReconciledAdverseViewModel ReconciledRecord
        {
            get => _reconciledRecord;
            set
            {
                _reconciledRecord = value;
                NotifyPropertyChanged(nameof(ReconciledRecord));
            }
        }

        public string RpmsAction => _rpmsActionCode.Text();

        public RpmsActions RpmsActionCode
        {
            get => _rpmsActionCode;
            set
            {
                _rpmsActionCode = value;

                // RpmsAction is computed from the code, so it is raised along with it; unlike the
                // reconciled row, no exclusion check runs here.
                NotifyPropertyChanged(nameof(RpmsActionCode));
                NotifyPropertyChanged(nameof(RpmsAction));
            }
        }

        /// <summary>
        /// Replacing the list also raises SignsSymptoms, because that text is joined from it;
        /// adding names to the existing list in place raises nothing.
        /// </summary>
        public List<string> SignsSymptomNames
        {
            get => _signsAndSymptomNames;

            set
            {
                _signsAndSymptomNames = value;
                NotifyPropertyChanged(nameof(SignsSymptomNames));
                NotifyPropertyChanged(nameof(SignsSymptoms));
                _raiseDetailTextChanged();
            }
        }

        /// <summary>
        /// Joins the names with ", ": Rash and Hives give "Rash, Hives", and an empty list gives an
        /// empty string.
        /// </summary>
        public string SignsSymptoms => string.Join(", ", SignsSymptomNames.ToArray());

        public IList<string> SignsSymptomsList
        {
            get => _signsSymptomsList;

            set
            {
                _signsSymptomsList = value;
                NotifyPropertyChanged(nameof(SignsSymptomsList));
            }
        }

        /// <summary>
        /// Structured signs and symptoms, kept apart from SignsSymptomNames. The reconciled row
        /// copies this into its SignsAndSymptoms and copies the joined names text separately, so
        /// setting one here does not update the other.
        /// </summary>
        public List<SignSymptom> SignsSymptomsObject
        {
            get => _signsSymptomsObject;
            set
            {
                _signsSymptomsObject = value;
                NotifyPropertyChanged(nameof(SignsSymptomsObject));
            }
        }

        public string Source
        {
            get => _source;

            set
            {
                _source = value;
                NotifyPropertyChanged(nameof(Source));
                _raiseDetailTextChanged();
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
                _raiseDetailTextChanged();
            }
        }

        public string VerifiedBy
        {
            get => _verifiedBy;

            set
            {
                _verifiedBy = value;
                NotifyPropertyChanged(nameof(VerifiedBy));
                _raiseDetailTextChanged();
            }
        }

        /// <summary>
        /// Pairs each display label, ending in a colon, with its current value. A value may be
        /// null, as on a stub before its details are filled.
        /// </summary>
        protected override Dictionary<string, string> GetRowDetailMap()
        {
            return new Dictionary<string, string>
            {
                {"Causative Agent:", CausativeAgent},
                {"Event:", Event},
                {"Signs/Symptoms:", SignsSymptoms},
                {"Drug Classes:", DrugClasses},
                {"Ingredients:", Ingredients},
                {"Originated:", Originated},
                {"Originated Date:", OriginationDate},
                {"Verified:", Verified},
                {"Verified By:", VerifiedBy},
                {"Observed/Historical:", ObservedHistorical},
                {"Source:", Source},
                {"Inactivation Date:", InactivationDate},
                {"Inactivation Reason:", InactivationReason},
                {"Inactivated By:", InactivatedBy},
                {"Comments:", Comments},
                {"Last Modified:", LastModified}
            };
        }
    }
}
