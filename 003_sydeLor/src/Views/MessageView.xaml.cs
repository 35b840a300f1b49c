/*
 * Code-behind for a message dialog; it only loads its XAML, and all other behaviour comes from
 * BaseDialogView and the markup.
 */
using sydeLor.Globals;
using sydeLor.ViewModel.Problems;
using FENLEVEL.VC.Common;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace sydeLor.Views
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
