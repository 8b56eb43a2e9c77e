using System;
using System.Diagnostics;
using global::Zenlelio.Micro.Instrumentation.PerformanceCounters;
using global::Zenlelio.Micro.Reflection;
using global::Zenlelio.Micro.Services;

namespace Zenlelio.Micro.Imaging.View
{
    /// <summary>
    /// Factory class to create the right display pixel creator for different performance scenarios.
    /// </summary>
    [RegisterService(typeof(IDisplayPixelCreatorFactory))]
    public class DisplayPixelCreatorFactory : IDisplayPixelCreatorFactory
    {
        /// <summary>
        /// Default constructor that uses the attached container to retrieve the performance counter service.
        /// This works only in an an app were all services are known (eg the native app). In the CLI, we have do pass the service to the <see cref="DisplayPixelCreatorFactory(IPerformanceCounterFactory)"/> constructor.
        /// </summary>
        public DisplayPixelCreatorFactory():this(ApplicationServiceProvider.Instance?.GetService<IService<IPerformanceCounterFactory>>().Core)
        {
        }

        /// <summary>
        /// Constructor that accepts a performance counter service.
        /// </summary>
        /// <param name="performanceCounterService">The performance counter service that will be used to monitor the pixel creator.</param>
        public DisplayPixelCreatorFactory(IPerformanceCounterFactory performanceCounterService)
        {
            // The field is static, so the last constructed factory decides which counter service
            // every later default creator receives; the default creator is built lazily on first
            // use and keeps whatever service was set at that moment.
            DisplayPixelCreatorFactory.performanceCounterService = performanceCounterService;

            // When the service is null or disabled the counter fields stay null, and
            // latency-monitoring creators get null counters.
            if (performanceCounterService is not null && performanceCounterService.IsEnabled)
            {
                displayPixelCreatorActiveTimePerformanceCounter = performanceCounterService.CreateInstance(typeof(DisplayPixelCreatorActiveTimePerformanceCounter));
                // Counters are reset to zero on each construction, so a second factory clears
                // values reported by the first.
                displayPixelCreatorActiveTimePerformanceCounter.RawValue = 0;

                displayPixelCreatorLatencyPerformanceCounter = performanceCounterService.CreateInstance(typeof(DisplayPixelCreatorLatencyPerformanceCounter));
                displayPixelCreatorLatencyPerformanceCounter.RawValue = 0;

                displayPixelCreatorLatencyMovingStandardDevitionPerformanceCounter = performanceCounterService.CreateInstance(typeof(DisplayPixelCreatorLatencyMovingStandardDeviationPerformanceCounter));
                displayPixelCreatorLatencyMovingStandardDevitionPerformanceCounter.RawValue = 0;
            }
        }

        /// <summary>
        /// Create an instance of a display pixel creator for a specific performance scenario.
        /// </summary>
        /// <param name="flavor">The flavor is the performance scenario. See <see cref="PerformanceMeasurementConstants.DisplayPixelCreatorFlavor"/> for a list and details of all flavors.</param>
        /// <returns>A new instance of the display pixel creator that suits best with the given performance scenario.</returns>
        public IDisplayPixelCreator CreateInstance(PerformanceMeasurementConstants.DisplayPixelCreatorFlavor flavor = PerformanceMeasurementConstants.DisplayPixelCreatorFlavor.Default)
        {
            switch (flavor)
            {
                case PerformanceMeasurementConstants.DisplayPixelCreatorFlavor.Default:
                    // Every Default request returns the same shared instance, while the latency
                    // flavors return a new creator on each call.
                    return defaultDisplayPixelCreator.Value;

                case PerformanceMeasurementConstants.DisplayPixelCreatorFlavor.LatencyMonitoring:
                    return new DisplayPixelCreatorWithLatencyMonitoring(false, displayPixelCreatorActiveTimePerformanceCounter, displayPixelCreatorLatencyPerformanceCounter, displayPixelCreatorLatencyMovingStandardDevitionPerformanceCounter);

                case PerformanceMeasurementConstants.DisplayPixelCreatorFlavor.LatencyMonitoringWithVisualization:
                    return new DisplayPixelCreatorWithLatencyMonitoring(true, displayPixelCreatorActiveTimePerformanceCounter, displayPixelCreatorLatencyPerformanceCounter, displayPixelCreatorLatencyMovingStandardDevitionPerformanceCounter);

                default:
                    // An unrecognised flavor yields null rather than an exception, so callers must
                    // check the result.
                    return null;
            }
        }

        #region Private Members

        /// <summary>
        /// Static state is shared by all factory instances in the process.
        /// </summary>
        private static IPerformanceCounterFactory performanceCounterService;

        private static IPerformanceCounter displayPixelCreatorActiveTimePerformanceCounter;

        private static IPerformanceCounter displayPixelCreatorLatencyPerformanceCounter;

        private static IPerformanceCounter displayPixelCreatorLatencyMovingStandardDevitionPerformanceCounter;

        /// <summary>
        /// Lazy creation defers reading performanceCounterService until the first Default request,
        /// after a constructor has assigned it.
        /// </summary>
        private static readonly Lazy<IDisplayPixelCreator> defaultDisplayPixelCreator = new(() => new DefaultDisplayPixelCreator(performanceCounterService));

        #endregion
    }

    [global::Zenlelio.Micro.Instrumentation.PerformanceCounters.PerformanceCounterAttribute("DisplayPixelCreator moving standard deviation of Latency (CPU-based composition)", "moving standard deviation of latency", System.Diagnostics.PerformanceCounterType.CounterTimer, global::Zenlelio.Micro.Instrumentation.PerformanceCounters.PerformanceCounterCategories.Scanning)]
    public sealed class DisplayPixelCreatorLatencyMovingStandardDeviationPerformanceCounter : PerformanceCounterBase
    {
        public DisplayPixelCreatorLatencyMovingStandardDeviationPerformanceCounter(IPerformanceCounterNet performanceCounter) : base(performanceCounter)
        {
        }
    }

    [global::Zenlelio.Micro.Instrumentation.PerformanceCounters.PerformanceCounterAttribute("DisplayPixelCreator Latency (CPU-based composition)", "latency", System.Diagnostics.PerformanceCounterType.CounterTimer, global::Zenlelio.Micro.Instrumentation.PerformanceCounters.PerformanceCounterCategories.Scanning)]
    public sealed class DisplayPixelCreatorLatencyPerformanceCounter : PerformanceCounterBase
    {
        public DisplayPixelCreatorLatencyPerformanceCounter(IPerformanceCounterNet performanceCounter) : base(performanceCounter)
        {
        }
    }
}
