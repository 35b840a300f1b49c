/*
 * Asks for the laterality (left, right, bilateral, unspecified) of a problem that requires one.
 */
using NORVOTRO.Base;

namespace NORVOTRO.View
{
    /// <summary>
    /// Interaction logic for LateralityView.xaml
    /// </summary>
    public partial class LateralityView : BaseDialogView
    {
        public LateralityView()
        {
            InitializeComponent();
        }
    }
}
