/*
 * Base WPF window for dialogs whose view model may supply close and save commands. Setting Context
 * assigns the DataContext and keeps the view model as ICloseCommandProvider and
 * ISaveCommandProvider when it implements them. The built-in Close and Save commands and the
 * window's Closing event are all routed to those providers. On closing, the close command is run
 * if it can execute; otherwise the close is cancelled. RemoveXCloseButton strips the system menu,
 * and with it the title-bar close button, through user32.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using NORVOTRO.Interface.View;
using NORVOTRO.Interface.ViewModel;

namespace NORVOTRO.Base
{
    public class BaseDialogView : Window, IDialogView
    {

#region Fields & Properties
        // needed to disable the close button on a dialog window if not really needed
        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(System.IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(System.IntPtr hWnd, int nIndex, int dwNewLong);

        const int GWL_STYLE = -16;   //hex constant for style changing 
        const int WS_SYSMENU = 0x80000; //hex constant for sysmenu - the title bar doesn't show close button with it

        /// <summary>
        /// Set once the Closing handler has run the close command. Close then skips base.Close,
        /// because WPF throws InvalidOperationException when Close is called on a window that is
        /// already closing.
        /// </summary>
        private bool _isClosing;
        public object Context
        {
            set
            {
                DataContext = value;
                // Providers are only ever assigned, never cleared, so a later value that
                // implements neither interface leaves the earlier providers in place.
                var provider = value as ICloseCommandProvider;

                if (provider != null)
                {
                    CloseCommandProvider = provider;
                }

                var saveProvider = value as ISaveCommandProvider;

                if (saveProvider != null)
                {
                    SaveCommandProvider = saveProvider;
                }
            }
        }

        public ICloseCommandProvider CloseCommandProvider { get; set; }
        public ISaveCommandProvider SaveCommandProvider { get; set; }

        bool CloseOnSave { get; set; }

#endregion

        new public void Close()
        {
            // The handler is removed first so that Closing does not run the close command a second
            // time when the view model closes the window itself, for example from its close
            // callback.
            Closing -= BaseDialogView_Closing;
            if (!_isClosing)
            {
                base.Close();
            }
        }

        protected BaseDialogView() : base()
        {
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, CloseCommandBinding_Executed, CloseCommandBinding_CanExecute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, SaveCommandBinding_Executed, SaveCommandBinding_CanExecute));
            Closing += BaseDialogView_Closing;
        }

        private void BaseDialogView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // With no provider or no close command, the close goes ahead unchanged.
            if (CloseCommandProvider != null && CloseCommandProvider.CloseCommand != null)
            {
                if (CloseCommandProvider.CloseCommand.CanExecute(null))
                {
                    _isClosing = true;
                    CloseCommandProvider.CloseCommand.Execute(null);
                }
                else
                {
                    // A close command that cannot execute vetoes every close, including the
                    // title-bar close button and Alt+F4.
                    e.Cancel = true;
                }
            }
        }

        private void SaveCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // With no save provider, Save stays enabled.
            e.CanExecute = SaveCommandProvider == null || SaveCommandProvider.SaveCommand.CanExecute(null);
        }

        private void SaveCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (SaveCommandProvider != null)
            {
                SaveCommandProvider.SaveCommand.Execute(null);

                if (CloseOnSave)
                {
                    Close();
                }
            }
        }

        private void CloseCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = DialogCanClose();
        }

        private void CloseCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            base.Close();
        }

        private bool DialogCanClose()
        {
            // Uses the same rule as the Closing handler: closing is allowed when there is no
            // provider, and otherwise only when the close command can run.
            return CloseCommandProvider == null || CloseCommandProvider.CloseCommand.CanExecute(null);
        }

        protected void RemoveXCloseButton()
        {
            // Needs the window's native handle, so call this once the handle exists, for example
            // from SourceInitialized or Loaded. Before that, Handle is zero.
            var hWnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            // Change the window style to not include WS_SYSMENU
            SetWindowLong(hWnd, GWL_STYLE, (GetWindowLong(hWnd, GWL_STYLE) & ~WS_SYSMENU));
        }
        /// <summary>Shows the dialog owned by owner (the reconciliation part's dialogs are shown this way).</summary>
        public bool? ShowDialog(Window owner)
        {
            Owner = owner;
            return ShowDialog();
        }

        void IDialogView.Show() => base.Show();
        bool? IDialogView.ShowDialog() => base.ShowDialog(); 
    }
}
