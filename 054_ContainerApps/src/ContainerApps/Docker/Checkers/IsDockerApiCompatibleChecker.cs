using ContainerApps.Checkers;
using ContainerApps.Docker.Resources;
using System;

namespace ContainerApps.Docker.Checkers
{
    /// <summary>
    /// Checks to verify Docker Engine API version is supported.
    /// </summary>
    internal sealed class IsDockerApiCompatibleChecker : IChecker
    {
        // Minimum Docker Engine API version supported.
        private const string MinDockerEngineApiVersion = "1.41";

        /// <summary>
        /// Function to return Docker engine API version.
        /// </summary>
        private readonly Func<Version> getDockerEngineApiVersion;

        /// <summary>
        /// Checks to verify Docker Engine API version is supported.
        /// </summary>
        public IsDockerApiCompatibleChecker(Func<Version> getDockerEngineApiVersion)
        {
            // Fails at construction so a missing delegate never surfaces later as a null call
            // inside Check.
            this.getDockerEngineApiVersion = getDockerEngineApiVersion ?? throw new ArgumentNullException(nameof(getDockerEngineApiVersion));
        }
        /// <inheritdoc cref="IChecker.Check"/>
        public CheckerResult Check()
        {
            // The version is read on every call and not stored, so a changed engine shows up on
            // the next check.
            Version dockerEngineApiVersion = getDockerEngineApiVersion.Invoke();
            // What counts as compatible against the 1.41 minimum is decided by
            // VersionCompatibilityChecker, not by a plain greater-or-equal test here.
            if (VersionCompatibilityChecker.AreVersionsCompatible(new Version(MinDockerEngineApiVersion), dockerEngineApiVersion))
            {
                return CheckerResult.Good;
            }
            return new CheckerResult(
                false, ResourceStrings.DockerEngineApiIsNotSupported);
        }
    }
}
