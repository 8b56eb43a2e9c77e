namespace calnera.analysis.tracing.spineTracer
{
    public enum SpineTracingMethods
    {
        /// <summary>
        /// The order of these values is their numeric value.
        /// </summary>
        AIAssisted,
        UseSpineSegments,
        UseProbabilityMap,
        // The names the spine tracer settings (100) give the methods.
        AiAssisted = AIAssisted,
        UseSpineObject = UseSpineSegments
    }
}
