/*
 * Groups segment and measurement counts per time point and track counts per time range, each as a
 * list.
 */
using System.Collections.Generic;

namespace calnera.eveviewer.geometry.Objects.Storage
{
    internal class ObjectStorageStatistics
    {
        public List<TimePointInfo> SegmentCountPerTimepoint;
        public List<TimePointInfo> MeasurementCountPerTimepoint;
        public List<TimeRangeInfo> TrackCountPerTimeRange;
    }
}
