using System.Windows;
using System.Windows.Controls;

namespace sydeLor.Views.Problems
{
    public partial class ProblemDeleteView : BaseDialogView
    {
        public ProblemDeleteView()
        {
            this.InitializeComponent();
        }
    }
}
