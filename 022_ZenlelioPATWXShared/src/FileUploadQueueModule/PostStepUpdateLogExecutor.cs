/*
 * Executor for UPDATE_LOG: records the job's original file, last upload position and date in the
 * log history. The history manager is resolved from SignalR's global dependency resolver when the
 * executor is constructed.
 */
using Microsoft.AspNet.SignalR;
using Zenlelio.PA.TWX.Shared.Helpers;

namespace Zenlelio.PA.TWX.Shared.FileUploadQueueModule
{
    public class PostStepUpdateLogExecutor : IPostStepExecutor
    {
        private readonly ILogHistoryManager _logHistoryManager = GlobalHost.DependencyResolver.Resolve<ILogHistoryManager>();
        private readonly ICensoredJob _job;

        public PostStepUpdateLogExecutor(ICensoredJob job)
        {
            _job = job;
        }

        public void Execute()
        {
            _logHistoryManager.UpdateLogFileUploadHistory(_job.OriginalFile, _job.LastFileUploadPosition, _job.LastFileUploadDate);
        }
    }
}
