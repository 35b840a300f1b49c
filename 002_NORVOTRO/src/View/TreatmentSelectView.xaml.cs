/*
 * Dialog view that keeps its centre fixed when its size changes.
 */
using System.Windows;
using NORVOTRO.Base;

namespace NORVOTRO.View
{
	/// <summary>
	/// Interaction logic for TreatmentSelectView.xaml
	/// </summary>
	public partial class TreatmentSelectView
	{
		#region Constructors
		public TreatmentSelectView()
		{
			InitializeComponent();
		}
		#endregion

		#region Event Handlers

		/// <summary>
		/// Moving by half the change recentres the window: growing from 400 to 500 high moves Top
		/// up by 50.
		/// </summary>
		private void BaseDialogView_SizeChanged(object? sender, SizeChangedEventArgs e)
		{
			if (e.HeightChanged)
				Top += (e.PreviousSize.Height - e.NewSize.Height) / 2;
			if (e.WidthChanged)
				Left += (e.PreviousSize.Width - e.NewSize.Width) / 2;
		}

		#endregion
	}
}
