/*
 * The provider filter of a problem's care-planning tabs: ticks the providers whose tabs are shown.
 */
using System.Windows;

namespace NORVOTRO.View
{
    /// <summary>
    /// Interaction logic for SelectionList.xaml
    /// </summary>
    public partial class SelectionList : Window
    {
        public SelectionList()
        {
            InitializeComponent();
        }
    }
}
