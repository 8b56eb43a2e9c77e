/*
 * Maps a post step and its job to the executor that performs it.
 */
namespace Zenlelio.PA.TWX.Shared.FileUploadQueueModule
{
    public interface IPostStepExecutorFactory
    {
        IPostStepExecutor Create(PostStep postStep, ICensoredJob job);
    }
}
