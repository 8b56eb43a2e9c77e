/*
 * Creates a new executor on each call: DELETE gives a delete executor and UPDATE_LOG a log-history
 * executor. Any other value, such as an undefined integer cast to PostStep, throws
 * InvalidPostStepException.
 */
using Zenlelio.PA.TWX.Shared.Helpers;

namespace Zenlelio.PA.TWX.Shared.FileUploadQueueModule
{
    public class PostStepExecutorFactory : IPostStepExecutorFactory
    {
        public IPostStepExecutor Create(PostStep postStep, ICensoredJob job)
        {
            switch (postStep)
            {
                case PostStep.DELETE:
                    return new PostStepDeleteExecutor(job);
                case PostStep.UPDATE_LOG:
                    return new PostStepUpdateLogExecutor(job);
                default:
                    throw new InvalidPostStepException($"Unknown PostStep provided '{postStep}'");
            }
        }
    }
}
