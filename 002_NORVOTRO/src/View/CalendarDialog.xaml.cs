/*
 * The onset date dialog: a calendar and a text box for imprecise dates (T, T-n) over CalendarVM.
 */
using NORVOTRO.Base;

namespace NORVOTRO.View
{
    /// <summary>
    /// Interaction logic for CalendarDialog.xaml
    /// </summary>
    public partial class CalendarDialog : BaseDialogView
    {
        public CalendarDialog()
        {
            InitializeComponent();
        }
    }
}
