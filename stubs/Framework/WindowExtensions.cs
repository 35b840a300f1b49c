// Stand-in for the host framework's WPF window helper (MSC.VC.Common.Extensions): a window the
// plug-in opens gets the host process's main window as its owner.
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;

namespace MSC.VC.Common.Extensions
{
    public static class WindowExtensions
    {
        public static void AttachToProcessMainWindow(this Window window)
        {
            new WindowInteropHelper(window).Owner = Process.GetCurrentProcess().MainWindowHandle;
        }
    }
}
