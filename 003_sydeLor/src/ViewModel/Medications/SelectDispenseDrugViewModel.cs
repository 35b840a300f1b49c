/*
 * Holds the offered drugs for binding and the user's pick, and records how the dialog ended. After
 * closing, UserMadeSelection and SelectedDispenseDrug together carry the outcome: Save sets the
 * flag and keeps the pick, and Cancel clears the pick.
 */
using sydeLor.Model.Medications;
using CDACommon.Extensions;
using ViewModelBase = CDACommon.ViewModel.BaseViewModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace sydeLor.ViewModel.Medications
{
    public class SelectDispenseDrugViewModel : ViewModelBase
    {
        public SelectDispenseDrugViewModel(IEnumerable<DispenseDrug> availableDispenseDrugs)
        {
            this.DispenseDrugs = availableDispenseDrugs.AsObservable();
        }

        /// <summary>
        /// Only Save sets this and nothing resets it, so it stays true even when a null pick was
        /// saved.
        /// </summary>
        public bool UserMadeSelection { get; set; }

        #region Commands

        #region SaveCommand

        public ICommand SaveCommand
        {
            get
            {
                // The predicate always returns true, so the command runs with or without a pick.
                return GetCommand("SaveCommand",
                                  () =>
                                  {
                                      this.UserMadeSelection = true;
                                      // With no Owner nothing closes, but the result is still
                                      // recorded.
                                      this.Owner?.Close();
                                  },
                                  x => true);
            }
        }

        #endregion

        #region CancelCommand

        public ICommand CancelCommand
        {
            get
            {
                return GetCommand("CancelCommand",
                                  () =>
                                  {
                                      // UserMadeSelection is left unchanged, so Save followed by
                                      // Cancel reports a selection with a null drug.
                                      this.SelectedDispenseDrug = null;
                                      this.Owner?.Close();
                                  },
                                  x => true);
            }
        }

        #endregion

        #endregion

        #region Backing Fields

        private ObservableCollection<DispenseDrug> _dispenseDrugs;
        private DispenseDrug _selectedDispenseDrug;

        #endregion

        #region Calculated Properties

        public ObservableCollection<DispenseDrug> DispenseDrugs
        {
            get { return _dispenseDrugs; }
            // Notifies on every set, even when the same value is assigned.
            set { _dispenseDrugs = value; NotifyPropertyChanged("DispenseDrugs"); }
        }

        public DispenseDrug SelectedDispenseDrug
        {
            get { return _selectedDispenseDrug; }
            set { _selectedDispenseDrug = value; NotifyPropertyChanged("SelectedDispenseDrug"); }
        }
        #endregion

    }
}
