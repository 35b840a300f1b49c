/*
 * Abstract base for view models. It implements IBaseViewModel with Title, Parent and
 * ShowProgressAnimation properties that raise PropertyChanged only when the value changes. It also
 * provides modal message and confirmation dialogs that log what was shown, plus a per-instance
 * cache of relay commands keyed by name. ConfirmMessage sets the confirm view model's
 * CloseCallback so the dialog is closed and the answer captured before ShowDialog returns.
 */
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.ViewModel;
using NORVOTRO.Interface.Util;
using MSC.VC.Common.Service.Logging;

namespace NORVOTRO.Base
{
    public abstract class BaseViewModel: IBaseViewModel
    {
        public bool ShowProgressAnimation
        {
            get => _showProgressAnimation;
            set
            {
                if(!(_showProgressAnimation == value))
                {
                    _showProgressAnimation = value;
                    NotifyPropertyChanged(nameof(ShowProgressAnimation));
                }
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (_title != value)
                {
                    _title = value;
                    NotifyPropertyChanged("Title");
                }
            }
        }

        private string _title;
        private bool _showProgressAnimation;

        public object Parent
        {
            get => _parent;
            set
            {
                // This uses object ==, which is reference equality, so assigning an equal but
                // distinct object still counts as a change and raises the event.
                if(!(_parent == value))
                {
                    _parent = value;
                    NotifyPropertyChanged(nameof(Parent));
                }
            }
        }
        private object _parent;

        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        protected static void ShowMessage(string text, string title)
        {
            var vm = new MessageViewModel {Message = text, Title = title};
            var dlg = new View.MessageView {Context = vm};
            LogService.Info("IPL ShowMessage - Title: '" + title + "', Message: '" + text + "'");
            // ShowDialog blocks until the dialog closes, so this method returns only after the
            // user dismisses the message.
            dlg.ShowDialog();
        }

        protected static bool ConfirmMessage(string title, string desc, string message, out string retComment, bool getComment = false)
        {
            var vm = new ConfirmDialogViewModel { Title = title, ItemDesc = message, GetComment = getComment, Message = desc };
            var dlg = new View.ConfirmDialogView() { Context = vm };
            var result = false;
            var comment = "";
            // The callback runs while ShowDialog is blocking. It closes the dialog, and only when
            // called with true does it copy the comment and set result. Unless it receives true,
            // the method returns false with an empty comment.
            vm.CloseCallback = cd =>
            {
                dlg.Close();
                if (cd)
                {
                    comment = vm.Comment;
                    result = true;
                }

                LogService.Info($"IPL Confirmation dialog - Confirmed: {cd}. Title: '{title}', GetComment: '{getComment}', ItemDesc: '{message}', Message: '{desc}'");
            };
            dlg.ShowDialog();
            // The out value can be assigned only here, after ShowDialog returns, because C# does
            // not let a lambda write to an out parameter.
            retComment = comment;
            return result;

        }

        private readonly Dictionary<string, ICommand> _commands = new Dictionary<string, ICommand>();

        protected ICommand GetCommand(string name, System.Action<object> execute, System.Predicate<object> canExecute)
        {
            ICommand command;
            // The first call for a name creates the CommandRelay. Later calls return the cached
            // instance and ignore the delegates passed in, so GetCommand("Save", a, p) followed by
            // GetCommand("Save", b, q) still runs a.
            if (_commands.ContainsKey(name))
            {
                command = _commands[name];
            }
            else
            {
                command = new CommandRelay(execute, canExecute);
                _commands.Add(name, command);
            }
            return command;
        }
    }
}
