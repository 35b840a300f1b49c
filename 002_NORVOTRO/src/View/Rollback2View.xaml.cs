/*
 * Shown when the POV dialog is cancelled after changes were saved: lists them and rolls them back
 * through the POV view model's RollbackCommand, or keeps them.
 */
using System.Windows;
using NORVOTRO.Base;

namespace NORVOTRO.View
{
    /// <summary>
    /// Interaction logic for Rollback2View.xaml
    /// </summary>
    public partial class Rollback2View : BaseDialogView
    {
        public Rollback2View()
        {
            InitializeComponent();
        }

        private void RollbackButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
