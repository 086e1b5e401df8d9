// Replacement for the maker's DentalConfig library (not to be had): a command that runs a delegate
// with the command parameter.
using System;
using System.Windows.Input;

namespace DentalConfig.Utils
{
    /// <summary>
    /// Runs <c>execute(parameter)</c>; enabled when <c>canExecute(parameter)</c> is true (always
    /// without it). WPF asks again whenever it re-evaluates its commands.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
