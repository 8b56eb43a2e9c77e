using System;

namespace ContainerApps.Checkers
{
    /// <summary>
    /// Compatibility checker for docker engine version.
    /// If runtime discovers API versions of docker engine not in range of specified API,
    /// engine will not be created. It appends pre-check to avoid collateral actions like
    /// downloading an image for an engine that cannot be created.
    /// </summary>
    public static class VersionCompatibilityChecker
    {
        /// <summary>
        /// Verifies compatibility of containter tool API version with a requirement.
        /// </summary>
        /// <param name="requiredVersion">Version required by a model-app.</param>
        /// <param name="availableVersion">Version requested by a caller.</param>
        /// <returns>
        /// True if availableVersion is compatible with requiredVersion. Otherwise, falase.
        /// </returns>
        public static bool AreVersionsCompatible(
            Version requiredVersion,
            Version availableVersion)
        {
            // The major versions must be equal, and the available minor version must be at least
            // the required one. Example: required 1.40 with available 1.41 passes. Required 1.41
            // with 1.40 fails, and 2.0 with 1.99 fails. Build and revision are ignored. Null
            // arguments throw NullReferenceException.
            if (requiredVersion.Major != availableVersion.Major
                || requiredVersion.Minor > availableVersion.Minor)
            {
                return false;
            }

            return true;
        }
    }
}
