// Stand-in for the WPF Toolkit's data grid (Microsoft.Windows.Controls): WPF 4 holds the same
// control, so the toolkit's name is WPF's own DataGrid.
namespace Microsoft.Windows.Controls
{
    public class DataGrid : System.Windows.Controls.DataGrid
    {
    }
}
