/*
 * Backs the dialog for adding one problem to a quick pick list, keeping a reference to the manager
 * view model that opened it and the ProblemRecord being chosen. The outcome goes out through
 * CloseCallback: closing sends null and saving sends the current Problem, so the receiver tells
 * cancel from save by the argument.
 */
using System;
using System.Windows;
using System.Windows.Input;

using sydeLor.Model;
using sydeLor.Model.Problems;
using sydeLor.Service;
using sydeLor.Views;
using CDACommon.ViewModel;
using NORVOTRO.Model;

namespace sydeLor.ViewModel.PickList
{
    internal class QuickPickAddViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used.
        /// </summary>
        public readonly QuickPickManagerViewModel PickList;

        System.Action<ProblemRecord> _callback;

        public Action<ProblemRecord> CloseCallback
        {
            get { return _callback; }
            set { _callback = value; }
        }
        ProblemRecord _problem;

        public ProblemRecord Problem
        {
            get { return _problem; }
            set { _problem = value; }
        }

        /// <summary>
        /// Parameterless constructor used only by UI generation at design-time
        /// </summary>
        public QuickPickAddViewModel()
        {
        }

        public QuickPickAddViewModel(QuickPickManagerViewModel picklist)
        {
            this.PickList = picklist;
        }

        bool _isClosing;
        public bool IsClosing
        {
            get { return _isClosing; }
            private set
            {
                _isClosing = value;
            }
        }
        public ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand", _ => { IsClosing = true; if (CloseCallback != null) CloseCallback(null); }, _ => true);
            }
        }
        public ICommand SaveCommand
        {
            get
            {
                // Save is enabled only when Problem has a non-empty SNOMEDConceptID, and that
                // check reads Problem directly, so Problem must be assigned before the command is
                // queried.
                return GetCommand("SaveCommand", _ =>
                {
                    // Unlike close, save leaves IsClosing unchanged and only passes Problem on.
                    if (CloseCallback != null) CloseCallback(Problem);
                }
                , _ => !string.IsNullOrEmpty(Problem.SNOMEDConceptID));
            }
        }
    }
}
