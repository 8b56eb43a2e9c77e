using System;
using System.Windows.Input;

namespace Vision.Wpf.Controls
{
    /// <summary>
    /// Command with a can-execute function that WPF's CommandManager asks again on every requery;
    /// an exception thrown by the delegate goes to the exception handler when one is given.
    /// </summary>
    public class RelayCommandWithManager : ICommand
    {
        private readonly Action m_execute;
        private readonly Func<bool> m_canExecute;
        private readonly Action<Exception> m_exceptionHandler;

        public RelayCommandWithManager(Action execute, Func<bool> canExecute, Action<Exception> exceptionHandler = null)
        {
            m_execute = execute ?? throw new ArgumentNullException(nameof(execute));
            m_canExecute = canExecute;
            m_exceptionHandler = exceptionHandler;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return m_canExecute == null || m_canExecute();
        }

        public void Execute(object parameter)
        {
            Run(m_execute, m_exceptionHandler);
        }

        internal static void Run(Action action, Action<Exception> exceptionHandler)
        {
            if (exceptionHandler == null)
            {
                action();
                return;
            }
            try
            {
                action();
            }
            catch (Exception e)
            {
                exceptionHandler(e);
            }
        }
    }

    /// <summary>
    /// RelayCommandWithManager whose parameter is of type T; a parameter of another type arrives as
    /// default(T).
    /// </summary>
    public class RelayCommandWithManager<T> : ICommand
    {
        private readonly Action<T> m_execute;
        private readonly Predicate<T> m_canExecute;
        private readonly Action<Exception> m_exceptionHandler;

        public RelayCommandWithManager(Action<T> execute, Predicate<T> canExecute, Action<Exception> exceptionHandler = null)
        {
            m_execute = execute ?? throw new ArgumentNullException(nameof(execute));
            m_canExecute = canExecute;
            m_exceptionHandler = exceptionHandler;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return m_canExecute == null || m_canExecute(Cast(parameter));
        }

        public void Execute(object parameter)
        {
            RelayCommandWithManager.Run(() => m_execute(Cast(parameter)), m_exceptionHandler);
        }

        private static T Cast(object parameter)
        {
            return parameter is T value ? value : default(T);
        }
    }
}
