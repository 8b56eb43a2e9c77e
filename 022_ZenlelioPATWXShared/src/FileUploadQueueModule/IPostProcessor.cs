namespace Zenlelio.PA.TWX.Shared.FileUploadQueueModule
{
    /// <summary>
    /// Interface for post processes to be applied after a job was processed
    /// </summary>
    public interface IPostProcessor
    {
        /// <summary>
        /// Process a post process of a job
        /// </summary>
        /// <param name="job">Job that was processed</param>
        /// <param name="success">Indicates if processing was successful</param>
        void Process(ICensoredJob job, bool success);
    }
}
