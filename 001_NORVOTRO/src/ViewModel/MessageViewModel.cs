/*
 * Holds a message text that raises change notifications and offers a close command that can always
 * run. Running the command marks the view model as closing and then, if a callback is set, calls
 * it with null.
 */
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using System;
using System.Windows.Input;

namespace NORVOTRO.ViewModel
{
    public class MessageViewModel : BaseViewModel, ICloseCommandProvider
    {
        public Action<string> CloseCallback { get; set; }

        #region PROPERTIES
        private string _message;
        public string Message
        {
            get { return _message; }
            // The literal "Message" must match the property name, or bindings won't refresh.
            set { _message = value; NotifyPropertyChanged("Message"); }
        }

        public bool IsClosing { get; private set; }

        #endregion
        #region COMMANDS

        //----------------------------------Commands
        public ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand", _ =>
                                                    {
                                                        // Set before the callback, so the callback already
                                                        // sees IsClosing as true.
                                                        IsClosing = true;
                                                        // With no callback set, the command only sets
                                                        // IsClosing.
                                                        if (CloseCallback != null)
                                                            CloseCallback(null);
                                                    },
                                                    _ => true);
            }
        }

        #endregion
    }
}
