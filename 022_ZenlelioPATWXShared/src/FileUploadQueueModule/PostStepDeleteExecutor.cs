/*
 * Executor for DELETE: passes the job's FilePath to LogfileFilterHelper.delayedDelete together
 * with 10000 milliseconds and 100.
 */
using System;
using Zenlelio.PA.TWX.Shared.Helpers;

namespace Zenlelio.PA.TWX.Shared.FileUploadQueueModule
{
    public class PostStepDeleteExecutor : IPostStepExecutor
    {
        private ICensoredJob job;
        public PostStepDeleteExecutor(ICensoredJob job)
        {
            this.job = job;
        }

        public void Execute()
        {
            LogfileFilterHelper.delayedDelete(job.FilePath, TimeSpan.FromSeconds(10).TotalMilliseconds, 100);

        }
    }
}
