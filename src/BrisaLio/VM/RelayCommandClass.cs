/*
 * Implements ICommand by wrapping an action and an optional predicate. With no predicate,
 * CanExecute is always true.
 */
using System;
using System.Windows.Input;

namespace BrisaLio.VM
{
    public class RelayCommandClass : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommandClass(Action<object> execute)
            : this(execute, null)
        { 
        }
        public RelayCommandClass(Action<object> execute, Predicate<object> canExecute)
        {
            // A null action is rejected here, so Execute can call it without a check.
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers are forwarded to CommandManager.RequerySuggested, so WPF re-evaluates
            // CanExecute on its own input events.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
