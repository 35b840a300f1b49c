/*
 * Initializes the message dialog view, which inherits its behavior from BaseDialogView.
 */
using System.Windows;
using NORVOTRO.Base;

namespace NORVOTRO.View
{
    /// <summary>
    /// Interaction logic for MessageView.xaml
    /// </summary>
    public partial class MessageView : BaseDialogView
    {
        public MessageView()
        {
            InitializeComponent();
        }
    }
}
