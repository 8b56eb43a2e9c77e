using ContainerApps.Checkers;
using ContainerApps.Docker.Resources;
using System;

namespace ContainerApps.Docker.Checkers.LocalWindows
{
    /// <summary>
    /// Detects whether the version of Docker Engine supports GPU mounting.
    /// </summary>
    internal sealed class DoesDockerEngineSupportGpuMountingChecker : IChecker
    {
        // Minimum Docker Engine Version supported.
        //
        // Our WSL 2 images ship a Mesa driver version 21.2.1 , which is incompatible with Docker Engine version 20.10.2 or earlier.
        // This is because the mesa driver before version 21.2.5 had a double free corruption bug:
        // https://gitlab.freedesktop.org/mesa/mesa/-/issues/4745

        // We implement the check as a minimum version to be free of false-positives. "Minimum version" approaches might
        // cause us to deny compatibility for Docker Engine versions that would actually work. But we should avoid
        // false-positives; being denied is better than runtime crashes.

        private const string MinDockerEngineVersion = "20.10.3";

        /// <summary>
        /// Function to return Docker engine version.
        /// </summary>
        private readonly Func<Version> getDockerEngineVersion;

        /// <summary>
        /// Detects whether the version of Docker Engine supports GPU mounting.
        /// </summary>
        public DoesDockerEngineSupportGpuMountingChecker(Func<Version> getDockerEngineVersion)
        {
            // Fails at construction so a missing delegate never surfaces later as a null call
            // inside Check.
            this.getDockerEngineVersion = getDockerEngineVersion ?? throw new ArgumentNullException(nameof(getDockerEngineVersion));
        }

        /// <inheritdoc cref="IChecker.Check"/>
        public CheckerResult Check()
        {
            if (IsDockerEngineVersionHighEnough())
                return CheckerResult.Good;

            // Any version below the minimum is refused, even one that might work, so that a crash
            // at runtime is avoided.
            return new CheckerResult(false, ResourceStrings.DockerDoesNotSupportGpuMounting);
        }

        private bool IsDockerEngineVersionHighEnough()
        {
            // Version compares field by field, so 20.10.3 and anything above passes and 20.10.2
            // fails. A parsed version with fewer parts, like 20.10, counts as lower than 20.10.3
            // and fails.
            if (getDockerEngineVersion.Invoke() < new Version(MinDockerEngineVersion))
                return false;
            
            return true;
        }
    }
}
