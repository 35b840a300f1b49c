/*
 * Holds one patient allergy entry being viewed or edited and tracks whether anything has changed.
 * Every property setter stores the value and sets HasChanged, even when the new value equals the
 * old one. Adding, removing or replacing signs and symptoms does the same through the collection's
 * change event. ResetHasChanged clears the flag, so a persisted record starts clean.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using sydeLor.Service;

namespace sydeLor.Model
{
    public class PatientAllergyRecord
    {
        private string _ien = "";
        private string _reactant = "";
        private Severity _severity = null;
        private ReactionType _reaction = null;
        private bool _noKnownAllergies = false;
        private bool _verified = false;
        private string _observer = "";
        private bool _observed = false;
        private DateTime? _reactionDate = null;
        private InformationSource _agentInfoSource = null;
        private bool _isSigned = false;
        private AllergyEventType _eventType = null;
        private NatureOfReaction _natureOfReaction = null;
        private CausativeAgent _causativeAgent = null;

        /// <summary>
        /// Wires the collection handler before any item can be added, so every later add or removal
        /// marks the record changed. HasChanged is set false last so a new record reports no
        /// change.
        /// </summary>
        public PatientAllergyRecord()
        {
            SignsSymptoms = new ObservableCollection<PatientSignSymptom>();
            // Attached once and never detached. Because the collection setter is private, the
            // handler stays on this same collection for the record's lifetime.
            SignsSymptoms.CollectionChanged +=
                new NotifyCollectionChangedEventHandler(OnCollectionChangedHandler);
            Comments = new WordProcessingField();
            HasChanged = false;
        }

        /// <summary>
        /// Gets/Sets whether one of the properties has changed since
        /// the object was created or since ResetHasChanged was called.
        /// </summary>
        public bool HasChanged { get; private set; }

        /// <summary>
        /// Setting IEN counts as a change too. A record filled through these setters while loading
        /// stays marked changed until ResetHasChanged.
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
        /// Null means no reaction date is recorded.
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
        /// A clear, move or replace also raises CollectionChanged and marks the record changed.
        /// Edits inside an existing PatientSignSymptom do not.
        /// </summary>
        public ObservableCollection<PatientSignSymptom> SignsSymptoms { get; private set; }

        /// <summary>
        /// Writing Comments.Value directly bypasses change tracking; only the CommentText setter
        /// sets HasChanged.
        /// </summary>
        public WordProcessingField Comments { get; private set; }

        /// <summary>
        /// Wrapper over Comments.Value whose setter adds change tracking.
        /// </summary>
        public string CommentText {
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

        /// <summary>
        /// Setting IsSigned is itself a change, so marking a record signed after ResetHasChanged
        /// sets the flag again.
        /// </summary>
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


        public NatureOfReaction NatureOfReaction {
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


        public CausativeAgent CausativeAgent {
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
        /// Resets HasChanged to false.  To be called, for example,
        /// after this object has been persisted.
        /// </summary>
        public void ResetHasChanged()
        {
            // Clears only the flag; field values and SignsSymptoms are left as they are.
            HasChanged = false;
        }

        /// <summary>
        /// Every kind of collection change counts, whatever e.Action is.
        /// </summary>
        private void OnCollectionChangedHandler(
            object sender, NotifyCollectionChangedEventArgs e)
        {
            HasChanged = true;
        }
    }
}
