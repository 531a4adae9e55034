// Stand-in for GalaSoft.MvvmLight.Command.RelayCommand: the RelayCommand of CommandWpf over a delegate, always executable.
using System;

namespace GalaSoft.MvvmLight.Command
{
    public class RelayCommand : CommandWpf.RelayCommand
    {
        public RelayCommand(Action execute) : base(execute)
        {
        }
    }

    public class RelayCommand<T> : CommandWpf.RelayCommand<T>
    {
        public RelayCommand(Action<T> execute) : base(execute)
        {
        }
    }
}
