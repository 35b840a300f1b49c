/*
 * Edits a pick list: its name, where and for whom it is offered, its flags and its managers.
 */
using NORVOTRO.Base;

namespace NORVOTRO.View.PickList
{
    /// <summary>
    /// Interaction logic for PickListEditView.xaml
    /// </summary>
    public partial class PickListEditView : BaseDialogView
    {
        public PickListEditView()
        {
            InitializeComponent();
        }
    }
}
