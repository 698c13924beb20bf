/*
 * Adapts two delegates to ICommand so a view model can bind actions without writing a command
 * class; Execute passes the parameter through unchanged, and without a predicate the command is
 * always executable.
 */
using System;
using System.Windows.Input;

namespace Salamandra.Windows.Commands
{
    /// <summary>
    /// A command over two delegates. CanExecuteChanged is raised only through
    /// RaiseCanExecuteChanged, on the caller's thread.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object?> execute;
        private readonly Predicate<object?>? canExecute;

        public event EventHandler? CanExecuteChanged;

        public RelayCommand(Action<object?> execute, Predicate<object?>? canExecute = null)
        {
            // A null action is rejected here, so Execute never has to check for one.
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public bool CanExecute(object? parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object? parameter)
        {
            execute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
