/*
 * Joins three GPU-mounting checks (CUDA device, Windows version, Docker Engine version) into one
 * checker. The constructor builds the combined checker once from the two supplied callbacks and
 * wraps it in a CachingChecker. Check hands every call to that single wrapper.
 */
using ContainerApps.Checkers;
using ContainerApps.Checkers.GPU;
using ContainerApps.Factories.Utils;
using System;
using System.Collections.Generic;

namespace ContainerApps.Docker.Checkers.LocalWindows
{
    /// <summary>
    /// Verifies that all parts of the Docker Desktop CUDA support are available, and that support has been activated.
    /// </summary>
    internal sealed class LocalWindowsGpuChecker : IChecker
    {
        internal readonly IChecker compositeChecker;

        public LocalWindowsGpuChecker(
            Func<bool> isCudaDeviceAvailable,
            Func<Version> getDockerEngineVersion)
        {
            // Only the Windows version checker takes no callback, since it reads the registry
            // itself; the other two receive the constructor's arguments.
            IEnumerable<IChecker> checkers = new IChecker[]
            {
                new IsCudaDeviceAvailableChecker(isCudaDeviceAvailable),
                new DoesWindowsVersionSupportGpuMountingChecker(),
                new DoesDockerEngineSupportGpuMountingChecker(getDockerEngineVersion),
            };

            IChecker checker = CheckerFactory.Create(System.Linq.Enumerable.ToArray(checkers));
            compositeChecker = new CachingChecker(checker);
        }

        public CheckerResult Check() => compositeChecker.Check();
    }
}
