// Stand-in for GalaSoft.MvvmLight.Command.RelayCommand: an ICommand over a delegate, always executable.
using System;
using System.Windows.Input;

namespace GalaSoft.MvvmLight.Command
{
    public class RelayCommand : ICommand
    {
        private readonly Action execute;

        public RelayCommand(Action execute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => execute();
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> execute;

        public RelayCommand(Action<T> execute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => execute(CommandParameter.To<T>(parameter));
    }

    internal static class CommandParameter
    {
        // A binding hands the parameter as object: null, the type itself, or a value to convert (e.g. the string "True" for a bool).
        public static T To<T>(object parameter)
        {
            if (parameter == null)
                return default(T);
            if (parameter is T value)
                return value;
            return (T)Convert.ChangeType(parameter, typeof(T));
        }
    }
}
