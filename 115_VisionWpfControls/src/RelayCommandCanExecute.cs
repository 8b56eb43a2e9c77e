using System;
using System.Windows.Input;

namespace Vision.Wpf.Controls
{
    /// <summary>
    /// Command that runs a delegate and is always executable; an exception thrown by the delegate
    /// goes to the exception handler when one is given, otherwise it propagates.
    /// </summary>
    public class RelayCommandCanExecute : ICommand
    {
        private readonly Action m_execute;
        private readonly Action<Exception> m_exceptionHandler;

        public RelayCommandCanExecute(Action execute, Action<Exception> exceptionHandler = null)
        {
            m_execute = execute ?? throw new ArgumentNullException(nameof(execute));
            m_exceptionHandler = exceptionHandler;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public virtual bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            RelayCommandWithManager.Run(() => m_execute(), m_exceptionHandler);
        }
    }

    /// <summary>
    /// RelayCommandCanExecute whose parameter is of type T; a parameter of another type arrives as
    /// default(T).
    /// </summary>
    public class RelayCommandCanExecute<T> : ICommand
    {
        private readonly Action<T> m_execute;
        private readonly Action<Exception> m_exceptionHandler;

        public RelayCommandCanExecute(Action<T> execute, Action<Exception> exceptionHandler = null)
        {
            m_execute = execute ?? throw new ArgumentNullException(nameof(execute));
            m_exceptionHandler = exceptionHandler;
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
            RelayCommandWithManager.Run(() => m_execute(parameter is T value ? value : default(T)), m_exceptionHandler);
        }
    }
}
