using ContainerApps.Containers;
using ContainerApps.Docker.Containers;
using ContainerApps.Docker.Checkers;
using Docker.DotNet;
using LocalDockerClientConfiguration = Docker.DotNet.DockerClientConfiguration;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ContainerApps.Docker.Factories
{
    /// <summary>
    /// Provides a factory for creating instances of <see cref="IContainerToolClient"/>.
    /// </summary>
    public static class DockerClientFactory
    {
        /// <summary>
        /// Creates an instance of a <see cref="IContainerToolClient"/> using the specified configuration and verifies compatibility with this capabilities library.
        /// </summary>
        /// <param name="dockerUrlConfiguration">General configuration about docker connection/</param>
        /// <param name="isCudaDeviceAvailable">A <see cref="Func{TResult}"/> that will be polled to check if a device is available, in order to check if GPU can be mounted or not.</param>
        public static async Task<IContainerToolClient> CreateAsync(
            IContainerToolUrlConfiguration dockerUrlConfiguration,
            Func<bool> isCudaDeviceAvailable,
            CancellationToken cancellationToken)
        {
            // Checked before building the Uri so a null configuration reports the parameter name
            // rather than failing inside the Uri constructor.
            if (dockerUrlConfiguration == null)
            {
                throw new ArgumentNullException(nameof(dockerUrlConfiguration));
            }

            // ApiUrl must be an absolute uri (for example a pipe or socket address); Uri throws
            // UriFormatException otherwise.
            var dockerClientConfiguration = new LocalDockerClientConfiguration(new Uri(dockerUrlConfiguration.ApiUrl));
            IDockerClient dockerClientDotNet = dockerClientConfiguration.CreateClient();
            var containerClient = new Containers.DockerClient(dockerUrlConfiguration, dockerClientDotNet, isCudaDeviceAvailable, new DockerProgressTracker());
            // The client is returned only after the ping and the version check pass, so callers
            // never receive a client for an unreachable or too old engine.
            await containerClient.VerifyCompatibilityAsync(cancellationToken);

            return containerClient;
        }
    }
}
