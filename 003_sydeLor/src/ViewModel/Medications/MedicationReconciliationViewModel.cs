/*
 * Drives the medication section of the reconciliation screen: record medications load
 * asynchronously into RpmsItems, source-document medications into SourceItems, and ReconciledItems
 * holds one row per record medication plus any rows added from the source or the expanders.
 * Commands route user actions to MedsOrderProcessor, which edits ReconciledItems. Each command is
 * enabled only while an unlocked visit is selected and the matching list has a selection.
 * AcceptReconciliation then walks ReconciledItems, queues order actions for electronic signature
 * through ESig and records every row in the signing tracker. CancelReconciliation and
 * ReloadRpmsData discard unsigned work by rebuilding the rows from the record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using sydeLor.Model;
using sydeLor.Model.Document;
using sydeLor.Model.Medications;
using sydeLor.Service;
using sydeLor.Service.Helpers;
using sydeLor.Service.Medications;
using sydeLor.Util;
using BEHESigService;
using MSC.VC.Common;
using MSC.VC.Common.Extensions;
using CDACommon.Debug;
using CDACommon.Extensions;
using CDACommon.Service.Message;
using CDACommon.VueCentric;
using NORVOTRO.Model;

namespace sydeLor.ViewModel.Medications
{
	public class MedicationReconciliationViewModel : ReconcilableBase<RPMSMedViewModel, SourceMedicationViewModel, ReconciledMedicationsViewModel>, IProvideMedicationReconcileCommands
	{
		#region State Variables
		private bool _enableMedChangeCommands;
		/// <summary>
		/// Supplies the record medications; ReloadRpmsData calls it on every reload.
		/// </summary>
		private IRecordDataProvider<RPMSMedViewModel> _recordProvider;

		private string _tooltipChange;
		private string _tooltipDiscontinue;
		private string _tooltipRenew;
		#endregion

		public MedicationReconciliationViewModel(IRecordDataProvider<RPMSMedViewModel> recordProvider)
		{
			_recordProvider = recordProvider;
		}

		#region Properties
		public bool EnableMedChangeCommands
		{
			get { return _enableMedChangeCommands; }
			set
			{
				_enableMedChangeCommands = value;
				NotifyPropertyChanged("EnableMedChangeCommands");
			}
		}

		public ICommand MedsAddNVCommand
		{
			get
			{
				return SourceMedicationCommand("MedsAddNVCommand", MedsAddNVActionHandler);
			}
		}

		public ICommand MedsAddOPCommand
		{
			get
			{
				return SourceMedicationCommand("MedsAddOPCommand", MedsAddOPActionHandler);
			}
		}

		public ICommand MedsDiscontinueCommand
		{
			get
			{
				return RpmsMedicationCommand("MedsDiscontinueCommand", MedsDiscontinueActionHandler);
			}
		}

		public ICommand MedsRenewCommand
		{
			get
			{
				return RpmsMedicationCommand("MedsRenewCommand", MedsRenewActionHandler);
			}
		}

		public ICommand ReconciledExpanderAddNVMedCommand
		{
			get { return RequiresVisitCommand("ReconciledExpanderAddNVMedCommand", ReconciledExpanderAddNVMed); }
		}

		public ICommand ReconciledExpanderAddOPMedCommand
		{
			get { return RequiresVisitCommand("ReconciledExpanderAddOPMedCommand", ReconciledExpanderAddOPMed); }
		}

		public ICommand RpmsAddCommand
		{
			// Reading this property throws; the message names the two commands to bind to instead.
			get { throw new NotImplementedException("Please bind to ReconciledExpanderAddOPMedCommand or ReconciledExpanderAddNVMedCommand instead."); }
		}

		public ICommand RpmsChangeCommand
		{
			get
			{
				return RpmsMedicationCommand("RpmsChangeCommand", MedsChangeActionHandler);
			}
		}

		public ICommand RpmsDeleteCommand
		{
			get { throw new InvalidOperationException("Deletion of Medications is not allowed. Please use discontinue instead."); }
		}

		public override string SectionName { get { return "Medications"; } }

		public ICommand SourceAddCommand
		{
			get { throw new NotImplementedException("Please bind to MedsAddOPCommand or MedsAddNVCommand instead."); }
		}

		public ICommand SourceDoNotAddDiscontinueCommand
		{
			get
			{
				return SourceMedicationCommand("SourceDoNotAddDiscontinueCommand", SourceDoNotAddDiscontinue);
			}
		}

		public ICommand SourceDoNotAddNotSignificantCommand
		{
			get { throw new NotImplementedException("Not valid for this object type"); }
		}

		public ICommand SourceDoNotAddRedundantCommand
		{
			get
			{
				return SourceMedicationCommand("SourceDoNotAddRedundantCommand", SourceDoNotAddRedundant);
			}
		}

		public string TooltipChange
		{
			get { return _tooltipChange; }
			set
			{
				_tooltipChange = value;
				NotifyPropertyChanged("TooltipChange");
			}
		}

		public string TooltipDiscontinue
		{
			get { return _tooltipDiscontinue; }
			set
			{
				_tooltipDiscontinue = value;
				NotifyPropertyChanged("TooltipDiscontinue");
			}
		}

		public string TooltipRenew
		{
			get { return _tooltipRenew; }
			set
			{
				_tooltipRenew = value;
				NotifyPropertyChanged("TooltipRenew");
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Every reconciled row ends up with an entry in the tracker's medication dictionary. Only
		/// rows whose record or source action is an order action are also queued with ESig.
		/// </summary>
		public override void AcceptReconciliation(bool clearTracker)
		{
			using (PerformanceTrack.Track("DEFAULT"))
			{
				TxSignState sigState;
				// The default state is Complete only when the current user is the encounter's
				// provider and may sign orders; otherwise Clerked.
				if (Context.Encounter.Provider == Context.User.Handle && Context.User.CanSignOrders)
					sigState = TxSignState.Complete;
				else
					sigState = TxSignState.Clerked;

				TxSignState nonProviderSigState;
				ESig.SigningTracker tracker = ESig.SigningTracker.Get();
				// Without a reset, entries from an earlier accept stay in the tracker, and the key
				// check below skips them.
				if (clearTracker)
					tracker.Reset();

				Dictionary<string, ESigInfo> savedMedSigs = tracker.ForType(ESigType.Medication);
				foreach (var med in ReconciledItems)
				{
					MedsOrder order = null;
					// Reset for each row so that a downgrade or DEA upgrade made for one
					// medication does not carry over to the next.
					nonProviderSigState = sigState;
					string orderId;

					if (med.RpmsActionCode.IsOrderAction() || med.CcdaActionCode.IsOrderAction())
					{
						// An attached MedsOrder takes precedence over the medication's own order
						// id.
						orderId = med.Medication.OrderId;
						if (med.MedsOrder != null)
						{
							order = med.MedsOrder;
							orderId = order.ID;
						}

						if (!string.IsNullOrEmpty(orderId))
						{
							// An order that needs no signature is filed as Clerked even when the
							// user could complete it.
							if (!MedsRpcCalls.OrderRequiresSignature(orderId) && sigState == TxSignState.Complete)
								nonProviderSigState = TxSignState.Clerked;
						}

						if (med.RpmsActionCode == RpmsActions.Discontinued && order != null)
						{
							// Each DCType branch sets ActionOn from OriginalID. Only case 1 queues
							// a signature entry; cases 2 to 4 unlock the original order instead,
							// and case 2 also removes any entry already queued for it.
							switch (order.DCType)
							{
								case 1:
									ESig.Add(ESigType.Medication, order.ID, order.Text, " Reconciled Medications", nonProviderSigState);
									order.ActionOn = order.OriginalID + "=DC";
									break;

								case 2:
									ESig.Remove(ESigType.Medication, order.OriginalID);
									// A missing or "0" new id gets the DL suffix; any other id
									// gets CA.
									if (order.ID == "0" || string.IsNullOrEmpty(order.ID))
										order.ActionOn = order.OriginalID + "=DL";
									else
										order.ActionOn = order.OriginalID + "=CA";
									MedsRpcCalls.UnlockOrder(order.OriginalID);
									break;

								case 3:
									order.ActionOn = order.OriginalID + "=DC";
									MedsRpcCalls.UnlockOrder(order.OriginalID);
									break;

								default:
									MedsRpcCalls.UnlockOrder(order.OriginalID);
									break;
							}
						}
						else
						{
							StringId orderableItem = med.Medication.OrderableItem;
							// The DEA check is skipped for Clerked items, so only a Complete row
							// can become DEASchedule.
							if (nonProviderSigState != TxSignState.Clerked && orderableItem != null && MedsRpcCalls.IsDEAClassified((int)orderableItem.Id, "2345"))
								nonProviderSigState = TxSignState.DEASchedule;

							ESig.Add(ESigType.Medication, orderId, string.Format("{0}: {1}", med.Medication.GetSIGComplete(" "), med.Actions)
								, " Reconciled Medications", nonProviderSigState);
							// ActionOn is only unlocked when no signature entry exists for its
							// first ";" piece, so an order that is still queued keeps its lock.
							if (!string.IsNullOrEmpty(order?.ActionOn) && !ESig.ExistsForOrder(order.ActionOn.Piece(";")))
								MedsRpcCalls.UnlockOrder(order.ActionOn);
						}
					}

					var savedMedSigOrderId = med.Medication.OrderId;
					if (med.MedsOrder != null)
						savedMedSigOrderId = med.MedsOrder.ID;
					// This runs for every row, order action or not. The key comes from the same
					// order id that was used above.
					var savedMedSigKey = ESigInfo.GetESIG_ID(savedMedSigOrderId, "", "M");
					// The key check makes repeated accepts idempotent: an existing entry is kept
					// and never overwritten.
					if (!savedMedSigs.Keys.Contains(savedMedSigKey))
					{
						var savedMedSig = new ESigInfo(savedMedSigKey, med, TxSignState.Complete);
						savedMedSigs.Add(savedMedSigKey, savedMedSig);
					}
				}
				RaiseReconciliationAccepted();
			}
		}

		public override void CancelReconciliation()
		{
			// Passing false makes the rebuild drop every unsigned reconciled action, not just
			// restore it.
			ReloadRpmsData(false);

			foreach (SourceMedicationViewModel item in SourceItems)
			{
				// Source rows live on the cached document list, so their CCDA action and reviewed
				// flag must be cleared here or they would reappear on the next load.
				item.CcdaAction = CcdaActions.Blank;
				item.Reviewed = false;
			}
		}

		public override DetailsViewModel GetDetailsVm()
		{
			return new MedDetailsViewModel(this, SelectedRpmsItems, SelectedSourceItems, ReconciledItems);
		}

		public void MedsAddNVActionHandler()
		{
			// Both add handlers pass the same flags and differ only in the first argument.
			MedsOrderProcessor.AddSelectedMeds(true, SourceItems, ReconciledItems, Owner, MedOrderSettings.NoDefaultDosage | MedOrderSettings.NoDefaultSchedule);
		}

		public void MedsAddOPActionHandler()
		{
			MedsOrderProcessor.AddSelectedMeds(false, SourceItems, ReconciledItems, Owner, MedOrderSettings.NoDefaultDosage | MedOrderSettings.NoDefaultSchedule);
		}

		public void MedsChangeActionHandler()
		{
			MedsOrderProcessor.EditSelectedMeds(RpmsItems, ReconciledItems, Owner);
		}

		public void MedsDiscontinueActionHandler()
		{
			// A failure in the processor is shown to the user rather than propagated to the
			// command.
			try
			{
				MedsOrderProcessor.DCSelectedMeds(RpmsItems, ReconciledItems, Owner);
			}
			catch (Exception e)
			{
				MessageService.ErrorMessage(e);
			}
		}

		public void MedsRenewActionHandler()
		{
			try
			{
				MedsOrderProcessor.RenewSelectedMeds(RpmsItems, ReconciledItems, Owner);
			}
			catch (Exception e)
			{
				MessageService.ErrorMessage(e);
			}
		}

		public override void ProcessSignedItems()
		{
		}

		public void ReconciledExpanderAddNVMed()
		{
			MedsOrderProcessor.AddMed(true, ReconciledItems, Owner, MedOrderSettings.NoDefaultDosage | MedOrderSettings.NoDefaultSchedule);
		}

		public void ReconciledExpanderAddOPMed()
		{
			// Unlike the NV variant, this passes only NoDefaultDosage, so a default schedule is
			// allowed.
			MedsOrderProcessor.AddMed(false, ReconciledItems, Owner, MedOrderSettings.NoDefaultDosage);
		}

		/// <summary>
		/// Both flags drop to false first, so the UI knows loading has restarted until the two
		/// callbacks run.
		/// </summary>
		public override void ReloadRpmsData(bool keepUnsigned)
		{
			using (PerformanceTrack.Track("DEFAULT").Comment("Populating RPMS meds..."))
			{
				RpmsItems.Clear();
				RpmsItemStubsLoaded = false;
				RpmsItemsFullyLoaded = false;

				// Unsigned actions are cancelled on every reload. When keepUnsigned is true,
				// PopulateReconciledMedsView copies them back onto the new rows.
				MedsOrderProcessor.CancelReconciledActions(ReconciledItems.Where(x => !x.IsSigned));

				// Captured on the calling thread and handed to the provider along with the two
				// callbacks.
				SynchronizationContext context = SynchronizationContext.Current;
				_recordProvider.RetrieveAllAsync(context, (meds) =>
				{
					// The first callback receives the medications sorted by name. It rebuilds the
					// reconciled rows immediately, before full loading has finished.
					RpmsItems.AddRange(meds.OrderBy(x => x.Medication.Name));
					RpmsItemStubsLoaded = true;

					PopulateReconciledMedsView(keepUnsigned);
				}, () =>
				{
					// The second callback runs once loading is complete. It then re-applies the
					// selections across the three lists.
					RpmsItemsFullyLoaded = true;
					UiUtil.MirrorSelections(SourceItems, RpmsItems, ReconciledItems);
				});
			}
		}

		public void SourceDoNotAddDiscontinue()
		{
			MedsOrderProcessor.DontAddDiscontinueSelectedMeds(SourceItems, ReconciledItems);
		}

		public void SourceDoNotAddRedundant()
		{
			MedsOrderProcessor.DontAddRedundantSelectedMeds(SourceItems, ReconciledItems);
		}

		/// <summary>
		/// A null document counts as not viewed.
		/// </summary>
		protected override bool GetHasBeenViewed(CdaDocumentRecord doc) => doc?.HasSeenMedications ?? false;

		protected override void SetHasBeenViewed(CdaDocumentRecord doc, bool viewed)
		{
			if (doc != null)
				doc.HasSeenMedications = viewed;
		}

		protected override void InternalLoadSourceDocument(CdaDocumentRecord doc)
		{
			// Source medications are built once per document and cached on it; later loads reuse
			// the same objects.
			if (!doc.LoadedMedications)
			{
				var newMeds = CdaMedicationFactory.BuildAll(doc).OrderBy(x => x.Medication);
				doc.SourceMedications.AddRange(newMeds);
				doc.LoadedMedications = true;
			}

			SourceItems.Clear();
			SourceItems.AddRange(doc.SourceMedications);
		}

		protected override void MarkSelectedRpmsReviewedNoAction()
		{
			try
			{
				foreach (var med in SelectedRpmsItems)
				{
					// Any exception from the lookup or the assignment is reported to the user, and
					// the remaining selections are skipped.
					var reconciledMed = MedicationHelpers.RPMSGetReconcileMed(med, ReconciledItems);
					reconciledMed.RpmsActionCode = RpmsActions.ReviewedNoAction;
				}
			}
			catch (Exception ex)
			{
				MessageService.ErrorMessage(ex);
			}
		}

		private bool CanExecuteRpmsMedicationCommand(object param = null)
		{
			// Enabled only with an unlocked visit and at least one selected record medication.
			return Context.UnlockedVisitSelected && SelectedRpmsItems.Any();
		}

		private bool CanExecuteSourceMedicationCommand(object param = null)
		{
			return Context.UnlockedVisitSelected && SelectedSourceItems.Any();
		}

		/// <summary>
		/// Builds one ReviewedNoAction row per record medication. When reloadReconciled is true, it
		/// snapshots the unsigned rows before clearing and re-applies them afterwards.
		/// </summary>
		private void PopulateReconciledMedsView(bool reloadReconciled)
		{
			var tmp = new List<ReconciledMedicationsViewModel>();
			if (reloadReconciled)
			{
				tmp.AddRange(ReconciledItems.Where(x => !x.IsSigned));
			}

			ReconciledItems.Clear();

			foreach (var med in RpmsItems)
			{
				var r = new ReconciledMedicationsViewModel
				{
					Medication = med.Medication,
					Status = med.Status,
					RpmsActionCode = RpmsActions.ReviewedNoAction,
					RPMSRecord = med
				};

				r.RPMSRecord = med;
				ReconciledItems.Add(r);
			}

			if (reloadReconciled)
			{
				foreach (var rec in tmp)
				{
					// Rows are matched by medication Ien. A matched row takes over the saved
					// medication, order and both action codes.
					var item = ReconciledItems.FirstOrDefault(m => m.RPMSRecord.Medication.Ien == rec.Medication.Ien);
					if (item != null)
					{
						item.Medication = rec.Medication;
						item.MedsOrder = rec.MedsOrder;
						item.RpmsActionCode = rec.RpmsActionCode;
						item.CcdaActionCode = rec.CcdaActionCode;
					}
					else
					{
						// An unsigned row with no record medication behind it is appended as-is,
						// detached from any record.
						rec.RPMSRecord = null;
						ReconciledItems.Add(rec);
					}
				}
			}
		}

		/// <summary>
		/// These name the properties each predicate reads; they are passed to GetCommand with it.
		/// </summary>
		private static readonly string[] SourceMedicationCommandWatchedProperties =
			new string[] { "UnlockedVisitSelected", "SelectedSourceItem" };

		private static readonly string[] RpmsMedicationCommandWatchedProperties =
			new string[] { "UnlockedVisitSelected", "SelectedRpmsItem" };

		/// <param name="commandName">Name of the command being instantiated.</param>
		/// <param name="action">The code to run when the command is fired.</param>
		private ICommand RpmsMedicationCommand(string commandName, Action<object> action)
			=> GetCommand(commandName, action, CanExecuteRpmsMedicationCommand, RpmsMedicationCommandWatchedProperties);

		/// <param name="commandName">Name of the command being instantiated.</param>
		/// <param name="action">The code to run when the command is fired.</param>
		private ICommand RpmsMedicationCommand(string commandName, Action action)
			=> GetCommand(commandName, action, CanExecuteRpmsMedicationCommand, RpmsMedicationCommandWatchedProperties);

		/// <param name="commandName">Name of the command being instantiated.</param>
		/// <param name="action">The code to run when the command is fired.</param>
		private ICommand SourceMedicationCommand(string commandName, Action<object> action)
			=> GetCommand(commandName, action, CanExecuteSourceMedicationCommand, SourceMedicationCommandWatchedProperties);

		/// <param name="commandName">Name of the command being instantiated.</param>
		/// <param name="action">The code to run when the command is fired.</param>
		private ICommand SourceMedicationCommand(string commandName, Action action)
			=> GetCommand(commandName, action, CanExecuteSourceMedicationCommand, SourceMedicationCommandWatchedProperties);

		#endregion
	}
}
