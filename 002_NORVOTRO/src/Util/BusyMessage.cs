/*
 * Marks a view model busy and shows a message in the host's status bar for as long as an instance
 * lives; disposal clears both.
 */
using System;
using CDACommon.VueCentric;
using NORVOTRO.Interface.ViewModel;

namespace NORVOTRO.Util
{
    public class BusyMessage : IDisposable
    {
        private readonly INotifyBusy _owner;

        public BusyMessage(INotifyBusy owner, string message)
        {
            _owner = owner;
            _owner.IsBusy = true;
            Context.SetStatus(message);
        }

        public void Dispose()
        {
            _owner.IsBusy = false;
            Context.SetStatus("");
        }
    }
}
