/*
 * Adapts an action and an optional predicate to WPF's ICommand. A null action throws at
 * construction, and with no predicate the command is always executable. CanExecuteChanged handlers
 * attach to CommandManager.RequerySuggested, so WPF re-queries availability itself.
 */
using System;
using System.Windows.Input;

namespace UValueCalculator.Classes
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }
    }
}
