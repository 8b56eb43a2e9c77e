namespace calnera.analysis.tracing.spineTracer
{
    public enum SpineTracingMethods
    {
        /// <summary>
        /// The order of these values is their numeric value.
        /// </summary>
        AIAssisted,
        UseSpineSegments,
        UseProbabilityMap
    }
}
