// Stand-in for MVVM Foundation's RelayCommand and RelayCommand<T> (the library is not served
// here); written from their callers in this program.
using System;
using System.Windows.Input;

namespace MvvmFoundation.Wpf
{
    /// <summary>
    /// Command that runs a delegate, enabled while the optional predicate says so.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute) : this(execute, null)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Under WPF the command manager's requery (CommandManager.InvalidateRequerySuggested)
        /// raises this event.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
#if NETFRAMEWORK
            add { if (_canExecute != null) CommandManager.RequerySuggested += value; }
            remove { if (_canExecute != null) CommandManager.RequerySuggested -= value; }
#else
            add { }
            remove { }
#endif
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }

    /// <summary>
    /// Command that hands its parameter to the delegate.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public RelayCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }
    }
}
