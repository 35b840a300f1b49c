/*
 * Code-behind for the problem detail window; its constructor only loads the content defined in
 * XAML through InitializeComponent.
 */
#pragma warning disable 1591

namespace NORVOTRO.View
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    using NORVOTRO.Model;
    using NORVOTRO.ViewModel;

    /// <summary>
    /// Interaction logic for ProblemDetailWindow.xaml
    /// </summary>
    public partial class ProblemDetailWindow
    {
        public ProblemDetailWindow()
        {
            this.InitializeComponent();
        }

    }
}
