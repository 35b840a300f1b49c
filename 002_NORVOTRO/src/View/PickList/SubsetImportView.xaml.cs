/*
 * Chooses a SNOMED subset and the name of the pick list it is imported into.
 */
using NORVOTRO.Base;

namespace NORVOTRO.View.PickList
{
    /// <summary>
    /// Interaction logic for SubsetImportView.xaml
    /// </summary>
    public partial class SubsetImportView : BaseDialogView
    {
        public SubsetImportView()
        {
            InitializeComponent();
        }
    }
}
