/*
 * Drives the rename dialog and keeps the manager that opened it in PickList. Save is enabled when
 * Problem has a non-empty concept ID and passes Problem to CloseCallback. Close sets IsClosing and
 * passes null, and the manager's callback closes the view in either case.
 */
using ViewModelBase = CDACommon.ViewModel.BaseViewModel;
using sydeLor.ViewModel.Problems;
using System;
using System.Windows.Input;

namespace sydeLor.ViewModel.PickList
{
    internal class QuickPickRenameViewModel : ViewModelBase, ICloseCommandProvider, ISaveCommandProvider
    {
        public QuickPickManagerViewModel PickList { get; }
        public QuickPickRenameViewModel(QuickPickManagerViewModel picklist)
        {
            PickList = picklist;
        }
        public Action<RpmsProblemRecord> CloseCallback { get; set; }
        public RpmsProblemRecord Problem { get; set; } = new RpmsProblemRecord();
        public ICommand CloseCommand => GetCommand("CloseCommand", _ =>
        {
            IsClosing = true;
            CloseCallback?.Invoke(null);
        });

        public bool IsClosing { get; private set; }
        public ICommand SaveCommand => GetCommand("SaveCommand", _ =>
        {
            CloseCallback?.Invoke(Problem);
        }, _ => !string.IsNullOrEmpty(Problem.SNOMEDConceptID));
    }
}
