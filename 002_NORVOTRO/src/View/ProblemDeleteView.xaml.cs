/*
 * The constructor only loads the XAML layout of this BaseDialogView subclass.
 */
using NORVOTRO.Base;

namespace NORVOTRO.View {
	/// <summary>
	/// Interaction logic for ProblemDeleteView.xaml
	/// </summary>
	public partial class ProblemDeleteView : BaseDialogView
	{
		public ProblemDeleteView() {
			InitializeComponent();
		}
	}
}
