/*
 * What a section of the reconciliation window (allergies, medications, problems) offers the
 * window: loading the patient's own items and an incoming document's, accepting, cancelling and
 * saving the signed result, and its title, state and details dialog. Written from its
 * implementation, ReconcilableBase (whose SetOwner, naming a WPF type, stays out of it, so that
 * the sections load where WPF cannot).
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using sydeLor.Model.Document;

namespace sydeLor.ViewModel
{
    public interface IReconcilable
    {
        /// <summary>Raised whenever the patient's own items start or finish loading.</summary>
        event EventHandler RpmsItemLoadStateChanged;

        /// <summary>Raised once the section's reconciled items are queued for signature.</summary>
        event EventHandler ReconciliationAccepted;

        /// <summary>True when every active item of the document has been reviewed.</summary>
        bool AllSourceItemsReviewed { get; }

        bool HasBeenViewed { get; set; }

        /// <summary>True when the section has nothing the user must act on or sign.</summary>
        bool HasNoItemsToSign { get; }

        bool ReconciledItemsPanelExpanded { get; set; }

        bool RpmsItemsFullyLoaded { get; }

        /// <summary>The section's name, starred while the document's part has not been viewed.</summary>
        string SectionDisplayTitle { get; }

        string SectionName { get; }

        void AcceptReconciliation(bool clearTracker);

        void CancelReconciliation();

        DetailsViewModel GetDetailsVm();

        void LoadSourceDocumentData(CdaDocumentRecord doc);

        /// <summary>Saves the reconciled items once they are signed.</summary>
        void ProcessSignedItems();

        void ReloadRpmsData(bool keepUnsigned);
    }

    public interface IReconcilable<Rpms, Source, Reconcil> : IReconcilable
    {
        ICommand ReconciledAcceptCommand { get; }

        ObservableCollection<Reconcil> ReconciledItems { get; }

        ObservableCollection<Rpms> RpmsItems { get; }

        ObservableCollection<Source> SourceItems { get; }
    }
}
