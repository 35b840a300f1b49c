/*
 * Backs the dialog that names a new pick list (NewPickList.Record.Str). SaveCommand reports
 * NewPickList to CloseCallback once it has a name, and CloseCommand reports null; the caller saves.
 */
using System;
using System.Windows.Input;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;

namespace NORVOTRO.ViewModel.PickList
{
    public class PickListAddViewModel : Base.BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        public Action<PickListRecord> CloseCallback { get; set; }

        public PickListRecord NewPickList { get; set; }

        public bool IsClosing { get; private set; }

        public ICommand CloseCommand => GetCommand("CloseCommand", _ =>
        {
            IsClosing = true;
            CloseCallback?.Invoke(null);
        }, _ => true);

        public ICommand SaveCommand => GetCommand("SaveCommand", _ => CloseCallback?.Invoke(NewPickList),
            _ => !string.IsNullOrWhiteSpace(NewPickList?.Record.Str));
    }
}
