/*
 * Holds one imported clinical document's metadata and its reconciliation state, raising
 * NotifyPropertyChanged from each setter so bound views refresh. Setters that feed computed
 * properties notify those as well: the three reconciliation dates notify Reconciled, and
 * CreatedDate notifies Created. The source problem, allergy and medication lists supply
 * ReconciledCount, which in turn drives Select. The parsed document lives in xDoc, and SourceXml
 * reads from it.
 */
using sydeLor.ViewModel.Allergies;
using sydeLor.ViewModel.Medications;
using sydeLor.ViewModel.Problems;
using CDACommon.Document;
using System;
using System.Collections.Generic;
using System.Linq;
using sydeLor.ViewModel;

namespace sydeLor.Model.Document
{
    public class CdaDocumentRecord : BaseModel, CDACommon.Document.ICdaDocument
    {
        /// <summary>
        /// A null date means that category has no reconciliation date, and it is left out of
        /// Reconciled.
        /// </summary>
        private DateTime? _allergyDateTime;
        private string _class;
        private DateTime _created;
        private string _documentType;
        private string _documentVersion;
        private string _encounterDate;
        private bool _hasSeenAllergies;
        private bool _hasSeenMedications;
        private bool _hasSeenProblems;
        private string _ien;
        private string _imageIen;
        private bool? _isEnabled;
        private bool _isRecordStub;
        private bool _loadedAllergies;
        private bool _loadedMedications;
        private bool _loadedProblems;
        private DateTime? _medicationDateTime;
        private DateTime? _problemDateTime;
        private string _providerType;
        private string _responsibleParty;
        /// <summary>
        /// Holds only the user's choice; the Select getter also returns true whenever
        /// ReconciledCount is not zero.
        /// </summary>
        private bool _select;
        private string _source;
        /// <summary>
        /// The source lists start empty rather than null, so ReconciledCount can sum over them
        /// without checks.
        /// </summary>
        private List<SourceAdverseReactionViewModel> _sourceAdverseReactions = new List<SourceAdverseReactionViewModel>();
        private List<SourceMedicationViewModel> _sourceMedications = new List<SourceMedicationViewModel>();
        private List<SourceProblemRecord> _sourceProblems = new List<SourceProblemRecord>();
        /// <summary>
        /// No initializer, so TableOfContents is null until a caller assigns it.
        /// </summary>
        private List<CdaTocVm> _tableOfContents;
        private FlatXml _xDoc;

        /// <summary>
        /// Reconciled is built from this date, so it is notified here too; ProblemDateTime and
        /// MedicationDateTime do the same.
        /// </summary>
        public DateTime? AllergyDateTime
        {
            get { return _allergyDateTime; }
            set
            {
                _allergyDateTime = value;
                NotifyPropertyChanged("AllergyDateTime");
                NotifyPropertyChanged("Reconciled");
            }
        }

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
        /// Formats CreatedDate with ToShortDateString in the current culture; before CreatedDate is
        /// set it shows DateTime.MinValue.
        /// </summary>
        public string Created
        {
            get { return CreatedDate.ToShortDateString(); }
        }

        public DateTime CreatedDate
        {
            get { return _created; }
            set
            {
                // Notifies Created as well, since that string is derived from this value.
                _created = value;
                NotifyPropertyChanged("CreatedDate");
                NotifyPropertyChanged("Created");
            }
        }

        public string DocumentType
        {
            get { return _documentType; }
            set
            {
                _documentType = value;
                NotifyPropertyChanged("DocumentType");
            }
        }

        public string DocumentVersion
        {
            get { return _documentVersion; }
            set
            {
                _documentVersion = value;
                NotifyPropertyChanged("DocumentVersion");
            }
        }

        public string EncounterDate
        {
            get { return _encounterDate; }
            set
            {
                _encounterDate = value;
                NotifyPropertyChanged("EncounterDate");
            }
        }

        /// <summary>
        /// The seen and loaded flags carry no logic in this class; their setters only store and
        /// notify.
        /// </summary>
        public bool HasSeenAllergies
        {
            get { return _hasSeenAllergies; }
            set
            {
                _hasSeenAllergies = value;
                NotifyPropertyChanged("HasSeenAllergies");
            }
        }

        public bool HasSeenMedications
        {
            get { return _hasSeenMedications; }
            set
            {
                _hasSeenMedications = value;
                NotifyPropertyChanged("HasSeenMedications");
            }
        }

        public bool HasSeenProblems
        {
            get { return _hasSeenProblems; }
            set
            {
                _hasSeenProblems = value;
                NotifyPropertyChanged("HasSeenProblems");
            }
        }

        public string IEN
        {
            get { return _ien; }
            set
            {
                _ien = value;
                NotifyPropertyChanged("IEN");
            }
        }

        public string ImageIen
        {
            get { return _imageIen; }
            set
            {
                _imageIen = value;
                NotifyPropertyChanged("ImageIen");
            }
        }

        /// <summary>
        /// Nullable, so this flag has a third, unset state besides true and false.
        /// </summary>
        public bool? IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                NotifyPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// When true, the Select setter always stores false, though Select can still read true
        /// through ReconciledCount.
        /// </summary>
        public bool IsRecordStub
        {
            get { return _isRecordStub; }
            set
            {
                _isRecordStub = value;
                NotifyPropertyChanged("IsRecordStub");
            }
        }

        public bool LoadedAllergies
        {
            get { return _loadedAllergies; }
            set
            {
                _loadedAllergies = value;
                NotifyPropertyChanged("LoadedAllergies");
            }
        }

        public bool LoadedMedications
        {
            get { return _loadedMedications; }
            set
            {
                _loadedMedications = value;
                NotifyPropertyChanged("LoadedMedications");
            }
        }

        public bool LoadedProblems
        {
            get { return _loadedProblems; }
            set
            {
                _loadedProblems = value;
                NotifyPropertyChanged("LoadedProblems");
            }
        }

        public DateTime? MedicationDateTime
        {
            get { return _medicationDateTime; }
            set
            {
                _medicationDateTime = value;
                NotifyPropertyChanged("MedicationDateTime");
                NotifyPropertyChanged("Reconciled");
            }
        }

        public DateTime? ProblemDateTime
        {
            get { return _problemDateTime; }
            set
            {
                _problemDateTime = value;
                NotifyPropertyChanged("ProblemDateTime");
                NotifyPropertyChanged("Reconciled");
            }
        }

        public string ProviderType
        {
            get { return _providerType; }
            set
            {
                _providerType = value;
                NotifyPropertyChanged("ProviderType");
            }
        }

        /// <summary>
        /// Builds a short summary from whichever dates are set, each as a current-culture short
        /// date. Each part gets " ; " when anything comes before it. With all three set the text
        /// is "P(d1) ; A(d2) ; M(d3)"; with only problem and medication it is "P(d1) ; M(d3)";
        /// with only an allergy date it is "A(d2)".
        /// </summary>
        public string Reconciled
        {
            get
            {
                string result = "";
                result += ProblemDateTime.HasValue ? (String.IsNullOrEmpty(result) ? "" : " ; ") + "P(" + ProblemDateTime.Value.ToShortDateString() + ")" : "";
                result += AllergyDateTime.HasValue ? (String.IsNullOrEmpty(result) ? "" : " ; ") + "A(" + AllergyDateTime.Value.ToShortDateString() + ")" : "";
                result += MedicationDateTime.HasValue ? (String.IsNullOrEmpty(result) ? "" : " ; ") + "M(" + MedicationDateTime.Value.ToShortDateString() + ")" : "";
                return result;
            }
        }

        /// <summary>
        /// Counts the items in all three source lists whose CcdaAction is anything but Action.None,
        /// computed afresh on every read. Example: two problems and one medication with an action
        /// and no allergies give 3.
        /// </summary>
        public int ReconciledCount
        {
            get
            {
                var result = 0;
                result += SourceProblems.Sum(x => x.CcdaAction == CcdaActions.Blank ? 0 : 1);
                result += SourceAdverseReactions.Sum(x => x.CcdaAction == CcdaActions.Blank ? 0 : 1);
                result += SourceMedications.Sum(x => x.CcdaAction == CcdaActions.Blank ? 0 : 1);
                return result;
            }
        }

        public string ResponsibleParty
        {
            get { return _responsibleParty; }
            set
            {
                _responsibleParty = value;
                NotifyPropertyChanged("ResponsibleParty");
            }
        }

        /// <summary>
        /// Reads true whenever any item is reconciled, whatever _select holds. The setter stores
        /// false for a record stub, stores the value only while ReconciledCount is 0, and otherwise
        /// ignores it, notifying in every case. Example: with ReconciledCount 2, setting false
        /// leaves _select as it was, and Select still reads true.
        /// </summary>
        public bool Select
        {
            get { return ReconciledCount != 0 || _select; }
            set
            {
                if (IsRecordStub)
                    _select = false;
                else
                if (ReconciledCount == 0)
                    _select = value;

                NotifyPropertyChanged("Select");
            }
        }

        public string Source
        {
            get { return _source; }
            set
            {
                _source = value;
                NotifyPropertyChanged("Source");
            }
        }

        /// <summary>
        /// With a private setter, outside code edits the list in place, which raises no
        /// notification for this property or for ReconciledCount.
        /// </summary>
        public List<SourceAdverseReactionViewModel> SourceAdverseReactions
        {
            get { return _sourceAdverseReactions; }
            private set
            {
                _sourceAdverseReactions = value;
                NotifyPropertyChanged("SourceAdverseReactions");
            }
        }

        public List<SourceMedicationViewModel> SourceMedications
        {
            get { return _sourceMedications; }
            private set
            {
                _sourceMedications = value;
                NotifyPropertyChanged("SourceMedications");
            }
        }

        public List<SourceProblemRecord> SourceProblems
        {
            get { return _sourceProblems; }
            private set
            {
                _sourceProblems = value;
                NotifyPropertyChanged("SourceProblems");
            }
        }

        /// <summary>
        /// Empty string when xDoc is null or its SourceXml is null.
        /// </summary>
        public string SourceXml
        {
            get { return xDoc?.SourceXml ?? string.Empty; }
        }

        public List<CdaTocVm> TableOfContents
        {
            get { return _tableOfContents; }
            set
            {
                _tableOfContents = value;
                NotifyPropertyChanged("TableOfContents");
            }
        }

        /// <summary>
        /// Setting xDoc notifies only xDoc; SourceXml reads through it on each access.
        /// </summary>
        public FlatXml xDoc
        {
            get { return _xDoc; }
            set
            {
                _xDoc = value;
                NotifyPropertyChanged("xDoc");
            }
        }
    }
}
