/*
 * Defines the base view models for the details dialog, which lists the selected local record items
 * next to the selected incoming document items for the current patient. The non-generic base gives
 * the dialog a close callback plus save and close commands that it can bind without knowing the
 * item types. The generic class keeps both item lists as observable collections, derives the
 * selected items from each item's IsSelected flag, and offers enable checks for single and multi
 * selection. Save and close both run an overridable hook and then invoke CloseCallback, which the
 * opening view model sets so that the dialog closes.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;

using MSC.VC.Common.Extensions;
using ViewModelBase = CDACommon.ViewModel.BaseViewModel;
using CDACommon.VueCentric;
using CDACommon.Extensions;
#endregion

namespace sydeLor.ViewModel
{
    public abstract class DetailsViewModel : ViewModelBase, ICloseCommandProvider, ISaveCommandProvider
    {
        public virtual Action<string> CloseCallback { get; set; }

        public abstract System.Windows.Input.ICommand CloseCommand { get; }

        public abstract System.Windows.Input.ICommand SaveCommand { get; }
    }



    public abstract class DetailsViewModel<T, R> : DetailsViewModel where T : Model.IMatchable
        where R : Model.IMatchable
    {
        private T _selectedRpmsObject;

        private R _selectedSourceObject;
        protected IProvideReconcileCommands CommandProvider;



        public DetailsViewModel(
            IProvideReconcileCommands commandProvider,
            IEnumerable<T> rpmsObjects,
            IEnumerable<R> sourceObjects)
        {
            // The provider is only stored here, so derived dialogs can forward their item commands
            // to the owning reconciliation view model.
            this.CommandProvider = commandProvider;
            this.RpmsObjects = rpmsObjects.AsObservable();
            this.SourceObjects = sourceObjects.AsObservable();

            // When the patient name is empty, PatientInfo stays null and the header shows no
            // patient line.
            if (!string.IsNullOrEmpty(Context.Patient.Name))
            {
                this.PatientInfo = $"Patient: {Context.Patient.Name} | HR#: {Context.Patient.HRN}";
            }

            this.Title = "Details";
        }



        public virtual string PatientInfo { get; set; }

        public virtual System.Collections.ObjectModel.ObservableCollection<T> RpmsObjects { get; set; }



        public override System.Windows.Input.ICommand SaveCommand => this.GetCommand(
            nameof(this.SaveCommand),
            _ =>
            {
                // BeforeSave runs before the callback, so a derived class can apply its changes
                // while the dialog is still open.
                this.BeforeSave();

                this.CloseCallback?.Invoke(null);
            },
            _ => true);

        public virtual T SelectedRpmsObject
        {
            get { return _selectedRpmsObject; }
            set
            {
                _selectedRpmsObject = value;
                this.NotifyPropertyChanged(nameof(this.SelectedRpmsObject));
            }
        }

        /// <summary>
        /// This is recomputed from the IsSelected flags on every read, not taken from
        /// SelectedRpmsObject, so it covers multi-selection.
        /// </summary>
        public IEnumerable<T> SelectedRpmsObjects => this.RpmsObjects.Where(x => x.IsSelected);

        public virtual R SelectedSourceObject
        {
            get { return _selectedSourceObject; }
            set
            {
                _selectedSourceObject = value;
                this.NotifyPropertyChanged(nameof(this.SelectedSourceObject));
            }
        }

        public IEnumerable<R> SelectedSourceObjects => this.SourceObjects.Where(x => x.IsSelected);

        public virtual System.Collections.ObjectModel.ObservableCollection<R> SourceObjects { get; set; }



        /// <summary>
        /// Enabled when an unlocked visit is selected and at least one local item is checked. With
        /// two items checked, this returns true but the Single variant returns false.
        /// </summary>
        protected bool CommandEnableRpmsMulti()
        {
            return Context.UnlockedVisitSelected && this.SelectedRpmsObjects.Any();
        }



        protected bool CommandEnableRpmsSingle()
        {
            // Count() walks the whole filtered sequence, and exactly one checked item is required.
            return Context.UnlockedVisitSelected && this.SelectedRpmsObjects.Count() == 1;
        }



        protected bool CommandEnableSourceMulti()
        {
            return Context.UnlockedVisitSelected && this.SelectedSourceObjects.Any();
        }



        protected bool CommandEnableSourceSingle()
        {
            return Context.UnlockedVisitSelected && this.SelectedSourceObjects.Count() == 1;
        }



        /// <inheritdoc />
        public override System.Windows.Input.ICommand CloseCommand => this.GetCommand(
            nameof(this.CloseCommand),
            _ =>
            {
                // The flag is set before BeforeCancel runs, so overrides and bindings can tell a
                // cancel apart from a save. Nothing resets it.
                this.IsClosing = true;

                this.BeforeCancel();

                this.CloseCallback?.Invoke(null);
            },
            _ => true);



        public virtual bool IsClosing { get; private set; }



        protected virtual void BeforeCancel()
        {
        }



        protected virtual void BeforeSave()
        {
        }
    }
}
