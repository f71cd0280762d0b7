/*
 * Two ICommand implementations that wrap delegates: a parameterless one, and a generic one that
 * casts the command parameter to T. A missing canExecute means the command is always enabled.
 * CanExecuteChanged is forwarded to CommandManager.RequerySuggested, so WPF re-queries these
 * commands on its own input and focus events; nothing here raises the event directly.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace TwoGSMModems.ViewModels
{
    sealed class Command : ICommand
    {
        readonly Action _execute;
        readonly Func<bool> _canExecute;

        public Command(Action execute)
            : this(execute, null)
        {
        }

        public Command(Action execute, Func<bool> canExecute)
        {
            // Fails at construction, so Execute can call the delegate without a null check.
            if (execute == null)
                throw new ArgumentNullException("execute");
            _execute = execute;
            _canExecute = canExecute;
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }

    public sealed class Command<T> : ICommand
    {
        readonly Action<T> _execute;
        readonly Func<T, bool> _canExecute;

        public Command(Action<T> execute)
            : this(execute, null)
        {
        }

        public Command(Action<T> execute, Func<T, bool> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");
            _execute = execute;
            _canExecute = canExecute;
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // The cast throws if parameter is not a T, and a null parameter with a value-type T
            // throws on unboxing.
            return _canExecute == null || _canExecute((T) parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _execute((T) parameter);
        }
    }
}
