/*
 * Nests the flavor enum passed to IDisplayPixelCreatorFactory.CreateInstance; Default is value 0.
 */
namespace Zenlelio.Micro.Imaging.View;

public static class PerformanceMeasurementConstants
{
    public enum DisplayPixelCreatorFlavor
    {
        Default,
        LatencyMonitoring,
        LatencyMonitoringWithVisualization
    }
}
