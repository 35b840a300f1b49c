/*
 * Holds one allergy entry as settable fields and tracks whether any of it was edited. Every
 * property setter raises HasChanged, and so does any change to the SignsSymptoms collection,
 * through its CollectionChanged handler. Nothing lowers the flag except ResetHasChanged. A caller
 * that fills a fresh record through the setters therefore sees HasChanged true, and must call
 * ResetHasChanged before the flag can tell later edits apart.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

using sydeLor.Service;

namespace sydeLor.Model.Allergies
{
    public class PatientAllergyRecord
    {
        /// <summary>
        /// Raised by any setter call or collection change, even when the assigned value equals the
        /// old one. Cleared only by ResetHasChanged.
        /// </summary>
        public bool HasChanged { get; private set; }
        private Severity _severity;
        private ReactionType _reaction;
        private bool _noKnownAllergies;
        private bool _verified;
        private bool _observed;
        private DateTime? _reactionDate;
        private InformationSource _agentInfoSource;
        private bool _isSigned;
        private AllergyEventType _eventType;
        private NatureOfReaction _natureOfReaction;
        private CausativeAgent _causativeAgent;
        /// <summary>
        /// The private setter keeps the instance subscribed in the constructor as the one watched.
        /// Editing a property of an item already in the collection raises no CollectionChanged, so
        /// it does not mark the record.
        /// </summary>
        public ObservableCollection<PatientSignSymptom> SignsSymptoms { get; private set; }

        /// <summary>
        /// Writing Comments.Value directly leaves HasChanged untouched; only the CommentText setter
        /// marks the record.
        /// </summary>
        public WordProcessingField Comments { get; private set; }


        /// <summary>
        /// The string fields start as empty strings rather than null; the other fields start at
        /// their type defaults.
        /// </summary>
        string _ien = "";
        string _reactant = "";
        string _observer = "";

        /// <summary>
        /// The handler is wired before HasChanged is cleared, so a new record reports no change
        /// until something is set or added.
        /// </summary>
        public PatientAllergyRecord()
        {
            SignsSymptoms = new ObservableCollection<PatientSignSymptom>();
            SignsSymptoms.CollectionChanged+=OnCollectionChangedHandler;
            Comments = new WordProcessingField();
            HasChanged = false;
        }

        /// <summary>
        /// Each setter here and below stores the value without comparing it to the current one. For
        /// example, assigning the IEN "" to a new record still sets HasChanged to true.
        /// </summary>
        public string IEN
        {
            get
            {
                return _ien;
            }
            set
            {
                _ien = value;
                HasChanged = true;
            }
        }

        public string Reactant
        {
            get
            {
                return _reactant;
            }
            set
            {
                _reactant = value;
                HasChanged = true;
            }
        }

        public Severity Severity
        {
            get
            {
                return _severity;
            }
            set
            {
                _severity = value;
                HasChanged = true;
            }
        }

        public ReactionType Reaction
        {
            get
            {
                return _reaction;
            }
            set
            {
                _reaction = value;
                HasChanged = true;
            }
        }

        public bool NoKnownAllergies
        {
            get
            {
                return _noKnownAllergies;
            }
            set
            {
                _noKnownAllergies = value;
                HasChanged = true;
            }
        }

        public bool Verified
        {
            get
            {
                return _verified;
            }
            set
            {
                _verified = value;
                HasChanged = true;
            }
        }

        public string Observer
        {
            get
            {
                return _observer;
            }
            set
            {
                _observer = value;
                HasChanged = true;
            }
        }

        public bool Observed
        {
            get
            {
                return _observed;
            }
            set
            {
                _observed = value;
                HasChanged = true;
            }
        }

        /// <summary>
        /// Null is accepted, and assigning null still marks the record changed.
        /// </summary>
        public DateTime? ReactionDate
        {
            get
            {
                return _reactionDate;
            }
            set
            {
                _reactionDate = value;
                HasChanged = true;
            }
        }


        /// <summary>
        /// Reads and writes go through Comments.Value, so both properties show the same text.
        /// </summary>
        public string CommentText
        {
            get
            {
                return Comments.Value;
            }
            set
            {
                Comments.Value = value;
                HasChanged = true;
            }
        }

        public InformationSource AgentInfoSource
        {
            get
            {
                return _agentInfoSource;
            }
            set
            {
                _agentInfoSource = value;
                HasChanged = true;
            }
        }

        public bool IsSigned
        {
            get
            {
                return _isSigned;
            }
            set
            {
                _isSigned = value;
                HasChanged = true;
            }
        }


        public AllergyEventType EventType
        {
            get
            {
                return _eventType;
            }
            set
            {
                _eventType = value;
                HasChanged = true;
            }
        }

        public NatureOfReaction NatureOfReaction
        {
            get
            {
                return _natureOfReaction;
            }
            set
            {
                _natureOfReaction = value;
                HasChanged = true;
            }
        }

        public CausativeAgent CausativeAgent
        {
            get
            {
                return _causativeAgent;
            }
            set
            {
                _causativeAgent = value;
                HasChanged = true;
            }
        }

        /// <summary>
        /// This is the only way to clear the flag.
        /// </summary>
        public void ResetHasChanged()
        {
            HasChanged = false;
        }

        /// <summary>
        /// Every collection action marks the record, whether add, remove, replace, move or reset.
        /// </summary>
        void OnCollectionChangedHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            HasChanged = true;
        }
    }
}
