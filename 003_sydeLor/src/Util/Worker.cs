using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;

namespace sydeLor.Util
{
    public class Worker
    {
        //Application.DoEvents() line will pump the messages in the system message queue,
        //which will cause the splash screen to respond to mouse events and update if it is invalidated.
        private volatile bool _shouldStop;

        /// <summary>
        /// Blocks the calling thread until RequestStop is called from elsewhere, pumping messages
        /// itself so the window keeps painting.
        /// </summary>
        public void DoWork()
        {
            var b = new LoadingAnimation();
            var sw = new Window
                         {
                             Content = b,
                             Height = 90,
                             Width = 100,
                             Name = "Loading",
                             WindowStyle = WindowStyle.None,
                             ResizeMode = ResizeMode.NoResize,
                             ShowInTaskbar = false,
                             AllowsTransparency = true,
                             Background = Brushes.Transparent,
                             WindowStartupLocation = WindowStartupLocation.CenterScreen
                         };
            sw.Show();
            // The flag is volatile so this loop sees a stop set by another thread.
            while (!_shouldStop)
                System.Windows.Forms.Application.DoEvents();
            sw.Close();
        }

        public void RequestStop()
        {
            // Only sets the flag; the window closes on DoWork's thread at its next loop pass.
            _shouldStop = true;
        }
    }
}
