/*
 * Looks up the cause of an injury from a hint (ICD or lexicon) and lets the user pick one.
 */
using NORVOTRO.Base;

namespace NORVOTRO.View
{
    /// <summary>
    /// Interaction logic for InjuryCauseDialogView.xaml
    /// </summary>
    public partial class InjuryCauseDialogView : BaseDialogView
    {
        public InjuryCauseDialogView()
        {
            InitializeComponent();
        }
    }
}
