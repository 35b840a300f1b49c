/*
 * Builds a WPF window around the given content, owned by and centered on owner, sized and titled
 * by the arguments, and shows it; any failure is reported in a message box instead of propagating.
 */
#region

using System;
using System.Windows;

#endregion

namespace sydeLor.Service
{
    internal class CLaunchWindow
    {
        #region Methods
        public static void LaunchCIRWindow(
            Window owner,
            Object content,
            string title,
            int height,
            int width,
            string name = "",
            bool resize = false,
            bool isModal = true)
        {
            Window w;

            try
            {
                // resize picks a grip-resizable window or a fixed size.
                w = new Window
                    {
                        Owner = owner,
                        Content = content,
                        Title = title,
                        Height = height,
                        Width = width,
                        Name = name,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        ResizeMode = resize ? ResizeMode.CanResizeWithGrip : ResizeMode.NoResize
                    };

                // ShowDialog blocks until the window closes; Show returns at once.
                if (isModal)
                    w.ShowDialog();
                else
                    w.Show();
            }
            catch (Exception ex)
            {
                // Shows the inner exception, or the exception itself when there is none.
                MessageBox.Show("Unable to Load Control: " + (ex.InnerException ?? ex));
            }
        }
        #endregion Methods
    }
}
