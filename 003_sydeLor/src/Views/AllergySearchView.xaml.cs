/*
 * Code-behind for a dialog; its constructor only builds the XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;

namespace sydeLor.Views
{
    /// <summary>
    /// Interaction logic for MedSearchView.xaml
    /// </summary>
    public partial class MedSearchView : BaseDialogView
    {
        public MedSearchView()
        {
            InitializeComponent();
        }
    }
}
