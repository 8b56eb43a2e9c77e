/*
 * Wraps a Docker.DotNet client behind IContainerToolClient. It builds the image and container
 * managers from the client's sub-APIs and checks that the engine can be reached and has a
 * compatible API. It also picks the checker that decides whether a GPU can be mounted. Both
 * checkers read the engineVersion field through delegates when they run, and only
 * VerifyCompatibilityAsync assigns that field. So VerifyCompatibilityAsync must complete before
 * either checker relies on the version.
 */
using ContainerApps.Checkers;
using ContainerApps.Containers;
using Docker.DotNet;
using static ContainerApps.Docker.Resources.ResourceStrings;
using DockerUtils = ContainerApps.Docker.Utils.DockerUtils;
using ContainerApps.Docker.Checkers;
using ContainerApps.Docker.Checkers.LocalWindows;
using Docker.DotNet.Models;
using Version = System.Version;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ContainerApps.Docker.Containers
{
    /// <inheritdoc/>
    internal class DockerClient : IContainerToolClient
    {
        /// <summary>
        /// Holds the engine release version and the engine API version, both parsed from the
        /// daemon's version response.
        /// </summary>
        public record DockerEngineVersion
        {
            public Version EngineVersion { get; set; }
            public Version EngineApiVersion { get; set; }
        }

        /// <summary>
        /// The internal dotnet docker client.
        /// </summary>
        private readonly IDockerClient internalClient;

        private readonly IChecker dockerApiChecker;

        /// <summary>
        /// Stays null until VerifyCompatibility assigns it. It is read lazily by the checker
        /// delegates created in the constructor.
        /// </summary>
        private DockerEngineVersion engineVersion;

        /// <inheritdoc/>
        public IContainerToolUrlConfiguration UrlConfiguration { get; }

        /// <inheritdoc/>
        public IImageManager ImageManager { get; }

        /// <inheritdoc/>
        public IContainerManager ContainerManager { get; }

        /// <summary>
        /// The docker mounting  GPU checker.
        /// </summary>
        internal readonly IChecker dockerGpuMountingChecker;

        /// <summary>
        /// Initialize a new instance of <see cref="DockerClient"/> class with the specified <see cref="IContainerToolUrlConfiguration"/> and an internal dotnet docker client.
        /// </summary>
        /// <param name="urlConfiguration">General configuration about docker connection.</param>
        /// <param name="dockerDotNetClient">The internal docker dotnet client to use.</param>
        /// <param name="isCudaDeviceAvailable">Function to determine if cuda device enumerates.</param>
        /// <param name="imageLayerProgressTracker">The progress tracker for image layer pull operations.</param>
        /// <exception cref="ArgumentNullException"><paramref name="urlConfiguration"/>, <paramref name="dockerDotNetClient"/> and <paramref name="isCudaDeviceAvailable"/> is <c>null</c>.</exception>
        internal DockerClient(
            IContainerToolUrlConfiguration urlConfiguration,
            IDockerClient dockerDotNetClient,
            Func<bool> isCudaDeviceAvailable,
            IImageLayerProgressTracker imageLayerProgressTracker)
        {
            UrlConfiguration = urlConfiguration ?? throw new ArgumentNullException(nameof(urlConfiguration));
            internalClient = dockerDotNetClient ?? throw new ArgumentNullException(nameof(dockerDotNetClient));
            // Rejected here even though only the local Windows branch uses it, so a null delegate
            // fails at construction on every platform.
            if (isCudaDeviceAvailable == null)
            {
                throw new ArgumentNullException(nameof(isCudaDeviceAvailable));
            }

            // The progress tracker is passed on without a null check; DockerImageManager falls
            // back to a no-op progress reporter when it is null.
            ImageManager = new DockerImageManager(internalClient.Images, imageLayerProgressTracker);
            ContainerManager = new DockerContainerManager(internalClient.Containers);
            // The lambda captures this and reads engineVersion when the check runs, not now, so it
            // sees the version stored by VerifyCompatibility.
            dockerApiChecker = new IsDockerApiCompatibleChecker(() => engineVersion.EngineApiVersion);

            // A CUDA-aware checker is chosen only when the engine is local and the process runs on
            // Windows; remote engines and other platforms get DefaultChecker.
            if (urlConfiguration.IsLocal && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                 dockerGpuMountingChecker = new LocalWindowsGpuChecker(isCudaDeviceAvailable, () => this.engineVersion.EngineVersion);
            }
            else
            {
                dockerGpuMountingChecker = new DefaultChecker();
            }
        }

        /// <inheritdoc/>
        public CheckerResult CheckIfGpuCanBeMounted()
        {
            return dockerGpuMountingChecker.Check();
        }

        /// <inheritdoc/>
        public async Task VerifyCompatibilityAsync(CancellationToken cancellationToken)
        {
            // Pinging first means an unreachable daemon fails with the connection timeout message
            // before the version request is sent.
            await VerifyCanConnect(cancellationToken);
            await VerifyCompatibility(cancellationToken);
        }

        /// <inheritdoc/>
        public string MapHostUrl(string value) => DockerUtils.MapUrl(value);

        /// <summary>
        /// Gets the system engine version docker service.
        /// Added set to virtual for unit testing
        /// </summary>
        internal virtual async Task<DockerEngineVersion> GetEngineVersion(CancellationToken cancellationToken)
        {
            // Virtual so a test subclass can supply versions without a live daemon.
            VersionResponse getVersionResponse = await internalClient.System.GetVersionAsync(cancellationToken);

            // A missing response or a missing version field becomes NotSupportedException. The
            // Version constructor below still throws if a field is not a dotted number such as
            // "1.43".
            if (getVersionResponse == null || getVersionResponse.Version == null || getVersionResponse.APIVersion == null)
            {
                throw new NotSupportedException("Could not retrieve docker version information.");
            }

            return new DockerEngineVersion()
            {
                EngineVersion = new Version(getVersionResponse.Version),
                EngineApiVersion = new Version(getVersionResponse.APIVersion),
            };
        }

        private async Task VerifyCanConnect(CancellationToken cancellationToken)
        {
            var systemOperations = internalClient.System;

            try
            {
                await systemOperations.PingAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (TimeoutException e)
            {
                // Only a timeout is rewrapped, with the resource message and the original as inner
                // exception; other ping failures propagate unchanged.
                throw new TimeoutException(CannotConnectToDocker, e);
            }
        }

        private async Task VerifyCompatibility(CancellationToken cancellationToken)
        {
            var engineVer = await GetEngineVersion(cancellationToken);
            // The field must be stored before Check runs, because dockerApiChecker reads the API
            // version through its delegate.
            engineVersion = engineVer;

            var result = dockerApiChecker.Check();
            if (!result.IsGood)
            {
                // An incompatible API stops VerifyCompatibilityAsync with the checker's reason as
                // the exception message.
                throw new NotSupportedException(result.FailReason);
            }
        }
    }
}
