/*
 * Sets or clears the group of the selected pick list items.
 */
using NORVOTRO.Base;

namespace NORVOTRO.View.PickList
{
    /// <summary>
    /// Interaction logic for GroupEditView.xaml
    /// </summary>
    public partial class GroupEditView : BaseDialogView
    {
        public GroupEditView()
        {
            InitializeComponent();
        }
    }
}
