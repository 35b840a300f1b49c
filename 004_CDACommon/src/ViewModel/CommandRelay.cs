/*
 * Implements ICommand with caller-supplied execute and can-execute delegates. A handler added to
 * CanExecuteChanged is registered in two places. One is WPF's CommandManager.RequerySuggested,
 * which WPF raises on its own schedule. The other is a private event that fires when the watched
 * object raises PropertyChanged for one of the listed property names. A null can-execute delegate
 * makes the command always executable.
 */
using System;
using System.Windows.Input;
using System.Collections.Generic;
using System.ComponentModel;

namespace CDACommon.ViewModel
{
    public class CommandRelay : ICommand
    {
        private readonly Action<Object> _executeMethod;

        private readonly Func<Object, Boolean> _canExecuteMethod;

        private readonly IEnumerable<string> _watchedProperties;

        public CommandRelay(Action<Object> executeMethod, Func<Object, Boolean> canExecuteMethod, INotifyPropertyChanged watchedObject = null, params string[] watchedProperties)
        {
            _executeMethod = executeMethod;
            _canExecuteMethod = canExecuteMethod;
            _watchedProperties = watchedProperties;

            // Subscribes only when there is an object and at least one name. Otherwise the private
            // event never fires and only RequerySuggested drives re-checks. The watched object's
            // event keeps a reference to this relay for as long as that object lives.
            if (watchedObject != null && watchedProperties.Length > 0)
                watchedObject.PropertyChanged += WatchedObject_PropertyChanged;
        }

        /// <summary>
        /// Names are compared exactly and case-sensitively. A null or empty PropertyName does not
        /// match unless it is listed. The break makes a name listed twice raise the event only
        /// once.
        /// </summary>
        private void WatchedObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            foreach (var propertyName in _watchedProperties)
                if (propertyName == e.PropertyName)
                {
                    _canExecuteChanged?.Invoke(this, EventArgs.Empty);
                    break;
                }
        }

        [System.Diagnostics.DebuggerStepThrough]
        public Boolean CanExecute(Object parameter)
        {
            // Example: with no can-execute delegate, the null-conditional yields null and the
            // coalesce returns true.
            return _canExecuteMethod?.Invoke(parameter) ?? true;
        }

        private event EventHandler _canExecuteChanged;
        public event EventHandler CanExecuteChanged
        {
            add
            {
                // The same handler is added to both events, so it can run from either source. The
                // remove accessor detaches it from both.
                CommandManager.RequerySuggested += value;

                _canExecuteChanged += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;

                _canExecuteChanged -= value;
            }
        }

        public void Execute(Object parameter)
        {
            _executeMethod(parameter);
        }
    }
}
