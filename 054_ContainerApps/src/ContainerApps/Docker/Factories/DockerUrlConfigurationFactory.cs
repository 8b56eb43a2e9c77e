using ContainerApps.Containers;
using System;

namespace ContainerApps.Docker.Factories
{
    /// <summary>
    /// Provides a factory for creating docker url configurations.
    /// </summary>
    public static class DockerUrlConfigurationFactory
    {
        /// <summary>
        /// Used as the main url for local engines, while the config url points at the platform's
        /// engine socket.
        /// </summary>
        private const string LocalDockerUrl = "http://localhost";
        private const string LocalWindowsDockerConfigUrl = "npipe://./pipe/docker_engine";
        private const string LocalLinuxDockerConfigUrl = "unix:///var/run/docker.sock";

        /// <summary>
        /// Creates an instance of <see cref="IContainerToolUrlConfiguration"/> for the specifed remote docker.
        /// </summary>
        /// <param name="dockerUrl">A docker url to create a docker client with.</param>
        public static IContainerToolUrlConfiguration CreateRemote(string dockerUrl)
        {
            if (string.IsNullOrEmpty(dockerUrl))
            {
                throw new ArgumentNullException(nameof(dockerUrl));
            }

            string mainUrl = new UriBuilder(dockerUrl) { Port = -1 }.Uri.ToString().TrimEnd('/');

            return new ContainerToolUrlConfiguration(dockerUrl, mainUrl, false);
        }

        /// <summary>
        /// Creates an instance of <see cref="IContainerToolUrlConfiguration"/> for the local docker.
        /// </summary>
        public static IContainerToolUrlConfiguration CreateLocal()
        {
            // Only Windows NT uses the named pipe; every other platform is assumed to expose the
            // Unix socket.
            bool isWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            return new ContainerToolUrlConfiguration(isWindows ? LocalWindowsDockerConfigUrl : LocalLinuxDockerConfigUrl, LocalDockerUrl, true);
        }
    }
}
