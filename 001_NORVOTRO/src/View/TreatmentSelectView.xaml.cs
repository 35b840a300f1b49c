/*
 * Hosts the treatment selection dialog and keeps it centred on its old middle point whenever its
 * size changes.
 */
using System.Windows;
using NORVOTRO.Base;

namespace NORVOTRO.View
{
  /// <summary>
  ///   Interaction logic for TreatmentSelectView.xaml
  /// </summary>
  public partial class TreatmentSelectView : BaseDialogView
  {
    public TreatmentSelectView()
    {
      InitializeComponent();
    }

    private void BaseDialogView_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // Each edge moves by half the change; for example, shrinking from 400 to 300 high moves Top
      // down 50.
      if (e.HeightChanged)
        Top += (e.PreviousSize.Height - e.NewSize.Height) / 2;
      if (e.WidthChanged)
        Left += (e.PreviousSize.Width - e.NewSize.Width) / 2;
    }
  }
}
