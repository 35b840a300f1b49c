/*
 * Collects the criteria of a query that fills a pick list from the problems used at a location, clinic or by a provider.
 */
using NORVOTRO.Base;

namespace NORVOTRO.View.PickList
{
    /// <summary>
    /// Interaction logic for PickListQueryView.xaml
    /// </summary>
    public partial class PickListQueryView : BaseDialogView
    {
        public PickListQueryView()
        {
            InitializeComponent();
        }
    }
}
