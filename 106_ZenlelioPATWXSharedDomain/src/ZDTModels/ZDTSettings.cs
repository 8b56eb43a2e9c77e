namespace Zenlelio.PA.TWX.Shared.Domain.ZDTModels
{
    /// <summary>
    /// A file job for one application, carrying its priority and retry count.
    /// </summary>
    public class ZDTSettings : IFileJob
    {
        public string ApplicationId { get; set; }
        public string FilePath { get; set; }
        public Priority Priority { get; set; }
        public int RetryCount { get; set; }

        public ZDTSettings(string applicationId, string filePath, Priority priority, int retryCount)
        {
            this.ApplicationId = applicationId;
            this.FilePath = filePath;
            this.Priority = priority;
            this.RetryCount = retryCount;
        }
    }
}
