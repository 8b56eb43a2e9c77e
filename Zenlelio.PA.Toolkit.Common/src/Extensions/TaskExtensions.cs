using System;
using System.ServiceModel.Dispatcher;
using System.Threading.Tasks;

namespace Zenlelio.PA.Toolkit.Common.Extensions
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Runs the task without awaiting it at the call site; a fault goes to the error handler
        /// (HandleError) instead of being unobserved.
        /// </summary>
        public static async void FireAndForgetAsync(this Task task, IErrorHandler errorHandler = null)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                errorHandler?.HandleError(ex);
            }
        }
    }
}
