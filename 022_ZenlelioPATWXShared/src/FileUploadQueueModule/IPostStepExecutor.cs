namespace Zenlelio.PA.TWX.Shared.FileUploadQueueModule
{
    /// <summary>
    /// Executes a post step
    /// </summary>
    public interface IPostStepExecutor
    {
        /// <summary>
        /// Runs one post step for the job given to the factory.
        /// </summary>
        void Execute();
    }
}
