/*
 * Runs a synchronous action as a command, optionally gated by a predicate, and logs rather than
 * throws any exception from either.
 */
using System;
using NLog;

namespace Zenlelio.PA.App.UI.ViewModels.Utility
{
    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action<object> action, Predicate<object> predicate = null) : base(action, predicate)
        {
        }
    }

    /// <summary>
    /// The class constraint is what allows the as casts below.
    /// </summary>
    public class DelegateCommand<T> : System.Windows.Input.ICommand where T : class
    {
        protected static readonly ILogger Log = LogManager.GetLogger(nameof(DelegateCommand));
        private readonly Action<T> _action;
        private readonly Predicate<T> _predicate;

        public DelegateCommand(Action<T> action, Predicate<T> predicate = null)
        {
            _action = action ?? throw new ArgumentNullException(nameof(action));
            _predicate = predicate;
        }

        public bool CanExecute(object parameter)
        {
            try
            {
                // The parameter is cast with as, so a parameter of another type arrives as null
                // instead of throwing. Without a predicate the command is always executable, and a
                // throwing predicate disables it.
                return _predicate?.Invoke(parameter as T) ?? true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to check predicate for delegate command.");
            }

            return false;
        }

        public void Execute(object parameter)
        {
            try
            {
                _action.Invoke(parameter as T);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to execute action for delegate command.");
            }
        }

        public event EventHandler CanExecuteChanged;
    }
}
