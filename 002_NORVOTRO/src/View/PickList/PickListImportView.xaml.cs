/*
 * Shows the items read from an exported pick list file and imports the ticked ones.
 */
using NORVOTRO.Base;

namespace NORVOTRO.View.PickList
{
    /// <summary>
    /// Interaction logic for PickListImportView.xaml
    /// </summary>
    public partial class PickListImportView : BaseDialogView
    {
        public PickListImportView()
        {
            InitializeComponent();
        }
    }
}
