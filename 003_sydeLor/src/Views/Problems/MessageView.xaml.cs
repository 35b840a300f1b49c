using System.Windows;
using System.Windows.Controls;

namespace sydeLor.Views.Problems
{
    public partial class MessageView : BaseDialogView
    {
        public MessageView()
        {
            this.InitializeComponent();
        }
    }
}
