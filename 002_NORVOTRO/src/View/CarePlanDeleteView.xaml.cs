/*
 * Asks the reason for deleting a care plan, goal note, visit instruction or OB note.
 */
using NORVOTRO.Base;

namespace NORVOTRO.View
{
    /// <summary>
    /// Interaction logic for CarePlanDeleteView.xaml
    /// </summary>
    public partial class CarePlanDeleteView : BaseDialogView
    {
        public CarePlanDeleteView()
        {
            InitializeComponent();
        }
    }
}
