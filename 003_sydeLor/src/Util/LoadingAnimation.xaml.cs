/*
 * Loads this control's XAML; Worker hosts it in a borderless waiting window.
 */
using System.Windows.Controls;

namespace sydeLor.Util
{
    public partial class LoadingAnimation : UserControl
    {
        public LoadingAnimation()
        {
            InitializeComponent();
        }
    }
}
