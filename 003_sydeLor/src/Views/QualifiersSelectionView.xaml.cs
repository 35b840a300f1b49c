/*
 * Code-behind for a dialog view whose only work is loading its XAML layout.
 */
using System.Windows.Controls;

namespace sydeLor.Views
{
    /// <summary>
    /// Interaction logic for QualifiersSelectionView.xaml
    /// </summary>
    public partial class QualifiersSelectionView : BaseDialogView
    {
        public QualifiersSelectionView()
        {
            InitializeComponent();
        }
    }

}
