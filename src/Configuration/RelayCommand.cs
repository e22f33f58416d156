using System;
using System.Windows.Input;

namespace pelvaZa.Configuration
{
    public class RelayCommand : ICommand
    {
        /// <summary>
        /// Kind of delegate used below.
        /// </summary>
        Action<Object> execute;
        Func<Object, bool> canExecute;

        /// <summary>
        /// Raised through <see cref="System.Windows.Input.CommandManager.RequerySuggested"/>.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Forwards handlers to CommandManager, so WPF re-queries CanExecute on input and focus
            // changes with no manual raising.
            add { System.Windows.Input.CommandManager.RequerySuggested += value; }
            remove { System.Windows.Input.CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="execute">Execute delegate (required)</param>
        /// <param name="canExecute">CanExecute delegate (optional)</param>
        public RelayCommand(Action<Object> execute, Func<Object, bool> canExecute = null)
        {
            // execute is not checked for null; a null here fails only later, when the command
            // runs.
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Check if Command can be executed. Hooked to <see cref="canExecute"/> delegate if it isn't null.
        /// </summary>
        /// <param name="parameter">
        /// Command parameter passed in <see cref="System.Windows.Input.CommandBinding"/>
        /// </param> from XAML 
        /// <returns>True if canExecute is null.</returns>
        public bool CanExecute(Object parameter)
        {
            // if canExecute is null, that means we haven't specified any canExecute delgate,
            // so we return true
            return this.canExecute == null || this.canExecute(parameter);
        }

        /// <summary>
        /// Execute a delegate passed as parameter.
        /// </summary>
        /// <param name="parameter">Command parameter passed in CommandBinding from XAML.</param>
        public void Execute(Object parameter)
        {
            // Runs the delegate directly and does not check CanExecute first; WPF controls check
            // it before they call this.
            this.execute(parameter);
        }
    }
}
