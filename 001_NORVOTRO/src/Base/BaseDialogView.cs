/*
 * Base window for dialogs that hands closing and saving to a view model. Assigning Context sets
 * the DataContext and picks up the view model's close and save commands. The Close and Save routed
 * commands and the window's Closing event then defer to those commands. Closing runs the view
 * model's CloseCommand when it can execute and cancels the close otherwise. The public Close skips
 * that step, so a view model callback can shut the window without running CloseCommand a second
 * time.
 */
using System;
using System.Windows;
using NORVOTRO.Interface.View;
using System.ComponentModel;
using System.Windows.Input;
using NORVOTRO.Interface.ViewModel;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace NORVOTRO.Base
{
    public class BaseDialogView : Window, NORVOTRO.Interface.View.IDialogView
    {
        const int GWL_STYLE = -16;
        const int WS_SYSMENU = 0x80000;
        /// <summary>
        /// Set just before the Closing handler runs CloseCommand, and never reset.
        /// </summary>
        bool _isClosing;

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);


        /// <summary>
        /// A provider is replaced only when the new value implements that interface, so a value
        /// lacking one keeps any earlier provider.
        /// </summary>
        public object Context { set { DataContext = value; ICloseCommandProvider cmdContext = value as ICloseCommandProvider; if (cmdContext != null) CloseCommandProvider = cmdContext; ISaveCommandProvider cmdSaveContext = value as ISaveCommandProvider; if (cmdSaveContext != null) SaveCommandProvider = cmdSaveContext; } }
        public ICloseCommandProvider CloseCommandProvider { get; set; }
        public ISaveCommandProvider SaveCommandProvider { get; set; }
        bool CloseOnSave { get; set; }

        /// <summary>
        /// The Closing handler is unhooked first, so a close that follows a save does not run
        /// CloseCommand. When this is called from inside that handler (_isClosing set), the window
        /// is already closing, so base.Close is skipped.
        /// </summary>
        public new void Close()
        {
            Closing -= new CancelEventHandler(BaseDialogView_Closing);
            if (!_isClosing)
                base.Close();
        }

        protected BaseDialogView()
            : base()
        {
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, CloseCommandBinding_Executed, CloseCommandBinding_CanExecute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, SaveCommandBinding_Executed, SaveCommandBinding_CanExecute));
            Closing += new CancelEventHandler(BaseDialogView_Closing);
        }

        /// <summary>
        /// Only a false CanExecute cancels the close. The flag is set before Execute so a callback
        /// that calls Close does not call base.Close again. With no provider or no command, the
        /// close goes ahead.
        /// </summary>
        void BaseDialogView_Closing(object sender, CancelEventArgs e)
        {
            if (CloseCommandProvider != null && CloseCommandProvider.CloseCommand != null)
                if (CloseCommandProvider.CloseCommand.CanExecute(null))
                {
                    _isClosing = true;
                    CloseCommandProvider.CloseCommand.Execute(null);
                }
                else
                    e.Cancel = true;
        }

        void SaveCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (SaveCommandProvider == null || SaveCommandProvider.SaveCommand.CanExecute(null));
        }

        void SaveCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (SaveCommandProvider != null)
            {
                SaveCommandProvider.SaveCommand.Execute(null);
                if (CloseOnSave)
                    Close();
            }
        }
        void CloseCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = DialogCanClose();
        }

        void CloseCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            base.Close();
        }

        bool DialogCanClose()
        {
            return (CloseCommandProvider == null || CloseCommandProvider.CloseCommand.CanExecute(null));
        }

        /// <summary>
        /// Clears the WS_SYSMENU bit of the window style, which removes the title-bar system menu
        /// and its close button. The handle is zero until the window's source exists, so call this
        /// after that point.
        /// </summary>
        protected void RemoveXCloseButton()
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }

        void IDialogView.Show()
        {
            base.Show();
        }

        bool? IDialogView.ShowDialog()
        {
            return base.ShowDialog();
        }

    }
}
