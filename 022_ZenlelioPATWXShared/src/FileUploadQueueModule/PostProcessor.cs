/*
 * Runs the success or failure post steps of a finished job in list order, each through an executor
 * from the factory.
 */
using System.Collections.Generic;
using NLog;

namespace Zenlelio.PA.TWX.Shared.FileUploadQueueModule
{
    public class PostProcessor : IPostProcessor
    {
        private readonly IPostStepExecutorFactory _postStepExecutorFactory;
        private static readonly ILogger Log = LogManager.GetLogger("PostProcessor");

        public PostProcessor(IPostStepExecutorFactory postStepExecutorFactory)
        {
            _postStepExecutorFactory = postStepExecutorFactory;
        }

        public void Process(ICensoredJob job, bool success)
        {
            // A failing step is logged and skipped, and the later steps still run.
            // InvalidPostStepException instead propagates out of Process, so the steps after it do
            // not run.
            GetPostStepsByJobSuccessStatus(job, success).ForEach(postStep =>
            {
                try
                {
                    _postStepExecutorFactory.Create(postStep, job).Execute();
                }
                catch (InvalidPostStepException)
                {
                    throw;
                }
                catch (System.Exception e)
                {
                    Log.Warn(e, "Error while processing PostStep. Skipping this PosStep.");
                }
            });
        }

        private static List<PostStep> GetPostStepsByJobSuccessStatus(ICensoredJob job, bool success)
        {
            return success ? job.SuccessPostSteps : job.FailurePostSteps;
        }
    }
}
