/*
 * Base class for view models, providing a Title property that raises change notification, an Owner
 * window, and a cache of commands keyed by name. Every GetCommand overload adapts its delegates to
 * the object-taking forms and ends in the full overload. The full overload builds a CommandRelay
 * the first time a name is used and returns the cached instance after that. When watched property
 * names are given, the relay subscribes to this view model's PropertyChanged. It then re-checks
 * CanExecute whenever one of those properties is announced.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System;

namespace CDACommon.ViewModel
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Per-instance cache where the first registration of a name wins. Later calls with the
        /// same name get the cached command, and their delegates are ignored.
        /// </summary>
        private readonly Dictionary<string, ICommand> _commands = new Dictionary<string, ICommand>();

        private string _title;
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                // Raising only on a real change keeps bindings from refreshing and avoids
                // re-triggering watched commands when the same string is assigned again.
                if (_title != value)
                {
                    _title = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The window this view model's dialogs belong to. Kept in an object field, so the class
        /// (and every row view model built on it) loads where WPF cannot (Mono).
        /// </summary>
        public Window Owner
        {
            get { return (Window)_owner; }
            set { _owner = value; }
        }

        private object _owner;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member, so the Title setter raises the event for
        /// "Title" without passing a name.
        /// </summary>
        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual ICommand GetCommand(string name, Action<object> execute, Func<object, bool> canExecute, params string[] watchedProperties)
        {
            ICommand command;

            // Example: calling GetCommand("Save", a, b) and later GetCommand("Save", c, d) returns
            // the same relay both times, which still runs a and b.
            if (_commands.ContainsKey(name))
            {
                command = _commands[name];
            }
            else
            {
                command = new CommandRelay(execute, canExecute, this, watchedProperties);
                _commands.Add(name, command);
            }

            return command;
        }

        #region Simpler variations that don't require an arg or property watch list

        /// <summary>
        /// Each lambda ignores the command parameter. These calls resolve to the full overload with
        /// an empty watch list, so the relay does not subscribe to PropertyChanged.
        /// </summary>
        protected virtual ICommand GetCommand(string name, Action execute, Func<bool> canExecute)
               => GetCommand(name, x => execute(), x => canExecute());

        protected virtual ICommand GetCommand(string name, Action<object> execute, Func<bool> canExecute)
               => GetCommand(name, execute, x => canExecute());

        protected virtual ICommand GetCommand(string name, Action execute, Func<object, bool> canExecute)
             => GetCommand(name, x => execute(), canExecute);

        /// <summary>
        /// Always executable. The forms without a name (the reconciliation part's view models) are
        /// cached under the calling member's name.
        /// </summary>
        protected virtual ICommand GetCommand(string name, Action<object> execute)
            => GetCommand(name, execute, (Func<object, bool>)null);

        protected virtual ICommand GetCommand(Action<object> execute, Func<object, bool> canExecute = null, [CallerMemberName] string name = null)
            => GetCommand(name, execute, canExecute);

        #endregion

        #region Variations that watch for changes in properties that might change can-execute status

        /// <summary>
        /// Passes the watch list through unchanged, so the relay re-checks CanExecute when any of
        /// these property names is raised.
        /// </summary>
        protected virtual ICommand GetCommand(string name, Action execute, Func<bool> canExecute, params string[] watchedProperties)
            => GetCommand(name, x => execute(), x => canExecute(), watchedProperties);

        protected virtual ICommand GetCommand(string name, Action<object> execute, Func<bool> canExecute, params string[] watchedProperties)
             => GetCommand(name, execute, x => canExecute(), watchedProperties);

        protected virtual ICommand GetCommand(string name, Action execute, Func<object, bool> canExecute, params string[] watchedProperties)
             => GetCommand(name, x => execute(), canExecute, watchedProperties);

        #endregion
    }
}
