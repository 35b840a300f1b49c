/*
 * Editable patient allergy record with a dirty flag. Only the property setters and the sign and
 * symptom collection's change event set HasChanged to true, and only ResetHasChanged clears it.
 * Setters do not compare old and new values, so assigning the same value still counts as a change.
 */
using System;
using System.Collections.ObjectModel;
using NORVOTRO.Model;

namespace sydeLor.Model.Allergies
{
    public class PatientAllergyRecord
    {
        private InformationSource _agentInfoSource;
        private CausativeAgent _causativeAgent;
        private AllergyEventType _eventType;
        private bool _isSigned;
        /// <summary>
        /// These string fields start as empty strings, so their getters return "" rather than null
        /// before any assignment.
        /// </summary>
        private string _ien = "";
        private string _observer = "";
        private string _reactant = "";
        private NatureOfReaction _natureOfReaction;
        private bool _noKnownAllergies;
        private bool _observed;
        private ReactionType _reaction;
        private DateTime? _reactionDate;
        private Severity _severity;
        private bool _verified;

        /// <summary>
        /// The collection is created and subscribed before HasChanged is cleared, so a new record
        /// starts unchanged.
        /// </summary>
        public PatientAllergyRecord()
        {
            SignsSymptoms = new ObservableCollection<PatientSignSymptom>();
            // Adding, removing, replacing or clearing items marks the record changed; edits inside
            // an existing PatientSignSymptom raise no CollectionChanged and are not tracked.
            SignsSymptoms.CollectionChanged += OnCollectionChangedHandler;
            Comments = new WordProcessingField();
            HasChanged = false;
        }

        public InformationSource AgentInfoSource
        {
            get { return _agentInfoSource; }
            set
            {
                _agentInfoSource = value;
                HasChanged = true;
            }
        }

        public CausativeAgent CausativeAgent
        {
            get { return _causativeAgent; }
            set
            {
                _causativeAgent = value;
                HasChanged = true;
            }
        }

        /// <summary>
        /// Writing Comments.Value directly bypasses change tracking; only CommentText marks the
        /// record changed.
        /// </summary>
        public WordProcessingField Comments { get; private set; }

        public string CommentText
        {
            get { return Comments.Value; }
            set
            {
                Comments.Value = value;
                HasChanged = true;
            }
        }

        public AllergyEventType EventType
        {
            get { return _eventType; }
            set
            {
                _eventType = value;
                HasChanged = true;
            }
        }

        /// <summary>
        /// Only the property setters, the collection handler and ResetHasChanged write this flag.
        /// </summary>
        public bool HasChanged { get; private set; }

        /// <summary>
        /// Example: loading a saved record by assigning IEN and the other properties leaves
        /// HasChanged true, so ResetHasChanged must follow the load for the record to read as
        /// unchanged.
        /// </summary>
        public string IEN
        {
            get { return _ien; }
            set
            {
                _ien = value;
                HasChanged = true;
            }
        }

        public bool IsSigned
        {
            get { return _isSigned; }
            set
            {
                _isSigned = value;
                HasChanged = true;
            }
        }

        public NatureOfReaction NatureOfReaction
        {
            get { return _natureOfReaction; }
            set
            {
                _natureOfReaction = value;
                HasChanged = true;
            }
        }

        public bool NoKnownAllergies
        {
            get { return _noKnownAllergies; }
            set
            {
                _noKnownAllergies = value;
                HasChanged = true;
            }
        }

        public bool Observed
        {
            get { return _observed; }
            set
            {
                _observed = value;
                HasChanged = true;
            }
        }

        public string Observer
        {
            get { return _observer; }
            set
            {
                _observer = value;
                HasChanged = true;
            }
        }

        public string Reactant
        {
            get { return _reactant; }
            set
            {
                _reactant = value;
                HasChanged = true;
            }
        }

        public ReactionType Reaction
        {
            get { return _reaction; }
            set
            {
                _reaction = value;
                HasChanged = true;
            }
        }

        public DateTime? ReactionDate
        {
            get { return _reactionDate; }
            set
            {
                _reactionDate = value;
                HasChanged = true;
            }
        }

        public Severity Severity
        {
            get { return _severity; }
            set
            {
                _severity = value;
                HasChanged = true;
            }
        }

        /// <summary>
        /// The private setter keeps outside code from swapping in a collection the constructor
        /// never subscribed to.
        /// </summary>
        public ObservableCollection<PatientSignSymptom> SignsSymptoms { get; private set; }

        public bool Verified
        {
            get { return _verified; }
            set
            {
                _verified = value;
                HasChanged = true;
            }
        }

        /// <summary>
        /// Clears the flag without touching any values; the next edit sets it again.
        /// </summary>
        public void ResetHasChanged()
        {
            HasChanged = false;
        }

        /// <summary>
        /// Declared with EventArgs; delegate contravariance lets it handle CollectionChanged, and
        /// it ignores what changed.
        /// </summary>
        private void OnCollectionChangedHandler(object sender, EventArgs e)
        {
            HasChanged = true;
        }
    }
}
