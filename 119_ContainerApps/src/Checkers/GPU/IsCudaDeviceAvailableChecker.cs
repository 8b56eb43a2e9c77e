using System;
using ContainerApps.Containers.Capabilities.GPU;
using ContainerApps.Resources;

namespace ContainerApps.Checkers.GPU
{
    /// <summary>
    /// A checker evaluating whether CUDA device is available on a host machine.
    /// </summary>
    internal sealed class IsCudaDeviceAvailableChecker : IChecker
    {
        /// <summary>
        /// The delegate defers probing the host until Check is called.
        /// </summary>
        private readonly Func<bool> isCudaDeviceAvailable;

        /// <summary>
        /// Initializes a new instance of the <see cref="IsCudaDeviceAvailableChecker" /> class.
        /// </summary>
        /// <param name="isCudaDeviceAvailable">The delegate inquires whether CUDA is available on a host machine.</param>
        ///
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="isCudaDeviceAvailable"/> is null.
        /// </exception>
        public IsCudaDeviceAvailableChecker(Func<bool> isCudaDeviceAvailable)
        {
            this.isCudaDeviceAvailable = isCudaDeviceAvailable ??
                throw new ArgumentNullException(nameof(isCudaDeviceAvailable));
        }

        /// <summary>
        /// Checks compatibility.
        /// </summary>
        /// <returns>
        /// Result of gpu compatibility check.
        /// </returns>
        ///
        /// <example>
        /// <code>
        /// var gpuChecker = new IsCudaDeviceAvailableChecker(containerTool.IsCudaDeviceAvailable());
        /// var result = gpuChecker.Check();
        ///
        /// if (result.IsGood)
        /// {
        ///     Console.WriteLine("GPU is supported.");
        /// }
        /// </code>
        /// </example>
        public CheckerResult Check()
        {
            // The delegate is invoked on every call and nothing is cached here. Wrap this checker
            // in CachingChecker to probe only once.
            return this.isCudaDeviceAvailable.Invoke() ?
                CheckerResult.Good :
                new CheckerResult(false, ResourceStrings.CudaGPUNotAvailable);
        }
    }
}
