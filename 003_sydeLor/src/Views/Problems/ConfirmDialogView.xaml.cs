/*
 * Confirmation dialog whose code-behind does nothing but load its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace sydeLor.Views.Problems
{
    public partial class ConfirmDialogView : BaseDialogView
    {
        public ConfirmDialogView()
        {
            this.InitializeComponent();
        }
    }
}
