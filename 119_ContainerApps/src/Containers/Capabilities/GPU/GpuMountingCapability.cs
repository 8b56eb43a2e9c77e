using System.Diagnostics.CodeAnalysis;

namespace ContainerApps.Containers.Capabilities.GPU
{
    /// <summary>
    /// Represents the capability to detect and possibly mount GPUs.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed record GpuMountingCapability
    {
        /// <summary>
        /// Holds the instance from the first GetGpuCannotBeMounted call, so its reason is the first
        /// one given.
        /// </summary>
        private static GpuMountingCapability cannotMount;
        /// <summary>
        /// A shared instance is used because the can-mount state carries no reason to vary.
        /// </summary>
        private static GpuMountingCapability canMount = new GpuMountingCapability(true, string.Empty);
        private readonly bool canGpuBeMounted;
        private readonly string whyNot;

        private GpuMountingCapability(bool canGpuBeMounted, string whyNot)
        {
            this.canGpuBeMounted = canGpuBeMounted;
            this.whyNot = whyNot;
        }

        /// <summary>
        /// Gets a value indicating whether this GPU can be mounted.
        /// </summary>
        public bool CanGpuBeMounted
        {
            get
            {
                return this.canGpuBeMounted;
            }
        }

        /// <summary>
        /// Gets a message telling why GPU cannot be mounted,
        /// or an empty string if GPU can be mounted.
        /// </summary>
        public string WhyNot
        {
            get
            {
                return this.whyNot;
            }
        }

        /// <summary>
        /// Gets the instance indicating that GPU cannot be mounted.
        /// </summary>
        /// <param name="whyNot">The reason of it.</param>
        /// <returns>
        /// Instance of GpuMountingCapability where CanGpuBeMounted property
        /// returns false.
        /// </returns>
        public static GpuMountingCapability GetGpuCannotBeMounted(string whyNot)
        {
            // The cached instance is created only once. Every later call returns it with the first
            // reason, and the argument is ignored. This check is not synchronized.
            if (cannotMount == default)
            {
                cannotMount = new GpuMountingCapability(false, whyNot);
            }
            return cannotMount;
        }

        /// <summary>
        /// Gets the instance indicating that GPU can be mounted.
        /// </summary>
        /// <returns>
        /// Instance of GpuMountingCapability where CanGpuBeMounted property
        /// returns true.
        /// </returns>
        public static GpuMountingCapability GetGpuCanBeMounted()
        {
            return canMount;
        }
    }
}
