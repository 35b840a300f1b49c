/*
 * Backs a two-button message box. Message is a plain property with no change notification, so it
 * has to be set before the view binds to it. CloseCommand sets IsClosing and reports false;
 * SaveCommand reports true. Without a CloseCallback, closing only sets the flag and saving does
 * nothing.
 */
using System;
using System.Windows.Input;

using NORVOTRO.Base;
using NORVOTRO.Model;
using NORVOTRO.Interface.ViewModel;

namespace NORVOTRO.ViewModel
{
    public class OKCancelMessageViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        /// <summary>
        /// Gets or sets the close callback.
        /// </summary>
        /// <value>The close callback.</value>
        public Action<bool> CloseCallback { get; set; }

        public string Message { get; set; }
        public bool IsClosing { get; private set; }
        public ICommand CloseCommand
        {
            get
            {
                return GetCommand(
                    value: param =>
                    {
                        // The flag is set only on cancel, so after an OK it stays false.
                        IsClosing = true;
                        if (CloseCallback != null)
                        {
                            CloseCallback(false);
                        }
                    },
                    canExecute: param => true);
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                return GetCommand(
                    value: _ =>
                    {
                        if (CloseCallback != null)
                        {
                            CloseCallback(true);
                        }
                    },
                    canExecute: _ => true);
            }
        }
    }
}
