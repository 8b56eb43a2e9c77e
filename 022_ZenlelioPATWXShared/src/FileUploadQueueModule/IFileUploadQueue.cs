namespace Zenlelio.PA.TWX.Shared.FileUploadQueueModule
{
    public interface IFileUploadQueue
    {
        /// <summary>
        /// FileUploadQueue throws QueueSizeExeededException when full and ignores duplicates.
        /// </summary>
        void QueueFile(ICensoredJob uploadJob);
        // make the capacity publicly available so that we can discuss how we would like to react
        int CapacityLeft();
        ICensoredJob GetNextJob();
        string GetQueueDirectory();
        ICensoredJob RemoveJob(ICensoredJob job);
        bool IsJobAlreadyInQueue(string applicationId, string targetFilePath);
        bool IsJobAlreadyInQueue(ICensoredJob job);
        void CleanQueueDirectory();
    }
}
