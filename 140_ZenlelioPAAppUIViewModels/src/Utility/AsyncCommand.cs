/*
 * Non-generic async command that takes an object parameter and passes its execute, predicate and
 * error handler through unchanged.
 */
using System;
using System.ServiceModel.Dispatcher;

namespace Zenlelio.PA.App.UI.ViewModels.Utility
{
    public class AsyncCommand : AsyncCommand<object>
    {
        public AsyncCommand(Func<object, System.Threading.Tasks.Task> execute, Predicate<object> canExecute = null, IErrorHandler errorHandler = null) : base(execute, canExecute, errorHandler)
        {
        }
    }
}
