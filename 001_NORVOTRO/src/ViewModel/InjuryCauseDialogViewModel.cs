/*
 * Drives a dialog where the user looks up an injury cause for a ProblemViewModel.
 * RetrieveInjuryCauses fills InjuryCauseList from the repository, using the search hint and the
 * problem's gender. Picking an item writes its mapped code and description into the problem at
 * once. The constructor keeps the problem's earlier values in a closure, and CloseCommand runs
 * that closure before reporting null. SaveCommand reports the selection and leaves the written
 * values in place. IsLexicon and IsICD are kept as opposites by their setters.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

using NORVOTRO.Base;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Interface.ViewModel;

namespace NORVOTRO.ViewModel
{
    //=========================================================================
    public class InjuryCauseDialogViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        #region Private Members
        /// <summary>
        /// The problem being edited. The selection setter writes into it directly, and the restore
        /// closure writes back into it on close.
        /// </summary>
        private readonly ProblemViewModel _pvm;
        private ItemRecord _selectedIDAndDescription;
        /// <summary>
        /// Built once in the constructor. It holds the injury ID and description the problem had
        /// before the dialog changed anything.
        /// </summary>
        private readonly Action _restoreInjury;

        /// <summary>
        /// Starts false, while _isICD starts true, so the dialog begins in ICD mode.
        /// </summary>
        private bool _isLexicon;

        #endregion

        #region Private Properties
        
        /// <summary>
        /// 
        /// </summary>
        /// <value>The encounter.</value>
        private NewEncounter Encounter
        {
            // Each read creates a new NewEncounter, so no state carries over between reads. Here
            // it is only used for its ResolvedVisitDate during retrieval.
            get
            {
               return new NewEncounter();
            }
        }

        #endregion
        #region Public Members

        /// <summary>
        /// The selected injury and description
        /// </summary>
        public ItemRecord SelectedIDAndDescription
        {
            get
            {
                return _selectedIDAndDescription;
            }

            set
            {
                // A null assignment is ignored, so the previous choice and the values already
                // written to the problem both stay.
                if (value != null)
                {
                    _selectedIDAndDescription = value;

                    // Update the corresponding ResolvedInjuryID and ResolvedInjuryDescription.
                    _pvm.ResolvedInjuryID = value.MappedICD;
                    // These values are written to the problem at once, before Save. Closing the
                    // dialog restores the values the problem held when the dialog was created.
                    _pvm.ResolvedInjuryDescription = value.SNOMEDDesc;
                    NotifyPropertyChanged("SelectedIDAndDescription");
                }
            }
        }

        /// <summary>
        /// The Injury name to be searched
        /// </summary>
        public string DialogInjuryHint { get; set; }


        /// <summary>
        /// Lexicon or ICD switching
        /// </summary>
        public bool IsLexicon
        {
            get
            {
                return _isLexicon;
            }

            // Each setter also sets the other flag to its negation. Neither setter raises a
            // notification, so a bound view will not see changes made from code.
            set
            {
                _isICD = !value;
                _isLexicon = value;
            }
        }

        public bool IsICD
        {
            get
            {
                return _isICD;
            }

            set
            {
                _isLexicon = !value;
                _isICD = value;
            }
        }

        /// <summary>
        /// Receives null when the dialog is closed and SelectedIDAndDescription when it is saved.
        /// The saved value can be null if nothing was picked, because save is always enabled.
        /// </summary>
        public Action<ItemRecord> InjuryCauseDialogCallback { get; set; }

        /// <summary>
        /// The injury cause list
        /// </summary>
        public List<ItemRecord> InjuryCauseList
        {
            get
            {
                return _injuryCauseList;
            }
            set
            {
                _injuryCauseList = value;
                NotifyPropertyChanged("InjuryCauseList");
            }
        }

        #endregion Public Members

        #region Data Members

        /// <summary>
        /// The injury cause list
        /// </summary>
        private List<ItemRecord> _injuryCauseList = new List<NORVOTRO.Model.ItemRecord>();

        /// <summary>
        /// Declared true to match _isLexicon starting false, so the two flags begin as opposites.
        /// </summary>
        private bool _isICD = true;
        #endregion

        //---------------------------------------------------------------------
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pvm">The PVM.</param>
        /// <param name="injuryCauseHint">The Injury Cause Hint.</param>
        public InjuryCauseDialogViewModel(ProblemViewModel pvm, string injuryCauseHint)
        {
            _pvm = pvm;
            // The values are copied into locals before any selection happens. Because the closure
            // captures these locals, close restores them even after several selections.
            var originalID = pvm.ResolvedInjuryID;
            var originalDescription = pvm.ResolvedInjuryDescription;
            _restoreInjury = () =>
            {
                pvm.ResolvedInjuryID = originalID;
                pvm.ResolvedInjuryDescription = originalDescription;
            };
            // The hint is only stored here. No lookup runs until RetrieveInjuryCausesCommand
            // executes.
            DialogInjuryHint = injuryCauseHint;
        }

        #endregion Constructors

        //---------------------------------------------------------------------   
        #region Commands     
        #region RetrieveInjuryCauses Command Definition

        public ICommand RetrieveInjuryCausesCommand
        {
            get
            {
                return GetCommand(
                  value: _ => 
                      {
                          // Any retrieval error is shown as a message box with the exception text.
                          // InjuryCauseList then keeps its previous contents.
                          try
                          {
                              RetrieveInjuryCauses();
                          }
                          catch (Exception ex)
                          {
                              ShowMessage(ex.Message, "Injury causes retrieval Error");
                          }
                      },
                  canExecute: _ => true);
            }
        }
        #endregion // RetrieveInjuryCauses Command Definition

        #region Methods
        /// <summary>
        /// Retrieve the injury causes.
        /// </summary>
        public void RetrieveInjuryCauses()
        {
            int startIdx = 1;
            // Any patient whose IsFemale is false is sent as "M".
            string genderString = _pvm.IsFemale ? "F" : "M";
            // The assignment goes through the InjuryCauseList setter, so the bound list is
            // notified and refreshes with the new results.
            InjuryCauseList = ProblemRepos.RetrieveInjuryCauses(DialogInjuryHint, startIdx, Encounter.ResolvedVisitDate,
                genderString,  2, 0);
        }
        #endregion Methods

        public bool IsClosing { get; private set; }
        public ICommand CloseCommand
        {
            get
            {
                return GetCommand(
                    value: _ =>
                    {
                        IsClosing = true;
                        // The restore runs before the callback, so the callback sees the problem
                        // exactly as it was before the dialog opened.
                        _restoreInjury();
                        if (InjuryCauseDialogCallback != null)
                        {
                            InjuryCauseDialogCallback(null);
                        }
                    },
                    canExecute: _ => true);
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                return GetCommand(
                    value: _ =>
                    {
                        if (InjuryCauseDialogCallback != null)
                        {
                            // No restore happens here. The problem keeps whatever the last
                            // selection wrote, and the callback gets the same item.
                            InjuryCauseDialogCallback(SelectedIDAndDescription);
                        }
                    },
                    canExecute: _ => true);
            }
        }

       #endregion Commands
}
}
