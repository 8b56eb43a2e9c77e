/*
 * Named forms of AsyncCommand; the non-generic form fixes the parameter type to object and accepts
 * an optional predicate.
 */
using System;
using System.ServiceModel.Dispatcher;
using System.Threading.Tasks;

namespace Zenlelio.PA.App.UI.ViewModels.Utility
{
    public class TaskCommand : TaskCommand<object>
    {
        public TaskCommand(Func<object, Task> execute, Predicate<object> canExecute) : base(execute, canExecute)
        {
        }

        /// <summary>
        /// Neither non-generic constructor takes an error handler, so failures go to AsyncCommand's
        /// default log handler.
        /// </summary>
        public TaskCommand(Func<object, Task> execute) : base(execute, null)
        {
        }
    }


    public class TaskCommand<TParameter> : AsyncCommand<TParameter>
    {
        public TaskCommand(Func<TParameter, Task> execute, Predicate<TParameter> canExecute = null,
            IErrorHandler errorHandler = null) : base(execute, canExecute, errorHandler)
        {
        }
    }
}
