namespace ContainerApps
{
    /// <summary>
    /// Defines the constants for ContainerApps.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The url to determine url where the host machine is mapped to inside the container.
        /// </summary>
        public const string HostUrlEnvVariablePrefix = "HOST_URL";
    }
}
