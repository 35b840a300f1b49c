/*
 * Backs a dialog that picks one problem status to apply to several selected pick-list entries. The
 * owner supplies CloseCallback and learns the outcome from its argument: null on cancel, or the
 * chosen status text after a confirmed save. Statuses is filled from ProblemStatus.ToList(), and
 * SelectedStatus is set by the view. Save stays disabled until a status is chosen.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;

namespace NORVOTRO.ViewModel.PickList
{
    internal class StatusEditViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        public Action<string> CloseCallback { get; set; }

        public IList<ProblemStatus> Statuses { get; set; }

        public string SelectedStatus { get; set; }

        public StatusEditViewModel()
        {
            Statuses = new List<ProblemStatus>();
            Statuses = ProblemStatus.ToList();
        }

        /// <summary>
        ///     True if CloseCommand invoked
        /// </summary>
        public bool IsClosing { get; private set; }

        /// <summary>
        ///     Cancel editing
        /// </summary>
        public ICommand CloseCommand =>
            GetCommand("CloseCommand",
                _ =>
                {
                    // Set before the callback runs, so an owner that checks IsClosing inside the
                    // callback already sees true.
                    IsClosing = true;
                    CloseCallback?.Invoke(null);
                },
                _ => true);

        public ICommand SaveCommand =>
            GetCommand("SaveCommand", _ =>
                {
                    if (CloseCallback != null)
                    {
                        string error;
                        // The callback runs only when ConfirmMessage returns true; otherwise
                        // nothing is passed back and the dialog stays open with the same
                        // selection.
                        if (ConfirmMessage("Set Status", "Status: " + SelectedStatus,
                            "Are you sure that you want to set Status " + SelectedStatus +
                            " for all selected PickList items?", out error, false))
                        {
                            CloseCallback(SelectedStatus);
                        }
                    }
                },
                _ => !string.IsNullOrEmpty(SelectedStatus));
    }
}
