/*
 * Wraps two delegates as an ICommand for binding. CanExecute and Execute pass the parameter
 * through unchanged. AddPropertyDependency subscribes to a source's PropertyChanged so the command
 * raises CanExecuteChanged when the named property changes.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Dornebex.Noah.Lib.Tools
{
    /// <summary>
    /// Command built from two delegates. CanExecuteChanged is raised whenever a property it was
    /// made to depend on changes.
    /// </summary>
    public class SimpleCommand : ICommand
    {
        private readonly Func<object, bool> canExecute;
        private readonly Action<object> execute;

        public event EventHandler CanExecuteChanged;

        public SimpleCommand(Func<object, bool> canExecute, Action<object> execute)
        {
            this.canExecute = canExecute;
            this.execute = execute;
        }

        public bool CanExecute(object parameter) => canExecute(parameter);

        public void Execute(object parameter) => execute(parameter);

        public void AddPropertyDependency(string propertyName, INotifyPropertyChanged source)
        {
            source.PropertyChanged += (sender, e) =>
            {
                // Only the named property counts; other names from the same source are ignored.
                if (e.PropertyName == propertyName)
                {
                    CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                }
            };
        }
    }
}
