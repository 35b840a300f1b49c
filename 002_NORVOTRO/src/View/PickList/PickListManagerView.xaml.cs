/*
 * Lists the pick lists with their managers, to add, edit, delete or import one from a subset.
 */
using NORVOTRO.Base;

namespace NORVOTRO.View.PickList
{
    /// <summary>
    /// Interaction logic for PickListManagerView.xaml
    /// </summary>
    public partial class PickListManagerView : BaseDialogView
    {
        public PickListManagerView()
        {
            InitializeComponent();
        }
    }
}
