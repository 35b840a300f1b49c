/*
 * Wraps caller-supplied content in a new owned, screen-centred WPF window and reports any failure
 * through the message service rather than throwing; also defines read-only progress data for
 * loading signs and symptoms.
 */
using System;
using CDACommon.Service.Message;
using System.Windows;

namespace sydeLor.Service
{

    public class SignsSymptomsUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// Both values are fixed at construction, since the properties have no setters.
        /// </summary>
        public SignsSymptomsUpdatedEventArgs(int count, Boolean done)
        {
            LoadedCount = count;
            Done = done;
        }

        public Boolean Done { get; }

        public int LoadedCount { get; }
    }
    /// <summary>
    /// Service class that provide to launch WPF window
    /// </summary>
    public class CLaunchWindow
    {
        public static void LaunchCIRWindow(Window owner, object content, string title, int height, int width, string name = "", bool resize = false, bool isModal = true)
        {
            try
            {
                Window window = new Window
                {
                    Owner = owner,
                    Content = content,
                    Title = title,
                    Height = height,
                    Width = width,
                    Name = name,                      
                    WindowStartupLocation = WindowStartupLocation.CenterScreen, //Auto Center Position.                    
                    ResizeMode = resize ? ResizeMode.CanResizeWithGrip : ResizeMode.NoResize
                };

                // ShowDialog blocks until the window closes, so exceptions raised while it is open
                // also reach the catch below; Show returns at once.
                if (isModal)
                    window.ShowDialog();
                else
                    window.Show();
            }
            catch (Exception ex)
            {
                // The error is shown to the user and swallowed, so the caller gets no signal that
                // the window failed.
                MessageService.ErrorMessage("Unable to Load Control", ex, null);
            }
        }
    }
}
