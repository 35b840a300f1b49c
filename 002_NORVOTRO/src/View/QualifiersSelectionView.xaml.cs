/*
 * Lets the user tick qualifiers (clinical courses, finding sites), with a search box for long lists.
 */
using NORVOTRO.Base;

namespace NORVOTRO.View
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
