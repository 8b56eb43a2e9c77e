/*
 * Wraps an asynchronous action as a WPF command that cannot run again while a run is in progress.
 * ICommand.Execute starts ExecuteAsync without awaiting it and hands failures to the error
 * handler, which is a log handler unless one is given.
 */
using System;
using System.ServiceModel.Dispatcher;
using System.Threading.Tasks;
using System.Windows.Input;
using Zenlelio.PA.Toolkit.Common.Extensions;
using Zenlelio.PA.Toolkit.Common.Utility;

namespace Zenlelio.PA.App.UI.ViewModels.Utility
{
    public class AsyncCommand<T> : IAsyncCommand<T>, ICommand
    {
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public AsyncCommand(Func<T, Task> execute, Predicate<T> canExecute = null, IErrorHandler errorHandler = null)
        {
            _execute = execute;
            _canExecute = canExecute;
            _errorHandler = errorHandler ?? new AsyncCommandLogHandler();
        }

        public bool CanExecute(T parameter)
        {
            // A null predicate allows every parameter; while _isExecuting is set the command is
            // disabled regardless.
            return !_isExecuting && (_canExecute?.Invoke(parameter) ?? true);
        }

        public async Task ExecuteAsync(T parameter)
        {
            // When CanExecute is false the action is skipped silently. The finally block clears
            // the flag even if the action throws, and the exception then leaves ExecuteAsync.
            if (CanExecute(parameter))
            {
                try
                {
                    _isExecuting = true;
                    await _execute(parameter);
                }
                finally
                {
                    _isExecuting = false;
                }
            }

            RaiseCanExecuteChanged();
        }

        public void RaiseCanExecuteChanged() => CommandManager.InvalidateRequerySuggested();

        #region ICommand implementation

        /// <summary>
        /// The cast throws when the parameter has another type, or when it is null and T is a value
        /// type.
        /// </summary>
        bool ICommand.CanExecute(object parameter) => CanExecute((T) parameter);

        void ICommand.Execute(object parameter) => ExecuteAsync((T) parameter).FireAndForgetAsync(_errorHandler);

        #endregion

        private bool _isExecuting;

        private readonly Func<T, Task> _execute;
        private readonly Predicate<T> _canExecute;
        private readonly IErrorHandler _errorHandler;
    }
}
