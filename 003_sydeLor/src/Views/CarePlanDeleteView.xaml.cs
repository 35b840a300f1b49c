/*
 * Code-behind for the care plan delete dialog; it just loads its XAML on top of BaseDialogView.
 */
using sydeLor.Globals;
using FENLEVEL.VC.Common;

namespace sydeLor.Views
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
