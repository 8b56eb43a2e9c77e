/*
 * Defines three ways to convert traces into segments, plus alias names that share their values.
 */
namespace calnera.analysis.tracing.traceToSegment
{
    public enum ConversionModes
    {
        OneSegmentPerTrace,
        OneSegmentPerComponentExcludingSpines,
        OneSegmentPerComponentIncludingSpines,
        // The names the conversion settings (100) give the modes.
        TraceObject = OneSegmentPerTrace,
        /// <summary>
        /// Aliases are equal values, so ToString may return either name.
        /// </summary>
        Default = OneSegmentPerComponentExcludingSpines,
        CellbodyAndNeuriteWithSpines = OneSegmentPerComponentIncludingSpines
    }
}
