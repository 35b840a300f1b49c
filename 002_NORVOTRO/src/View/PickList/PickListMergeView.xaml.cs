/*
 * Chooses the pick list whose items are merged into another.
 */
using NORVOTRO.Base;

namespace NORVOTRO.View.PickList
{
    /// <summary>
    /// Interaction logic for PickListMergeView.xaml
    /// </summary>
    public partial class PickListMergeView : BaseDialogView
    {
        public PickListMergeView()
        {
            InitializeComponent();
        }
    }
}
