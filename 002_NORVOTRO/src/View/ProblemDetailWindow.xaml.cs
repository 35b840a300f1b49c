/*
 * The code-behind only calls InitializeComponent to build this dialog's XAML-defined content.
 */
using NORVOTRO.Base;

namespace NORVOTRO.View {
	/// <summary>
	/// Interaction logic for ProblemDetailWindow.xaml
	/// </summary>
	public partial class ProblemDetailWindow : BaseDialogView
	{
		public ProblemDetailWindow() {
			InitializeComponent();
		}
	}
}
