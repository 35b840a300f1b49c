/*
 * Backs a modal message dialog: ShowMessage puts the text and title into a new view model, hands
 * it to a MessageView as its Context and shows that window as a dialog owned by the given window.
 * Besides the message, the view model holds only the closing flag and the optional close callback.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace sydeLor.ViewModel
{
    public class MessageViewModel : BaseViewModel, ICloseCommandProvider
    {

        System.Action<string> _callback;
        public Action<string> CloseCallback
        {
            get { return _callback; }
            set { _callback = value; }
        }

        string _message;
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        public static void ShowMessage(Window owner, string text, string title)
        {
            MessageViewModel vm = new MessageViewModel() { Message = text, Title = title };
            sydeLor.Views.MessageView window = new sydeLor.Views.MessageView() { Context = vm };
            window.ShowDialog(owner);
        }

        bool _isClosing;
        public bool IsClosing
        {
            get { return _isClosing; }
            private set
            {
                _isClosing = value;
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                // Sets IsClosing before calling the callback, and the callback here always
                // receives null; the command is always enabled.
                return GetCommand("CloseCommand", _ => { IsClosing = true; if (CloseCallback != null) CloseCallback(null); }, _ => true);
            }
        }
    }
}
