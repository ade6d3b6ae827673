using System;
using System.Windows.Input;

namespace AAMAgent
{
    /// <summary>
    /// ICommand that wraps delegates so view models can bind commands without writing a new class
    /// for each.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        #region Constructors

        public DelegateCommand(Action<object> execute) : this(execute, null)
        {
        }

        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // Fails at construction rather than on the first Execute.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            _execute = execute;
            _canExecute = canExecute;
        }
        #endregion

        #region Public Methods

        public bool CanExecute(object parameter)
        {
            // With no predicate given, the command can always execute.
            return _canExecute == null || _canExecute(parameter);
        }
        
        public event EventHandler CanExecuteChanged
        {
            // WPF raises CanExecuteChanged through CommandManager.RequerySuggested, so there is no
            // manual way to raise it here.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
        #endregion

        #region Public Methods

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
        #endregion

        #region Members

        private readonly Action<object> _execute;
        readonly Predicate<object> _canExecute;
        #endregion
    }
}
