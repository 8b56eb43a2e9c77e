using System;
using System.IO;
using System.Reactive.Subjects;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using NLog;
using Zenlelio.PA.Infrastructure.SignalR.Server.Environment;
using Zenlelio.PA.Infrastructure.SignalR.Server.Services;
using Zenlelio.PA.TWX.Shared.Domain.ZDTModels;
using Zenlelio.PA.Toolkit.Common.Registry;

namespace Zenlelio.PA.Infrastructure.SignalR.Server.Hubs
{
    /// <summary>
    /// A SignalR Hub to handle ZDT SignalR communication
    /// </summary>
    [AuthorizeCertificate]
    [HubName("ZDTCommunicationAPIV1")]
    public class ZDTCommunicationHub : Hub
    {
        private static readonly ILogger Log = LogManager.GetLogger(nameof(ZDTCommunicationHub));
        private readonly IZDTHubIntegration _zdtHubIntegration;

        /// <summary>
        /// Static so jobs posted to any hub instance reach the same subscribers.
        /// </summary>
        private static ISubject<ZDTSettings> _whenEnqueueJobResponseArrived = new Subject<ZDTSettings>();

        /// <summary>
        /// Occurs when a ZDTSettings from the client is arrived for a job
        /// </summary>
        public static IObservable<ZDTSettings> WhenEnqueueJobResponseArrived => _whenEnqueueJobResponseArrived;

        /// <summary>
        /// Initializes a new instance of <see cref="ZDTCommunicationHub"/> with neccessary parameters 
        /// </summary>
        /// <param name="zdtHubIntegration"></param>
        public ZDTCommunicationHub(IZDTHubIntegration zdtHubIntegration)
        {
            _zdtHubIntegration = zdtHubIntegration ?? throw new ArgumentNullException(nameof(zdtHubIntegration));
        }

        /// <summary>
        /// Submit a job with the given file parameter.
        /// </summary>
        public void PostJob(string applicationId, string fileJob, Priority priority, int retryCount)
        {
            Log.Debug("Received Job {@fileJob}", fileJob);
            // Only publishes the job; nothing is queued here if no one has subscribed.
            _whenEnqueueJobResponseArrived.OnNext(new ZDTSettings(applicationId, fileJob, priority, retryCount));
        }

        /// <summary>
        /// Returns the storage folder for a given applicationKey
        /// </summary>
        /// <param name="applicationKey"></param> 
        public string GetStorageFolder(string applicationKey)
        {
            Log.Debug($"Received GetStorageFolder");

            // The key comes from the client, so the combined path is checked before any folder is
            // created.
            var storagePath = Path.Combine(ZDTSettings.ApplicationInternalStoragePath, applicationKey);

            if (!IsInsideFolder(ZDTSettings.ApplicationInternalStoragePath, storagePath))
            {
                Log.Error("Requested storage folder is outside of the application storage path");
                throw new ArgumentException("The application key does not denote a folder inside the storage path.", nameof(applicationKey));
            }

            // Creates the folder on first request so callers can write to it at once.
            if (!new DirectoryInfo(storagePath).Exists)
            {
                Directory.CreateDirectory(storagePath);
            }

            return Path.Combine(ZDTSettings.ApplicationInternalStoragePath, applicationKey);
        }

        private static bool IsInsideFolder(string basePath, string path)
        {
            // The trailing separator keeps a sibling like "store2" from passing as inside "store";
            // an empty base falls back to the current directory.
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            // Comparison ignores case because Windows paths are case-insensitive.
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the setting for a given application
        /// </summary>
        /// <param name="applicationID">A unique application key</param>
        public string GetSettings(string applicationID)
        {
            Log.Debug($"Received GetSettings");
            return _zdtHubIntegration.GetSettings(applicationID);
        }

        /// <summary>
        /// Returns the neuronal network legal permissions
        /// </summary>
        public bool GetIsDataUploadAllowed()
        {
            Log.Debug($"Received GetIsDataUploadAllowed");
            using (RegistrySession registrySession = new RegistrySession())
            {
                bool isDataUploadAllowed = registrySession.LegalPermissionNeuralNetwork;
                // The extra argument is ignored by the format string.
                Log.Info(string.Format("Returning value {0} for GetIsDataUploadAllowed", isDataUploadAllowed," "));
                if (isDataUploadAllowed) return true;
            }
            return false;
        }
    }
}
