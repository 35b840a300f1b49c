/*
 * Lists the problems that duplicate the one being added, with their laterality, for the user to pick one.
 */
using NORVOTRO.Base;

namespace NORVOTRO.View
{
    /// <summary>
    /// Interaction logic for DuplicateLatView.xaml
    /// </summary>
    public partial class DuplicateLatView : BaseDialogView
    {
        public DuplicateLatView()
        {
            InitializeComponent();
        }
    }
}
