/*
 * Backs a dialog that offers the problem statuses from ProblemStatus.ToList. After a confirmation
 * it returns the chosen status through CloseCallback, and on close it returns null.
 */
namespace NORVOTRO.ViewModel.PickList {
    using System;
    using Base;
    using Interface.ViewModel;
    using Model;
    using System.Collections.Generic;
    using System.Windows.Input;
    class StatusEditViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider {

        public Action<string> CloseCallback { get; set; }
        public IList<ProblemStatus> Statuses { get; set; }

        /// <summary>
        /// Holds the status as text; SaveCommand is enabled only while it is not null or empty.
        /// </summary>
        public string SelectedStatus { get; set; }

        public StatusEditViewModel () {
            Statuses = new List<ProblemStatus> ();
            Statuses = ProblemStatus.ToList ();
        }

        public bool IsClosing { get; private set; }

        public ICommand CloseCommand
        {
            get
            {
                return GetCommand ("CloseCommand",
                    _ => {
                        // IsClosing turns true before the callback runs, so the callback can read
                        // it.
                        IsClosing = true;
                        CloseCallback?.Invoke (null);
                    },
                    _ => true);
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                return GetCommand ("SaveCommand",
                    _ => {
                        string resp;
                        // The status goes back only when a callback exists and ConfirmMessage
                        // reports yes; a declined prompt sends nothing.
                        if (CloseCallback != null
                            && ConfirmMessage ("Set Status", "Status: " + SelectedStatus,
                                "Are you sure that you want to set Status " + SelectedStatus + " for all selected PickList items?",
                                out resp, false)) {
                            CloseCallback (SelectedStatus);
                        }
                    },
                    _ => !string.IsNullOrEmpty (SelectedStatus));
            }
        }
    }
}
