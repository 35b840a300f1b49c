/*
 * Backs the rename pick-list dialog: it keeps the manager view model it was opened from and
 * reports its outcome through CloseCallback, passing null on close and its Problem on save.
 */
using System;
using System.Windows.Input;
using sydeLor.Model;
using sydeLor.Model.Problems;

namespace sydeLor.ViewModel.PickList
{
    class QuickPickRenameViewModel :  BaseViewModel,  ICloseCommandProvider,  ISaveCommandProvider
    {
        #region Properties
        /// <summary>
        /// Fixed at construction. The manager opens this view model with itself as the argument.
        /// </summary>
        public readonly QuickPickManagerViewModel PickList;

        public Action<ProblemRecord> CloseCallback { get; set; }

        public ProblemRecord Problem { get; set; }


        public QuickPickRenameViewModel(QuickPickManagerViewModel picklist)
        {
            PickList = picklist;
        }
        #endregion

        #region Presenter

        public ICommand CloseCommand
        {
            get
            {
                return GetCommand(
                    "CloseCommand",
                    delegate
                    {
                        // IsClosing is set before the callback, so code run from the callback
                        // already sees the closing state.
                        IsClosing = true;

                        if (CloseCallback != null)
                        {
                            CloseCallback(null);
                        }
                    },
                    _ => true);
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                // Unlike the manager's save predicate, this one checks Problem for null before
                // reading its concept id, so an unset Problem just disables saving.
                return GetCommand(
                    "SaveCommand",
                    delegate
                    {
                        if (CloseCallback != null)
                        {
                            CloseCallback(Problem);
                        }
                    },
                        _ => Problem != null && !string.IsNullOrEmpty(Problem.SNOMEDConceptID));
            }
        }


        public bool IsClosing { get; private set; }

        #endregion
    }
}
