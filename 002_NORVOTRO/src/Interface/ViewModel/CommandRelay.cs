/*
 * Adapts two delegates to WPF's ICommand so view models can bind controls to methods: Execute
 * calls the action, and CanExecute calls the predicate. CanExecuteChanged forwards subscriptions
 * to CommandManager.RequerySuggested, so WPF re-asks CanExecute whenever it requeries commands.
 * This object never raises the event itself.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

//See https://stackoverflow.com/questions/22285866/icommand-implementation-and-canexecute-property-wrong-while-binding-to-datagrid/22287217#22287217
namespace NORVOTRO.Interface.ViewModel
{
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public class CommandRelay : ICommand
    {
        #region Fields

        private readonly Predicate<object> _canExecuteMethod;
        private readonly Action<object> _executeMethod;

        #endregion // Fields

        #region Constructors

        public CommandRelay(Action<object> executeMethod, Predicate<object> canExecuteMethod)
        {
            _executeMethod = executeMethod;
            _canExecuteMethod = canExecuteMethod;
        }

        #endregion // Constructors

        #region ICommand Members
        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // A null predicate means the command is always enabled.
            return _canExecuteMethod == null || _canExecuteMethod(parameter);
        }

        [SuppressMessage("ReSharper", "RedundantEventSignatureParameterName")]
        public event EventHandler CanExecuteChanged
        {
            // Handlers are attached to the static RequerySuggested event rather than stored here,
            // so this class keeps no subscriber list of its own.
            add { CommandManager.RequerySuggested +=value; }
            remove { CommandManager.RequerySuggested -=value; }
        }

        public void Execute(object parameter) { _executeMethod(parameter); }

        #endregion // ICommand Members
    }
}
