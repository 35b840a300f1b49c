/*
 * Selects problems from a pick list, to add as problems or as purposes of visit.
 */
using NORVOTRO.Base;

namespace NORVOTRO.View.PickList
{
    /// <summary>
    /// Interaction logic for PickListView.xaml
    /// </summary>
    public partial class PickListView : BaseDialogView
    {
        public PickListView()
        {
            InitializeComponent();
        }
    }
}
