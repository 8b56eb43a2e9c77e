namespace calnera.analysis.tracing.traceToSegment
{
    /// <summary>
    /// Selects how traced structures become segmented objects.
    /// </summary>
    public enum ConversionModes
    {
        OneSegmentPerTrace,
        /// <summary>
        /// Side branches are left out of each connected part's object.
        /// </summary>
        OneSegmentPerComponentExcludingSpines,
        OneSegmentPerComponentIncludingSpines
    }
}
