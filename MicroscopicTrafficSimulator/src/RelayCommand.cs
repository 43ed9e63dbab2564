using System;
using System.Windows.Input;

namespace Microscopic_Traffic_Simulator
{
    /// <summary>
    /// A command that runs the given action. WPF asks CanExecute again whenever the
    /// CommandManager suggests it, so bound controls enable and disable themselves.
    /// </summary>
    class RelayCommand : ICommand
    {
        readonly Action<object> execute;
        readonly Predicate<object> canExecute;

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public virtual void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
