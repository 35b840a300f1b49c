/*
 * Care plan deletion dialog whose code-behind only loads its XAML; all other behavior comes from
 * elsewhere.
 */
using System.Windows;
using System.Windows.Controls;
using sydeLor.ViewModel.Problems;
using sydeLor.Model.Problems;
using sydeLor.Service.ProblemSupport;
using sydeLor.BIL;

namespace sydeLor.Views.Problems
{
    public partial class CarePlanDeleteView : BaseDialogView
    {
        public CarePlanDeleteView()
        {
            this.InitializeComponent();
        }
    }
}
