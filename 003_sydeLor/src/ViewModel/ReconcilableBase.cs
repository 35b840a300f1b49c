/*
 * Holds the shared state and commands for one reconciliation section, which sets the local
 * record's items beside the items parsed from a loaded incoming document and a list of reconciled
 * results. Loading a document clears the source items, records the document and its viewed flag,
 * lets the derived class parse it, then filters the source view, mirrors selections and hooks
 * review-change handlers. Commands are built through helper factories that combine an
 * unlocked-visit check with a selection check. Accepting first asks for confirmation when active
 * source items are still unreviewed. Derived classes supply the parsing, the accept and cancel
 * logic, and the per-document viewed storage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;

using sydeLor.Model.Document;
using sydeLor.Util;
using sydeLor.Views;

using CDACommon.Service.Message;
using ViewModelBase = CDACommon.ViewModel.BaseViewModel;
using CDACommon.VueCentric;

namespace sydeLor.ViewModel
{
    public abstract class ReconcilableBase : ViewModelBase, IReconcilable
    {
        #region interface IReconcilable
        
        /// <inheritdoc />
        public event EventHandler RpmsItemLoadStateChanged;

        /// <inheritdoc />
        public event EventHandler ReconciliationAccepted;
        
        /// <inheritdoc />
        public abstract bool AllSourceItemsReviewed { get; }

        public bool HasBeenViewed
        {
            get => this._hasBeenViewed;
            set
            {
                // Returning on an unchanged value avoids redundant notifications and a redundant
                // write to the loaded document.
                if (value == this._hasBeenViewed)
                {
                    return;
                }

                this._hasBeenViewed = value;
                this.NotifyPropertyChanged(nameof(this.HasBeenViewed));
                // HasNoItemsToSign and SectionDisplayTitle both read HasBeenViewed, so their
                // bindings are refreshed here.
                this.NotifyPropertyChanged(nameof(this.HasNoItemsToSign));
                this.NotifyPropertyChanged(nameof(this.SectionDisplayTitle));

                // and update the loaded document
                this.SetHasBeenViewed(this.LoadedDocument, value);
            }
        }

        /// <inheritdoc />
        public virtual bool ReconciledItemsPanelExpanded
        {
            get => _reconciledItemsPanelExpanded;
            set
            {
                _reconciledItemsPanelExpanded = value;
                this.NotifyPropertyChanged(nameof(this.ReconciledItemsPanelExpanded));
            }
        }

        /// <inheritdoc />
        public abstract bool HasNoItemsToSign { get; }



        public sydeLor.Model.Document.CdaDocumentRecord LoadedDocument
        {
            get => this._loadedDocument;
            set
            {
                this._loadedDocument = value;
                this.NotifyPropertyChanged(nameof(this.LoadedDocument));
            }
        }

        /// <summary>
        /// Every set, even to the same value, raises both notifications and
        /// RpmsItemLoadStateChanged. HasNoItemsToSign depends on this flag.
        /// </summary>
        public bool RpmsItemsFullyLoaded
        {
            get => this._rpmsItemsFullyLoaded;
            protected set
            {
                this._rpmsItemsFullyLoaded = value;
                this.NotifyPropertyChanged(nameof(this.RpmsItemsFullyLoaded));
                this.NotifyPropertyChanged(nameof(this.HasNoItemsToSign));
                this.RpmsItemLoadStateChanged?.Invoke(this, new EventArgs());
            }
        }

        public virtual bool RpmsItemStubsLoaded
        {
            get => this._rpmsItemStubsLoaded;
            set
            {
                this._rpmsItemStubsLoaded = value;
                this.NotifyPropertyChanged(nameof(this.RpmsItemStubsLoaded));
            }
        }

        /// <inheritdoc />
        public virtual string SectionDisplayTitle => this.HasBeenViewed ? this.SectionName : $"*{this.SectionName}";

        /// <inheritdoc />
        public abstract string SectionName { get; }

        /// <inheritdoc />
        public abstract void AcceptReconciliation(bool clearTracker);

        /// <inheritdoc />
        public abstract void CancelReconciliation();

        /// <inheritdoc />
        public abstract DetailsViewModel GetDetailsVm();

        /// <inheritdoc />
        public abstract void LoadSourceDocumentData(CdaDocumentRecord doc);




        /// <inheritdoc />
        public abstract void ProcessSignedItems();
        #endregion

        public CdaDocumentRecord _loadedDocument;
        protected bool _hasBeenViewed;
        protected bool _reconciledItemsPanelExpanded;
        protected bool _rpmsItemsFullyLoaded;
        protected bool _rpmsItemStubsLoaded;



        protected ReconcilableBase()
        {
        }



        /// <inheritdoc />
        public abstract void ReloadRpmsData(bool keepUnsigned);

        /// <summary>
        /// The window the section's dialogs are shown over. Not virtual: a virtual method that
        /// names a WPF type keeps the class from loading where WPF cannot (Mono).
        /// </summary>
        public void SetOwner(Window owner)
        {
            this.Owner = owner;
        }



        protected abstract bool GetHasBeenViewed(CdaDocumentRecord doc);



        protected abstract void InternalLoadSourceDocument(CdaDocumentRecord doc);



        protected abstract void MarkSelectedRpmsReviewedNoAction();

        protected void RaiseReconciliationAccepted()
        {
            this.ReconciliationAccepted?.Invoke(this, new EventArgs());
        }

        protected abstract void SetHasBeenViewed(CdaDocumentRecord doc, bool viewed);
    }



    public abstract class ReconcilableBase<Rpms, Source, Reconcil> : ReconcilableBase,
                                                                               IReconcilable<Rpms, Source, Reconcil>
        where Rpms : Model.IMatchable,
                     Model.IMayBeStub
        where Source : Model.ISourceObject
        where Reconcil : Model.IMatchable
    {
        /// <summary>
        /// These name lists are passed to GetCommand with the enable check of the matching command
        /// kind. Each includes the visit flag that all the checks read.
        /// </summary>
        private static readonly string[] RpmsCommandWatchedProperties =
            {
                nameof(Context.UnlockedVisitSelected), nameof(ReconcilableBase<Rpms, Source, Reconcil>.SelectedRpmsItem)
            };

        private static readonly string[] SourceCommandWatchedProperties =
            {
                nameof(Context.UnlockedVisitSelected), nameof(ReconcilableBase<Rpms, Source, Reconcil>.SelectedSourceItem)
            };

        private static readonly string[] RequiresVisitCommandWatchedProperties =
            {
                nameof(Context.UnlockedVisitSelected)
            };
        protected ObservableCollection<Reconcil> _reconciledItems = new ObservableCollection<Reconcil>();
        protected Reconcil _selectedReconciledItem;
        protected Rpms _selectedRpmsItem;
        protected Source _selectedSourceItem;
        protected ObservableCollection<Rpms> _rpmsItems = new ObservableCollection<Rpms>();
        protected ObservableCollection<Source> _sourceItems = new ObservableCollection<Source>();

        private int _inactiveCount;
        private bool _showInactiveSourceItems;
        private ICollectionView _sourceCollectionView;



        /// <inheritdoc />
        public override bool AllSourceItemsReviewed => this.SourceItems.All(x => x.Reviewed || !x.IsActive);

        /// <inheritdoc />
        public override bool HasNoItemsToSign
        {
            get
            {
                // All five conditions must hold. A viewed document with fully loaded local data,
                // no local items and only inactive source items gives true, while a single active
                // source item gives false.
                if (this.LoadedDocument != null && this.HasBeenViewed && this.RpmsItemsFullyLoaded &&
                    this.RpmsItems.Count == 0 &&
                    this.SourceItems.Count(x => x.IsActive) == 0)
                {
                    return true;
                }

                return false;
            }
        }


        public int InactiveCount
        {
            get { return _inactiveCount; }
            set
            {
                _inactiveCount = value;
                this.NotifyPropertyChanged(nameof(this.InactiveCount));
            }
        }



        /// <inheritdoc />
        public virtual System.Windows.Input.ICommand ReconciledAcceptCommand => this.GetCommand(
            nameof(this.ReconciledAcceptCommand),
            x =>
            {
                // When active items remain unreviewed, the user is asked first, and any answer
                // other than Yes leaves the reconciliation untouched.
                if (!this.ConfirmAllItemsReviewed())
                {
                    return;
                }

                // A bool parameter is passed through as is, and anything else, including null,
                // means true. A parameter of false accepts without clearing the tracker.
                var clear = x is bool isTrue ? isTrue : true;
                this.AcceptReconciliation(clear);
            },
            cp => this.RpmsItemsFullyLoaded && Context.UnlockedVisitSelected && this.LoadedDocument != null,
            nameof(this.RpmsItemsFullyLoaded),
            nameof(Context.UnlockedVisitSelected),
            nameof(this.LoadedDocument));



        public System.Windows.Input.ICommand ReconciledCancelCommand => this.GetCommand(
            nameof(this.ReconciledCancelCommand),
            this.CancelReconciliation,
            cp => Context.UnlockedVisitSelected && this.ReconciledItems.Any(),
            nameof(Context.UnlockedVisitSelected),
            nameof(this.ReconciledItems));



        public virtual ObservableCollection<Reconcil> ReconciledItems => this._reconciledItems;

        /// <inheritdoc />
        public virtual ObservableCollection<Rpms> RpmsItems => this._rpmsItems;

        public virtual System.Windows.Input.ICommand RpmsReviewedNoActionCommand => this.RpmsCommand(
            nameof(this.RpmsReviewedNoActionCommand),
            this.MarkSelectedRpmsReviewedNoAction);

        public virtual Reconcil SelectedReconciledItem
        {
            get => _selectedReconciledItem;
            set
            {
                _selectedReconciledItem = value;
                this.NotifyPropertyChanged(nameof(this.SelectedReconciledItem));
            }
        }

        public virtual IEnumerable<Reconcil> SelectedReconciledItems
            => this.ReconciledItems.Where(x => x.IsSelected);

        public virtual Rpms SelectedRpmsItem
        {
            get => _selectedRpmsItem;
            set
            {
                _selectedRpmsItem = value;
                this.NotifyPropertyChanged(nameof(this.SelectedRpmsItem));
            }
        }

        /// <summary>
        /// Stub records are excluded, so checked stubs never count toward command enablement or the
        /// details dialog.
        /// </summary>
        public virtual IEnumerable<Rpms> SelectedRpmsItems => this.RpmsItems.Where(x => x.IsSelected && !x.IsRecordStub);

        public virtual Source SelectedSourceItem
        {
            get => _selectedSourceItem;
            set
            {
                _selectedSourceItem = value;
                this.NotifyPropertyChanged(nameof(this.SelectedSourceItem));
            }
        }

        public virtual IEnumerable<Source> SelectedSourceItems
            => this.SourceItems.Where(x => x.IsSelected);

        public System.Windows.Input.ICommand SetAllReviewedCommand => this.GetCommand(
            nameof(this.SetAllReviewedCommand),
            x =>
            {
                // Every source item is marked, including inactive ones that the filter may be
                // hiding.
                foreach (var source in this.SourceItems)
                {
                    source.Reviewed = true;
                }

                this.NotifyPropertyChanged(nameof(this.ShowSetAllReviewedButton));
            },
            x => true);



        public bool ShowInactiveSourceItems
        {
            get { return _showInactiveSourceItems; }
            set
            {
                _showInactiveSourceItems = value;
                this.NotifyPropertyChanged(nameof(this.ShowInactiveSourceItems));
                // Refresh re-runs FilterSourceItem, so hidden inactive items appear or disappear
                // at once. The view is null until a document has been loaded.
                this.SourceCollectionView?.Refresh();
            }
        }

        public virtual System.Windows.Input.ICommand ShowSelectedDetailsCommand => this.GetCommand(
            nameof(this.ShowSelectedDetailsCommand),
            this.ShowSelectedDetails,
            x => this.SelectedRpmsItems.Any() || this.SelectedSourceItems.Any(),
            nameof(this.SelectedRpmsItem),
            nameof(this.SelectedSourceItem));

        /// <summary>
        /// True while at least one active source item is still unreviewed.
        /// </summary>
        public bool ShowSetAllReviewedButton => this.SourceItems.Count != 0 &&
                                                this.SourceItems.Any(x => !x.Reviewed && x.IsActive);

        public virtual ICollectionView SourceCollectionView
        {
            get => this._sourceCollectionView;
            set
            {
                this._sourceCollectionView = value;
                this.NotifyPropertyChanged(nameof(this.SourceCollectionView));
            }
        }

        /// <inheritdoc />
        public virtual ObservableCollection<Source> SourceItems => this._sourceItems;



        /// <inheritdoc />
        public override void LoadSourceDocumentData(CdaDocumentRecord doc)
        {
            // The old source items are cleared before anything else, so the filter and mirroring
            // steps below see only the new document's items.
            this.SourceItems.Clear();
            this.SelectedRpmsItem = default(Rpms);

            // The document must be stored before HasBeenViewed is assigned, because that setter
            // writes the viewed flag back into LoadedDocument. doc must not be null, since
            // doc.xDoc is read below.
            this.LoadedDocument = doc;
            this.HasBeenViewed = this.GetHasBeenViewed(this.LoadedDocument);

            // Without parsed XML no source items are loaded, but the presentation and
            // notifications below still run and leave an empty list.
            if (null != doc.xDoc)
            {
                this.InternalLoadSourceDocument(doc);
            }

            // Filtering and mirroring must follow the load so that they act on the newly created
            // items.
            this.ResetSourcePresentation();
            UiUtil.MirrorSelections(this.RpmsItems, this.SourceItems, this.ReconciledItems);
            this.ResetSetAllReviewed();
            this.NotifyPropertyChanged(nameof(this.HasNoItemsToSign));
        }



        protected virtual bool CanExecuteRequiresVisitCommand(object param = null)
        {
            return Context.UnlockedVisitSelected;
        }

        protected virtual bool CanExecuteRpmsCommand(object param = null)
        {
            // Unlike the DetailsViewModel checks, these accept one or more checked non-stub items.
            return Context.UnlockedVisitSelected
                   && this.SelectedRpmsItems.Any();
        }

        protected virtual bool CanExecuteSourceCommand(object param = null)
        {
            return Context.UnlockedVisitSelected
                   && this.SelectedSourceItems.Any();
        }



        /// <summary>
        /// Each element must implement IActivatable or the cast throws. An inactive item passes
        /// only while ShowInactiveSourceItems is true.
        /// </summary>
        protected bool FilterSourceItem(object e)
        {
            var loggy = (Model.IActivatable)e;
            return this.ShowInactiveSourceItems || loggy.IsActive;
        }

        protected void HandleShowInactiveSourceItemsChanged()
        {
            if (this._sourceCollectionView == null)
            {
                return;
            }

            this._sourceCollectionView.Refresh();
        }



        /// <summary>
        /// Each helper has an Action&lt;object&gt; and an Action overload, so commands can ignore
        /// or use the command parameter. Both share the same enable check and watched properties.
        /// </summary>
        protected virtual System.Windows.Input.ICommand RequiresVisitCommand(
            string commandName,
            Action<object> action)
        {
            return this.GetCommand(
                commandName,
                action,
                this.CanExecuteRequiresVisitCommand,
                RequiresVisitCommandWatchedProperties);
        }

        protected virtual System.Windows.Input.ICommand RequiresVisitCommand(string commandName, Action action)
        {
            return this.GetCommand(
                commandName,
                action,
                this.CanExecuteRequiresVisitCommand,
                RequiresVisitCommandWatchedProperties);
        }



        protected virtual System.Windows.Input.ICommand RpmsCommand(string commandName, Action<object> action)
        {
            return this.GetCommand(
                commandName,
                action,
                this.CanExecuteRpmsCommand,
                RpmsCommandWatchedProperties);
        }

        protected virtual System.Windows.Input.ICommand RpmsCommand(string commandName, Action action)
        {
            return this.GetCommand(
                commandName,
                action,
                this.CanExecuteRpmsCommand,
                RpmsCommandWatchedProperties);
        }



        protected virtual void ShowSelectedDetails()
        {
            try
            {
                // The dialog is modal. The view model's save and close commands call
                // CloseCallback, which closes this dialog instance and ends ShowDialog.
                var dlg = new DetailsView();
                var vm = this.GetDetailsVm();
                dlg.DataContext = vm;
                vm.CloseCallback = pr => { dlg.Close(); };
                dlg.ShowDialog(this.Owner);
            }
            catch (Exception ex)
            {
                // Failures while building or showing the dialog are reported to the user rather
                // than propagated to the command.
                MessageService.ErrorMessage(ex, null);
            }
        }

        protected virtual System.Windows.Input.ICommand SourceCommand(string commandName, Action<object> action)
        {
            return this.GetCommand(
                commandName,
                action,
                this.CanExecuteSourceCommand,
                SourceCommandWatchedProperties);
        }

        protected virtual System.Windows.Input.ICommand SourceCommand(string commandName, Action action)
        {
            return this.GetCommand(
                commandName,
                action,
                this.CanExecuteSourceCommand,
                SourceCommandWatchedProperties);
        }



        private bool ConfirmAllItemsReviewed()
        {
            if (this.AllSourceItemsReviewed)
            {
                return true;
            }

            var msg =
                "Not all " + this.SectionName +
                " from the document have been reviewed\n\nDo you wish to continue anyway?";
            var res = MessageService.Ask(msg, QuestionType.YesNo, "Unreviewed items");

            return res == InteractionResult.Yes;
        }



        private void ResetSetAllReviewed()
        {
            // handle property changes on these source items
            foreach (var source in this.SourceItems)
            {
                // Removing first keeps an item that is already hooked from getting a second
                // handler when a document is reloaded. Removing a handler that was never added
                // does nothing.
                source.PropertyChanged -= this.SourceItem_PropertyChanged;
                source.PropertyChanged += this.SourceItem_PropertyChanged;
            }

            // and notify for the current values
            this.NotifyPropertyChanged(nameof(this.ShowSetAllReviewedButton));
        }



        private void ResetSourcePresentation()
        {
            // This is the default view shared by every binding to SourceItems, so the filter
            // applies wherever the collection is bound directly.
            var sourceCol = CollectionViewSource.GetDefaultView(this.SourceItems);
            sourceCol.Filter = this.FilterSourceItem;
            sourceCol.Refresh();

            // A selected item that the filter now hides is dropped from the selection, so
            // SelectedSourceItem never points at an invisible row.
            if (!sourceCol.Contains(this.SelectedSourceItem))
            {
                this.SelectedSourceItem = default(Source);
            }

            this.SourceCollectionView = sourceCol;

            // The count covers all inactive items whether they are shown or not, so the UI can
            // report how many are hidden.
            this.InactiveCount = this.SourceItems.Count(x => !x.IsActive);
        }



        private void SourceItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only review changes affect the Set All Reviewed button, so other property changes
            // are ignored.
            if (e.PropertyName == "Reviewed")
            {
                this.NotifyPropertyChanged(nameof(this.ShowSetAllReviewedButton));
            }
        }
    }
}
