/*
 * One step that RPCChangeManager can take back when the user rolls changes back: Rollback runs
 * Action with Parameters, and only steps left selected are taken back. RPCActionSnapShot is the
 * step that undoes an RPC; the problem dialog adds plain steps (taking back a deletion mark).
 */
using System;
using NORVOTRO.Base;

namespace NORVOTRO.ViewModel
{
    public class RescindableAction : BaseViewModel
    {
        public string ActionDescription { get; set; }

        public Action<object[]> Action { get; set; }

        public object[] Parameters { get; set; }

        /// <summary>A step is taken back unless it is deselected (every rollback undoes the steps it covers).</summary>
        public bool IsSelected { get; set; } = true;

        public virtual void Rollback() => Action?.Invoke(Parameters);
    }
}
