/*
 * Drives the copy dialog: the caller supplies PickLists, and the dialog sets FromPickList and
 * ToPickList. Save is enabled only when both are set and passes FromPickList to CloseCallback,
 * while Close sets IsClosing and passes null.
 */
using ViewModelBase = CDACommon.ViewModel.BaseViewModel;
using sydeLor.Model;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using NORVOTRO.Model;

namespace sydeLor.ViewModel.PickList
{
    internal class QuickPickCopyViewModel : ViewModelBase, ICloseCommandProvider, ISaveCommandProvider
    {
        public PickListRecord FromPickList { get; set; }
        public PickListRecord ToPickList { get; set; }
        public ObservableCollection<PickListRecord> PickLists { get; set; }
        public Action<PickListRecord> CloseCallback { get; set; }
        public ICommand CloseCommand => GetCommand("CloseCommand", _ =>
        {
            IsClosing = true;
            CloseCallback?.Invoke(null);
        });
        public bool IsClosing { get; private set; }
        public ICommand SaveCommand => GetCommand("SaveCommand",
            _ => CloseCallback(FromPickList), _ => ToPickList != null && FromPickList != null);
      }
}
