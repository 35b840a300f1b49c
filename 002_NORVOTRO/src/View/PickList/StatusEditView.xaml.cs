/*
 * Sets the status of the selected pick list items.
 */
using NORVOTRO.Base;

namespace NORVOTRO.View.PickList
{
    /// <summary>
    /// Interaction logic for StatusEditView.xaml
    /// </summary>
    public partial class StatusEditView : BaseDialogView
    {
        public StatusEditView()
        {
            InitializeComponent();
        }
    }
}
