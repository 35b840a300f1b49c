/*
 * Runs the adverse-reaction section of reconciliation. It loads local record items through the
 * injected provider and builds the document's source items once per document. It keeps a
 * reconciled list that starts as one row per local item, and the command handlers then edit that
 * list. Local-side handlers find the reconciled row by causative agent and set its RPMS action.
 * Source-side handlers set CCDA actions, or translate unknown symptoms and then open the add
 * dialog. Accepting runs order checks and queues every reconciled row in the shared
 * SigningTracker; ProcessSignedItems later saves the reconciled list.
 */
using BEHESigService;
using sydeLor.Model;
using sydeLor.Model.Allergies;
using sydeLor.Model.Document;
using sydeLor.Service;
using sydeLor.Service.Allergies;
using static sydeLor.Service.ESig;
using sydeLor.Util;
using sydeLor.ViewModel.Medications;
using sydeLor.Views.Allergies;
using Microsoft.VisualBasic;
using MSC.VC.Common.EHR;
using MSC.VC.Common.Extensions;
using MSC.VC.Common.Messaging;
using CDACommon.Debug;
using CDACommon.Service.Message;
using ViewModelBase = CDACommon.ViewModel.BaseViewModel;
using CDACommon.VueCentric;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CDACommon.Extensions;

namespace sydeLor.ViewModel.Allergies
{
    /// <summary>
    /// Reconciliation view model for adverse reactions, joining local (RPMS) items, document
    /// (source) items and the reconciled result rows.
    /// </summary>
    public class AllergyReconciliationViewModel : ReconcilableBase<RPMSAdverseViewModel, SourceAdverseReactionViewModel, ReconciledAdverseViewModel>, IProvideAllergyReconcileCommands
    {
        /// <summary>
        /// Property names passed to GetCommand together with the can-execute check, so source
        /// commands pair the visit lock with the source selection and local commands with the local
        /// selection.
        /// </summary>
        private static readonly string[] SourceReactionCommandWatchedProperties = new string[] { "UnlockedVisitSelected", "SelectedSourceItem" };
        private static readonly string[] RpmsReactionCommandWatchedProperties = new string[] { "UnlockedVisitSelected", "SelectedRpmsItem" };

        /// <summary>
        /// Supplies local adverse reactions asynchronously; set once in the constructor and used by
        /// ReloadRpmsData.
        /// </summary>
        private IRecordDataProvider<RPMSAdverseViewModel> _recordProvider;


        public AllergyReconciliationViewModel(IRecordDataProvider<RPMSAdverseViewModel> recordProvider)
        {
            _recordProvider = recordProvider;
        }

        #region Commands
        /// <summary>
        /// Adding a brand-new local reaction needs only an unlocked visit, not a selection, so it
        /// uses RequiresVisitCommand.
        /// </summary>
        public ICommand RpmsAddCommand { get { return RequiresVisitCommand("RpmsAddCommand", CdaARAddActionHandler); } }
        public ICommand RpmsChangeCommand { get { return RpmsReactionCommand("RpmsChangeCommand", RpmsARChangeActionHandler); } }
        /// <summary>
        /// Always throws, so any binding to delete fails loudly; local reactions are only
        /// inactivated, marked entered in error or reactivated.
        /// </summary>
        public ICommand RpmsDeleteCommand { get { throw new InvalidOperationException("Deletion is not supported. Please bind to an inactivation command instead."); } }
        public ICommand RpmsEnteredInErrorCommand { get { return RpmsReactionCommand("RpmsEnteredInErrorCommand", RpmsArEnteredInErrorActionHandler); } }
        public ICommand RpmsInactivateNoLongerAllergicCommand { get { return RpmsReactionCommand("RpmsInactivateNoLongerAllergicCommand", RpmsArInactivateNoLongerAllergic); } }
        public ICommand RpmsInactivateTolerableCommand { get { return RpmsReactionCommand("RpmsInactivateTolerableCommand", RpmsArInactivateTolerable); } }
        public ICommand RpmsReactivateCommand { get { return RpmsReactionCommand("RpmsReactivateCommand", RpmsArReactivateHandler); } }

        /// <summary>
        /// Source commands act on SelectedSourceItem or SelectedSourceItems and are enabled only
        /// with an unlocked visit and at least one source selection.
        /// </summary>
        public ICommand SourceAddCommand { get { return SourceReactionCommand("SourceAddCommand", CdaARAddActionMenuItemHandler); } }
        public ICommand SourceDoNotAddNotSignificantCommand { get { return SourceReactionCommand("SourceDoNotAddNotSignificantCommand", CdaARDontAddNotSignificantActionHandler); } }
        public ICommand SourceDoNotAddRedundantCommand { get { return SourceReactionCommand("SourceDoNotAddRedundantCommand", CdaARDontAddRedundantActionHandler); } }
        #endregion
        public override string SectionName
        {
            get
            {
                return "Adverse Reactions";
            }
        }

        /// <summary>
        /// Confirms the reconciliation: runs allergy order checks, then queues every reconciled row
        /// for electronic signature and raises ReconciliationAccepted.
        /// </summary>
        public override void AcceptReconciliation(bool clearTracker)
        {
            AllergyCheck allergyCheckView = new AllergyCheck();
            // The order-check window opens only when there are checks to show; otherwise the check
            // view decides ProceedWithAccept by itself.
            if (allergyCheckView.HasOrderChecks)
            {
                Window fakeNews = new Window()
                {
                    Owner = base.Owner,
                    Content = allergyCheckView,
                    Title = "Adverse Reaction Order Checking - Source: GARRALIN",
                    Height = 450,
                    Width = 400,
                    Name = "AllergyCheck",
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Topmost = true,
                    ResizeMode = ResizeMode.CanResizeWithGrip
                };
                fakeNews.ShowDialog();
            }

            // If the user backs out of order checking, nothing is queued and the accepted event is
            // not raised.
            if (!allergyCheckView.ProceedWithAccept) { return; }

            SigningTracker tracker = SigningTracker.Get();
            // With clearTracker set, all pending signature entries are discarded before this
            // section's rows are added.
            if (clearTracker) { tracker.Reset(); }

            foreach (var reconciled in ReconciledItems)
            {
                Dictionary<string, ESigInfo> matches = tracker.ForType(ESigType.Allergy);
                // The signature key combines the allergy id, the row's actions and the "A" type
                // code, so one row with different actions yields different entries.
                string actionText = ESigInfo.GetESIG_ID(reconciled.AllergyId, reconciled.Actions, "A");
                // Existing keys are skipped, so accepting twice does not duplicate pending
                // signatures for unchanged rows.
                if (!matches.Keys.Contains(actionText))
                {
                    ESigInfo info = new ESigInfo(actionText, reconciled, TxSignState.PendingSelection);
                    matches.Add(actionText, info);
                }
            }

            RaiseReconciliationAccepted();
        }
        /// <summary>
        /// Discards edits by rebuilding the reconciled list from local data alone (unsigned rows
        /// are not kept) and clearing each source item's action and reviewed flag.
        /// </summary>
        public override void CancelReconciliation()
        {
            ReloadRpmsData(false);
            foreach (SourceAdverseReactionViewModel r in SourceItems)
            {
                r.CcdaAction = CcdaActions.Blank;
                r.Reviewed = false;
            }
        }
        /// <summary>
        /// Opens the edit dialog to create a new local reaction with no local or source item behind
        /// it; the new row is marked RpmsActions.Added.
        /// </summary>
        public void CdaARAddActionHandler()
        {
            AdverseReactionEditView view = new AdverseReactionEditView();
            AdverseReactionEditViewModel vm = new AdverseReactionEditViewModel(ReconciledItems, null, null, null)
            {
                Title = "Add Adverse Reaction",
                Owner = view,
                RpmsActionCode = RpmsActions.Added,
                CloseCallback = () => { view.Close(); }
            };
            view.DataContext = vm;
            view.ShowDialog(base.Owner);
        }

        /// <summary>
        /// Adds the selected source reaction to the record. It may first map its symptoms to known
        /// local signs and symptoms and then opens the edit dialog prefilled from the source item.
        /// </summary>
        public void CdaARAddActionMenuItemHandler()
        {
            SourceAdverseReactionViewModel item = SelectedSourceItem;
            // Becomes true when the same causative agent (compared ignoring case) already has a
            // reconciled row marked NotSignificant or Redundant. It bypasses the duplicate warning
            // and is passed on as CanAdd.
            bool doNotAddOverride = false;

            // Check if this CausativeAgent already exists in the ReconciledItems as a Redundant or Not Significant AdverseReaction
            foreach (ReconciledAdverseViewModel reconciled in ReconciledItems)
            {
                if (reconciled.CausativeAgent.ToUpper() == item.CausativeAgent.ToUpper())
                {
                    if (reconciled.CcdaActionCode == CcdaActions.NotSignificant || reconciled.CcdaActionCode == CcdaActions.Redundant)
                    {
                        doNotAddOverride = true;
                    }
                }
            }
            // Without that override, an existing entry for the agent blocks the add with a warning
            // and no dialog opens.
            if (!doNotAddOverride && AllergyRpcCalls.AdverseReactionExists(item.CausativeAgent.ToUpper(), ReconciledItems))
            {
                MessageService.WarnMessage("An entry already exists for " + item.CausativeAgent + ".");
            }
            else
            {
                // The sign/symptom list must be loaded first; the loading dialog waits for it, and
                // if it is still not ready afterwards the add is abandoned.
                if (!AllergyRpcCalls.IsInitialized)
                {
                    LoadingSymptomsNotification loadingSymptomsNotification = new LoadingSymptomsNotification();
                    loadingSymptomsNotification.ShowDialog();
                    if (!AllergyRpcCalls.IsInitialized) { return; }
                }
                List<SymptomTranslation> translations = null;
                ObservableCollection<SignSymptom> rpmsSignsSymptoms = AllergyRpcCalls.GetAllSignsAndSymptoms(true, true, false);
                // Splits the source reaction text on commas, drops blank parts, trims the rest and
                // keeps only names with no EqualsI match among local signs and symptoms. For
                // example, "Rash, Hives , " gives Rash and Hives, and if Rash is known only Hives
                // remains.
                List<string> untranslatedSymptoms = item
                    .Reaction.Split(',')
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Select(x => x.Trim())
                    .Where(x => !rpmsSignsSymptoms.Any(y => y.Name.EqualsI(x)))
                    .ToList();

                // The picker opens only for unknown symptoms; when every symptom matches,
                // translations stays null and the edit dialog receives none.
                if (untranslatedSymptoms.Count > 0)
                {
                    SymptomTranslationPickerView translator = new SymptomTranslationPickerView() { Owner = base.Owner };
                    SymptomTranslationPickerViewModel viewModel = new SymptomTranslationPickerViewModel(untranslatedSymptoms, rpmsSignsSymptoms, x => translator.Close());
                    translator.DataContext = viewModel;
                    translator.ShowDialog();

                    // Closing the picker without saving cancels the whole add.
                    if (!viewModel.Accepted) { return; }

                    translations = viewModel.Translations.ToList();
                }

                AdverseReactionEditView view = new AdverseReactionEditView();
                view.Owner = base.Owner;
                // The source item and any translations seed the dialog; the row is marked
                // CcdaActions.Added.
                AdverseReactionEditViewModel vm = new AdverseReactionEditViewModel(ReconciledItems, null, item, translations)
                {
                    Title = "Add Adverse Reaction",
                    Owner = view,
                    CcdaActionCode = CcdaActions.Added,
                    CanAdd = doNotAddOverride,
                    CloseCallback = () => { view.Close(); }
                };
                view.DataContext = vm;
                view.ShowDialog(base.Owner);
            }
        }
        public void CdaARDontAddNotSignificantActionHandler()
        {
            UpdateReconciledActionWithCcdaDontAdd(CcdaActions.NotSignificant);
        }
        public void CdaARDontAddRedundantActionHandler()
        {
            UpdateReconciledActionWithCcdaDontAdd(CcdaActions.Redundant);
        }
        public override DetailsViewModel GetDetailsVm()
        {
            return new ReactionDetailsViewModel(this, SelectedRpmsItems, SelectedSourceItems);
        }
        /// <summary>
        /// Persists the reconciled rows once signing has completed.
        /// </summary>
        public override void ProcessSignedItems()
        {
            AllergyRpcCalls.SaveAllergyReconciledData(ReconciledItems);
        }

        /// <summary>
        /// Rebuilds the reconciled list with one fresh row per local item. With reloadReconciled
        /// set, it carries over unsigned rows from the previous list.
        /// </summary>
        public void ReloadReconciledAdverseGrid(bool reloadReconciled)
        {
            List<ReconciledAdverseViewModel> savedReconciledList = new List<ReconciledAdverseViewModel>();
            if (reloadReconciled)
            {
                // Unsigned rows are copied out before Clear, since they would otherwise be lost;
                // signed rows are dropped and come back only through their local item.
                savedReconciledList.AddRange(ReconciledItems.Where(x => !x.IsSigned));
            }
            ReconciledItems.Clear();
            foreach (RPMSAdverseViewModel item in RpmsItems)
            {
                ReconciledItems.Add(new ReconciledAdverseViewModel(item));
            }

            // if just reloading reconciled(result of incremental load), then need to check if any of the saved rows are duplicates 
            if (reloadReconciled)
            {
                foreach (ReconciledAdverseViewModel rec in savedReconciledList)
                {
                    // A saved row counts as a duplicate when its causative agent matches exactly
                    // or its title matches by EqualsI.
                    ReconciledAdverseViewModel match = ReconciledItems.FirstOrDefault(a => a.CausativeAgent == rec.CausativeAgent || a.Title.EqualsI(rec.Title));
                    if (match == null)
                    {
                        // A saved row with no local counterpart is re-added detached from any
                        // local record; a matched row only passes its RPMS and CCDA actions on to
                        // the fresh row.
                        rec.RPMSRecord = null;
                        ReconciledItems.Add(rec);
                    }
                    else
                    {
                        match.RpmsActionCode = rec.RpmsActionCode;
                        match.CcdaActionCode = rec.CcdaActionCode;
                    }
                }
            }
        }

        /// <summary>
        /// Reloads local reactions through the provider and resets both load flags first, so the UI
        /// sees the data as not loaded until the callbacks run.
        /// </summary>
        public override void ReloadRpmsData(bool keepUnsigned)
        {
            using (PerformanceTrack.Track("DEFAULT")
                .Comment("Loading Allergy data..."))
            {
                RpmsItems.Clear();
                RpmsItemStubsLoaded = false;
                RpmsItemsFullyLoaded = false;

                // The caller's SynchronizationContext is handed to the provider with two
                // callbacks: one for the first batch of items and one for load completion.
                System.Threading.SynchronizationContext context = System.Threading.SynchronizationContext.Current;
                _recordProvider.RetrieveAllAsync(context, reactions =>
                {
                    // Once the items arrive, the reconciled grid is rebuilt so every local item
                    // has a row again, keeping unsigned edits when keepUnsigned is set.
                    RpmsItems.AddRange(reactions);
                    //Path 3.8 #31 - If ReconciledItems was cleared earlier (Ex: when reloading full 30 day list after an incremental load)
                    //               any 'Observations' (ReviewedNoAction) are cleared, need to reset the Rpms stub items
                    RpmsItemStubsLoaded = true;
                    ReloadReconciledAdverseGrid(keepUnsigned);
                }, () =>
                {
                    // Only after full loading are selections mirrored across the source, local and
                    // reconciled lists.
                    RpmsItemsFullyLoaded = true;
                    UiUtil.MirrorSelections(SourceItems, RpmsItems, ReconciledItems);
                });
            }
        }

        /// <summary>
        /// Opens the edit dialog on the selected local reaction; saving marks the row
        /// RpmsActions.Changed.
        /// </summary>
        public void RpmsARChangeActionHandler()
        {
            RPMSAdverseViewModel ar = SelectedRpmsItem;
            AdverseReactionEditView view = new AdverseReactionEditView();
            view.Owner = base.Owner;
            AdverseReactionEditViewModel vm = new AdverseReactionEditViewModel(ReconciledItems, ar, null, null)
            {
                Title = "Edit Adverse Reaction",
                Owner = view,
                RpmsActionCode = RpmsActions.Changed,
                CloseCallback = () => { view.Close(); }
            };
            view.DataContext = vm;
            view.ShowDialog(base.Owner);
        }
        /// <summary>
        /// Marks the selected local reaction entered in error after asking for a comment.
        /// </summary>
        public void RpmsArEnteredInErrorActionHandler()
        {
            RPMSAdverseViewModel rpmsAllergy = SelectedRpmsItem;
            if (rpmsAllergy == null) return;
            // InputBox returns an empty string on Cancel, which ends the action; the default text
            // is a single space, so OK without typing still proceeds.
            string inputBoxDisplay = Interaction.InputBox("If " + rpmsAllergy.CausativeAgent + " was Entered in Error, please provide a comment", "Entered in Error", " ", -1, -1);
            if (inputBoxDisplay.Length == 0) { return; }

            foreach (ReconciledAdverseViewModel reconciled in ReconciledItems)
            {
                // Only the first reconciled row with the same agent (compared ignoring case) is
                // updated, then the loop stops; with no match nothing changes.
                if (reconciled.CausativeAgent.ToUpper() != rpmsAllergy.CausativeAgent.ToUpper()) { continue; }

                reconciled.RpmsActionCode = RpmsActions.EnteredInError;
                reconciled.EnteredInErrorComment = inputBoxDisplay;
                break;
            }
        }
        /// <summary>
        /// This handler and the two below set a fixed RPMS action on the first reconciled row whose
        /// agent matches the selected local item; a null selection does nothing.
        /// </summary>
        public void RpmsArInactivateNoLongerAllergic()
        {
            RPMSAdverseViewModel rpmsAllergy = SelectedRpmsItem;
            if (rpmsAllergy == null) return;

            foreach (ReconciledAdverseViewModel reconciled in ReconciledItems)
            {
                if (reconciled.CausativeAgent.ToUpper() != rpmsAllergy.CausativeAgent.ToUpper()) { continue; }

                reconciled.RpmsActionCode = RpmsActions.InactiveNoLongerAllergic;
                break;
            }
        }
        public void RpmsArInactivateTolerable()
        {
            RPMSAdverseViewModel rpmsAllergy = SelectedRpmsItem;
            if (rpmsAllergy == null) return;

            foreach (ReconciledAdverseViewModel reconciled in ReconciledItems)
            {
                if (!reconciled.CausativeAgent.EqualsI(rpmsAllergy.CausativeAgent)) { continue; }

                reconciled.RpmsActionCode = RpmsActions.InactiveTolerableReaction;
                break;
            }
        }
        public void RpmsArReactivateHandler()
        {
            RPMSAdverseViewModel rpmsAllergy = SelectedRpmsItem;
            if (rpmsAllergy == null) return;

            foreach (ReconciledAdverseViewModel reconciled in ReconciledItems)
            {
                if (!reconciled.CausativeAgent.EqualsI(rpmsAllergy.CausativeAgent)) { continue; }

                reconciled.RpmsActionCode = RpmsActions.Reactivate;
                break;
            }
        }

        #region Private helpers
        protected override bool GetHasBeenViewed(CdaDocumentRecord doc)
        {
            return doc?.HasSeenAllergies ?? false;
        }

        /// <summary>
        /// Source reactions are built from the document only on first load and cached on the
        /// document; later loads just copy the cache into SourceItems.
        /// </summary>
        protected override void InternalLoadSourceDocument(CdaDocumentRecord doc)
        {
            if (!doc.LoadedAllergies)
            {
                var adverseReactions = CdaAllergyFactory.BuildAll(doc);
                doc.SourceAdverseReactions.AddRange(adverseReactions);
                doc.LoadedAllergies = true;
            }
            SourceItems.Clear();
            SourceItems.AddRange(doc.SourceAdverseReactions);
        }
        /// <summary>
        /// Sets a do-not-add action on every selected source item and on every reconciled row with
        /// the same agent, not just the first. If no row matches, it adds one built from the source
        /// item's agent, type and reaction text.
        /// </summary>
        public void UpdateReconciledActionWithCcdaDontAdd(CcdaActions newActionCode)
        {
            foreach (SourceAdverseReactionViewModel item in SelectedSourceItems)
            {
                item.CcdaAction = newActionCode;
                bool isMatch = false;
                foreach (ReconciledAdverseViewModel reconciled in ReconciledItems)
                {
                    if (reconciled.CausativeAgent.EqualsI(item.CausativeAgent))
                    {
                        isMatch = true;
                        reconciled.CcdaActionCode = newActionCode;
                    }
                }
                if (!isMatch)
                {
                    ReconciledItems.Add(new ReconciledAdverseViewModel() { CausativeAgent = item.CausativeAgent, Event = item.TypeOfAllergy, SignsSymptoms = item.Reaction, CcdaActionCode = newActionCode });
                }
            }
        }
        /// <summary>
        /// Local-item commands need an unlocked visit and at least one selected local item.
        /// </summary>
        private bool CanExecuteRpmsReactionCommand(object param = null)
        {
            return Context.UnlockedVisitSelected && SelectedRpmsItems.Any();
        }


        protected override void SetHasBeenViewed(CdaDocumentRecord doc, bool viewed)
        {
            if (doc != null)
                doc.HasSeenAllergies = viewed;
        }

        /// <summary>
        /// Marks each selected local item reviewed with no action on its first matching reconciled
        /// row.
        /// </summary>
        protected override void MarkSelectedRpmsReviewedNoAction()
        {
            foreach (RPMSAdverseViewModel rpmsAllergy in SelectedRpmsItems)
            {
                foreach (ReconciledAdverseViewModel reconciled in ReconciledItems)
                {
                    if (!reconciled.CausativeAgent.EqualsI(rpmsAllergy.CausativeAgent)) { continue; }

                    reconciled.RpmsActionCode = RpmsActions.ReviewedNoAction;
                    break;
                }
            }
        }

        private bool CanExecuteSourceReactionCommand(object param = null)
        {
            return Context.UnlockedVisitSelected && SelectedSourceItems.Any();
        }
        /// <summary>
        /// Overloads accept handlers with or without a parameter; both share the can-execute check
        /// and watched properties for their side.
        /// </summary>
        private ICommand RpmsReactionCommand(string commandName, Action<Object> action)
        {
            return GetCommand(commandName, action, CanExecuteRpmsReactionCommand, RpmsReactionCommandWatchedProperties);
        }
        private ICommand RpmsReactionCommand(string commandName, Action action)
        {
            return GetCommand(commandName, action, CanExecuteRpmsReactionCommand, RpmsReactionCommandWatchedProperties);
        }
        private ICommand SourceReactionCommand(string commandName, Action<Object> action)
        {
            return GetCommand(commandName, action, CanExecuteSourceReactionCommand, SourceReactionCommandWatchedProperties);
        }
        private ICommand SourceReactionCommand(string commandName, Action action)
        {
            return GetCommand(commandName, action, CanExecuteSourceReactionCommand, SourceReactionCommandWatchedProperties);
        }
        #endregion

    }
}
