using System;
using Microsoft.Extensions.DependencyInjection;

namespace calnera.visioncore
{
    /// <summary>
    /// The running application as its services see it: its service container.
    /// </summary>
    public class VisionApplication
    {
        public static VisionApplication Current { get; } = new VisionApplication();

        /// <summary>The service container the host built from the plug-ins' services.</summary>
        public IServiceProvider ServiceProvider => Browser.ServiceProvider;

        /// <summary>The service of the given type, or null.</summary>
        public T GetApplicationService<T>()
        {
            IServiceProvider provider = ServiceProvider;
            return provider == null ? default(T) : provider.GetService<T>();
        }
    }
}
