/*
 * Backs a confirm-or-cancel dialog that reports the choice through CloseCallback: SaveCommand
 * passes true and CloseCommand passes false, so the caller decides what to do from that one flag.
 */
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using System;
using System.Windows.Input;

namespace NORVOTRO.ViewModel
{
    public class OKCancelMessageViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        public Action<bool> CloseCallback { get; set; }

        public string Message { get; set; }

        public bool IsClosing { get; private set; }

        public ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand", param =>
                {
                    IsClosing = true;
                    // Cancel path: reports false and sets IsClosing.
                    CloseCallback?.Invoke(false);
                }, param => true);
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                return GetCommand("SaveCommand",
                    _ =>
                    {
                        // Confirm path: reports true without touching IsClosing.
                        CloseCallback?.Invoke(true);
                    }, _ => true);
            }
        }


    }
}
