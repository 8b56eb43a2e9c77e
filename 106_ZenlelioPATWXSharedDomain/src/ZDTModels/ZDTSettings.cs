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

        /// <summary>
        /// The agent's exchange folder (ProgramData\Carl Zenlelio\ZDTExchange); each application
        /// stores its files in a subfolder named by its key.
        /// </summary>
        public static string ApplicationInternalStoragePath { get; } =
            System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Carl Zenlelio", "ZDTExchange");

        public ZDTSettings(string applicationId, string filePath, Priority priority, int retryCount)
        {
            this.ApplicationId = applicationId;
            this.FilePath = filePath;
            this.Priority = priority;
            this.RetryCount = retryCount;
        }
    }
}
