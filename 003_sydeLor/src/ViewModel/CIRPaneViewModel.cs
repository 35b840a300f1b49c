/*
 * The reconciliation window's view model (CIRCtrl creates it by name). It lists the patient's
 * incoming documents (XmlSvcExt, with their prior reconciliations and the sanity checks of the
 * chosen one) and holds the sections that reconcile the document's allergies, medications and
 * problems with the patient's own. Choosing a document loads it into every section. A section's
 * Accept queues its reconciled rows for the host's electronic signature; Sign asks the host to sign
 * them, saves what was signed in each section, shows what failed, and records the document's
 * reconciliation (BEHOCIR SET), which refreshes the control's button.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using CDACommon.Render;
using CDACommon.Service.Message;
using CDACommon.VueCentric;
using sydeLor.Model;
using sydeLor.Model.Document;
using sydeLor.Service;
using sydeLor.Service.Allergies;
using sydeLor.Service.Medications;
using sydeLor.Service.Sanity;
using sydeLor.ViewModel.Allergies;
using sydeLor.ViewModel.Medications;
using sydeLor.ViewModel.Problems;
using ViewModelBase = CDACommon.ViewModel.BaseViewModel;

namespace sydeLor.ViewModel
{
    public class CIRPaneViewModel : ViewModelBase
    {
        private object _cirPane;
        private CdaDocumentRecord _selectedDocument;
        private IReconcilable _selectedSection;
        private List<SanityCheckResult> _sanityResults = new List<SanityCheckResult>();
        private bool _documentsLoading;
        private bool _showInactiveRecords;
        private readonly Dictionary<ESigType, Dictionary<string, ESigInfo>> _accepted = new Dictionary<ESigType, Dictionary<string, ESigInfo>>();

        public CIRPaneViewModel()
        {
            Title = "Clinical Information Reconciliation - " + Context.Patient.Name;
            Initialization.InitializeServices();

            AllergyReconciliation = new AllergyReconciliationViewModel(new RpmsAllergyDataProvider());
            MedicationReconciliation = new MedicationReconciliationViewModel(new RpmsMedicationDataProvider());
            ProblemReconciliation = new ProblemReconciliationViewModel(DataProviderFactory.ForProblems(DataSegmentationMode.Incremental));
            Sections = new ObservableCollection<IReconcilable> { AllergyReconciliation, MedicationReconciliation, ProblemReconciliation };
            foreach (var section in Sections)
            {
                section.ReconciliationAccepted += Section_ReconciliationAccepted;
                section.ReloadRpmsData(false);
            }
            ShowInactiveRecords = UserSettings.CirPaneShowInactiveRecords;
            SelectedSection = Sections.First();
            LoadDocuments();
        }

        /// <summary>The window (CIRPane); the sections' dialogs are shown over it.</summary>
        public Window CirPane
        {
            get { return (Window)_cirPane; }
            set
            {
                _cirPane = value;
                Owner = value;
                foreach (var section in Sections.OfType<ReconcilableBase>())
                    section.SetOwner(value);
            }
        }

        public AllergyReconciliationViewModel AllergyReconciliation { get; }

        public MedicationReconciliationViewModel MedicationReconciliation { get; }

        public ProblemReconciliationViewModel ProblemReconciliation { get; }

        /// <summary>The sections in the order of the window's tabs.</summary>
        public ObservableCollection<IReconcilable> Sections { get; }

        public IReconcilable SelectedSection
        {
            get { return _selectedSection; }
            set
            {
                _selectedSection = value;
                if (value?.RpmsItemsFullyLoaded == true && SelectedDocument != null)
                    value.HasBeenViewed = true;
                NotifyPropertyChanged(nameof(SelectedSection));
            }
        }

        public ObservableCollection<CdaDocumentRecord> Documents { get; } = new ObservableCollection<CdaDocumentRecord>();

        public bool DocumentsLoading
        {
            get { return _documentsLoading; }
            private set
            {
                _documentsLoading = value;
                NotifyPropertyChanged(nameof(DocumentsLoading));
            }
        }

        /// <summary>The document being reconciled: every section loads its items.</summary>
        public CdaDocumentRecord SelectedDocument
        {
            get { return _selectedDocument; }
            set
            {
                _selectedDocument = value;
                if (value != null && !value.IsRecordStub)
                {
                    SanityResults = SanityChecker.Check(value);
                    foreach (var section in Sections)
                        section.LoadSourceDocumentData(value);
                    SelectedSection = SelectedSection;
                }
                NotifyPropertyChanged(nameof(SelectedDocument));
            }
        }

        /// <summary>What the sanity rules found wrong in the chosen document, by section.</summary>
        public List<SanityCheckResult> SanityResults
        {
            get { return _sanityResults; }
            private set
            {
                _sanityResults = value;
                NotifyPropertyChanged(nameof(SanityResults));
            }
        }

        /// <summary>Shows the document's inactive items too (the user's setting).</summary>
        public bool ShowInactiveRecords
        {
            get { return _showInactiveRecords; }
            set
            {
                _showInactiveRecords = value;
                UserSettings.CirPaneShowInactiveRecords = value;
                AllergyReconciliation.ShowInactiveSourceItems = value;
                MedicationReconciliation.ShowInactiveSourceItems = value;
                ProblemReconciliation.ShowInactiveSourceItems = value;
                NotifyPropertyChanged(nameof(ShowInactiveRecords));
            }
        }

        /// <summary>The chosen document, whole (no parameter) or the sections whose titles are given.</summary>
        public ICommand ViewDocumentCommand => GetCommand(nameof(ViewDocumentCommand), sections =>
        {
            var renderer = RendererFactory.GetRenderer(SelectedDocument);
            var view = new ViewCcda(SelectedDocument.SourceXml, renderer, sections as IEnumerable<string> ?? (sections is string title ? new[] { title } : null));
            new Window { Title = SelectedDocument.Source, Content = view, Owner = CirPane, Width = 900, Height = 700 }.ShowDialog();
        }, _ => SelectedDocument?.xDoc != null, nameof(SelectedDocument));

        /// <summary>Asks the host to sign the queued items, then saves and records what was signed.</summary>
        public ICommand SignCommand => GetCommand(nameof(SignCommand), _ =>
        {
            if (ESig.RequireReview)
                ESig.Review(false);
            ProcessSignedItems(SelectedDocument);
        }, _ => SelectedDocument != null, nameof(SelectedDocument));

        public ICommand CloseCommand => GetCommand(nameof(CloseCommand), _ => CirPane?.Close(), _ => true);

        /// <summary>
        /// Saves each section's signed rows, shows the errors, and records the document's
        /// reconciliation: the date of each section signed and the signed items.
        /// </summary>
        public void ProcessSignedItems(CdaDocumentRecord document)
        {
            var tracker = ESig.SigningTracker.Get();
            var signed = new List<string>();
            foreach (var type in new[] { ESigType.Allergy, ESigType.Medication, ESigType.Problem })
            {
                if (!tracker.AnySigned(type)) continue;
                var section = SectionOf(type);
                section?.ProcessSignedItems();
                foreach (var info in tracker.ForType(type).Values.Where(i => i.IsSigned == true))
                    signed.Add(info.ListItem);
                if (type == ESigType.Allergy) document.AllergyDateTime = Context.Session.HostDateTime;
                if (type == ESigType.Medication) document.MedicationDateTime = Context.Session.HostDateTime;
                if (type == ESigType.Problem) document.ProblemDateTime = Context.Session.HostDateTime;
                tracker.Remove(type);
                _accepted.Remove(type);
                section?.ReloadRpmsData(true);
            }
            if (ESig.SigningTracker.AcceptErrors.Any())
                ShowAcceptErrors();
            if (signed.Any())
                RpmsDataRepository.SaveReconciledData(document, signed.ToArray());
        }

        /// <summary>What could not be saved, by section (then forgotten).</summary>
        private void ShowAcceptErrors()
        {
            AcceptErrorsViewModel.Execute(CirPane, ESig.SigningTracker.AcceptErrors.ToList());
            ESig.SigningTracker.AcceptErrors.Clear();
        }

        private IReconcilable SectionOf(ESigType type)
        {
            switch (type)
            {
                case ESigType.Allergy: return AllergyReconciliation;
                case ESigType.Problem: return ProblemReconciliation;
                default: return MedicationReconciliation;
            }
        }

        /// <summary>
        /// The accepted section's rows join the host's signature list. A section's Accept starts the
        /// tracker afresh; what the other sections accepted before stays in it for the one Sign.
        /// </summary>
        private void Section_ReconciliationAccepted(object sender, EventArgs e)
        {
            var tracker = ESig.SigningTracker.Get();
            foreach (var accepted in _accepted.Where(a => SectionOf(a.Key) != sender && !tracker.ContainsKey(a.Key)).ToList())
                tracker.Add(accepted.Key, accepted.Value);
            foreach (var entries in tracker)
            {
                _accepted[entries.Key] = entries.Value;
                foreach (var info in entries.Value.Values.Where(i => i.IsSigned != true && !ESig.Exists(i)))
                    ESig.Add(info);
            }
        }

        private void LoadDocuments()
        {
            DocumentsLoading = true;
            var reconciled = RpmsDataRepository.GetReconciledRecords(Context.Patient.Handle);
            new XmlSvcExt().GetPatientCdaDocsAsync(
                docs =>
                {
                    Documents.Clear();
                    foreach (var doc in docs) Documents.Add(doc);
                },
                () =>
                {
                    // A document reconciled before keeps its record and the dates of its sections.
                    foreach (var doc in Documents)
                    {
                        var prior = reconciled.FirstOrDefault(r => !string.IsNullOrEmpty(r.ImageIEN) && r.ImageIEN == doc.ImageIen);
                        if (prior == null) continue;
                        doc.IEN = prior.IEN;
                        doc.AllergyDateTime = prior.AllergyReconciled;
                        doc.ProblemDateTime = prior.ProblemsReconciled;
                        doc.MedicationDateTime = prior.MedicationsReconciled;
                    }
                    DocumentsLoading = false;
                    SelectedDocument = Documents.FirstOrDefault(d => d.xDoc != null);
                },
                SynchronizationContext.Current ?? new SynchronizationContext());
        }
    }
}
