/*
 * Names a new pick list.
 */
using NORVOTRO.Base;

namespace NORVOTRO.View.PickList
{
    /// <summary>
    /// Interaction logic for PickListAddView.xaml
    /// </summary>
    public partial class PickListAddView : BaseDialogView
    {
        public PickListAddView()
        {
            InitializeComponent();
        }
    }
}
