/*
 * Treatment selection dialog whose code only loads its XAML; it is declared in sydeLor.Views, not
 * sydeLor.Views.Problems.
 */
using System.Windows;
using System.Windows.Controls;

namespace sydeLor.Views
{
    /// <summary>
    /// Interaction logic for TreatmentSelectView.xaml
    /// </summary>
    public partial class TreatmentSelectView : BaseDialogView
    {
        public TreatmentSelectView()
        {
            InitializeComponent();
        }
    }
}
