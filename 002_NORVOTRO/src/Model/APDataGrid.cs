/*
 * A WPF Toolkit data grid that returns null from OnCreateAutomationPeer, so UI Automation gets no
 * peer for the grid and its rows.
 */
using Microsoft.Windows.Controls;
using System.Runtime.InteropServices;
using System.Windows.Automation.Peers;

namespace NORVOTRO.Model
{
    /// <summary>
    /// Data grid without an automation peer.
    /// </summary>
    [ComVisible(false)]
    public class APDataGrid : DataGrid
    {
        /// <summary>
        /// Overridden to disable the automation peer of the data grid.
        /// </summary>
        /// <returns>null</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return null;
        }
    }
}
