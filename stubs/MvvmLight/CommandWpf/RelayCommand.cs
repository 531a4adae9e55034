// Stand-in for GalaSoft.MvvmLight.CommandWpf.RelayCommand: an ICommand over delegates whose CanExecute WPF re-queries through CommandManager.RequerySuggested.
using System;
using System.Windows.Input;

namespace GalaSoft.MvvmLight.CommandWpf
{
    public class RelayCommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { if (canExecute != null) CommandManager.RequerySuggested += value; }
            remove { if (canExecute != null) CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => canExecute == null || canExecute();

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                execute();
        }
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> execute;

        public RelayCommand(Action<T> execute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        // A binding hands the parameter as object: null, the type itself, or a value to convert (e.g. the string "True" for a bool).
        public void Execute(object parameter)
        {
            if (parameter == null)
                execute(default(T));
            else if (parameter is T value)
                execute(value);
            else
                execute((T)Convert.ChangeType(parameter, typeof(T)));
        }
    }
}
