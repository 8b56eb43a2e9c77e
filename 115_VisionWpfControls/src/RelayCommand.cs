using System;
using System.Windows.Input;

namespace Vision.Wpf.Controls
{
    /// <summary>
    /// Command that runs a delegate. It can execute while SetCanExecute has not switched it off
    /// and the optional canExecute delegate agrees; WPF asks again on every requery and after
    /// SetCanExecute or NotifyCanExecuteChanged.
    /// </summary>
    public class RelayCommand : IRelayCommand, IRelayCommandNotify
    {
        private readonly Action<object> m_execute;
        private readonly Func<object, bool> m_canExecute;
        private bool m_enabled = true;
        private EventHandler m_canExecuteChanged;

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            m_execute = execute ?? throw new ArgumentNullException(nameof(execute));
            m_canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                m_canExecuteChanged += value;
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                m_canExecuteChanged -= value;
                CommandManager.RequerySuggested -= value;
            }
        }

        public bool CanExecute(object parameter)
        {
            return m_enabled && (m_canExecute == null || m_canExecute(parameter));
        }

        public void Execute(object parameter)
        {
            m_execute(parameter);
        }

        public void SetCanExecute(bool canExecute)
        {
            if (m_enabled == canExecute)
                return;
            m_enabled = canExecute;
            NotifyCanExecuteChanged();
        }

        public void NotifyCanExecuteChanged()
        {
            m_canExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public static IRelayCommand Create(Action execute)
        {
            return new RelayCommand(_ => execute());
        }

        public static IRelayCommand Create(Action execute, Func<bool> canExecute)
        {
            return new RelayCommand(_ => execute(), _ => canExecute());
        }

        public static IRelayCommand Create(Action<object> execute, Func<object, bool> canExecute = null)
        {
            return new RelayCommand(execute, canExecute);
        }

        public static IRelayCommand Create<T>(Action<T> execute, Func<T, bool> canExecute = null)
        {
            return new RelayCommand<T>(execute, canExecute);
        }

        public static IRelayCommandNotify WithNotify(Action execute, Func<bool> canExecute)
        {
            return new RelayCommand(_ => execute(), _ => canExecute());
        }
    }

    /// <summary>
    /// RelayCommand whose parameter is of type T; a parameter of another type arrives as
    /// default(T).
    /// </summary>
    public class RelayCommand<T> : RelayCommand
    {
        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
            : base(p => execute(Cast(p)), canExecute == null ? null : new Func<object, bool>(p => canExecute(Cast(p))))
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
        }

        private static T Cast(object parameter)
        {
            return parameter is T value ? value : default(T);
        }
    }
}
