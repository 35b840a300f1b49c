/*
 * Code-behind for a user control; its constructor only loads the XAML layout.
 */
using System.Windows.Controls;
namespace sydeLor.Util
{
    public partial class Block : UserControl
    {
        public Block()
        {
            InitializeComponent();
        }
    }
}
