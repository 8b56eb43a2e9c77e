// using calnera.analysis.operations.imageProcessing; // a namespace this code base lacks; nothing of it is used
using calnera.analysis.tracing.neuronTracer;
using calnera.analysis.tracing.spineTracer;
using calnera.analysis.tracing.traceToSegment;
using calnera.browser.runtime;


namespace calnera.analysis.operations.tracing
{
    /// <summary>
    /// Plugin entry that acts as its own analysis extension provider and registers the tracing
    /// operations.
    /// </summary>
    [PluginFeature(42)]
    [PluginFeature(36)]
    public class Plugin : IPlugin, AnalysisExtensionProvider
    {
        #region AnalysisExtensionProvider Members

        /// <summary>
        /// Returns this plugin for every extension point id, whatever the id.
        /// </summary>
        public object getExtensionObject(string extensionPointId)
        {
            return this;
        }

        /// <summary>
        /// Registers the four operation types as types; no instances are created here, and the
        /// registry decides when they are built.
        /// </summary>
        public void RegisterAnalysisExtensions(AnalysisExtensionRegistry registry)
        {
            registry.RegisterOperation(typeof(TracingSegmenter));
            registry.RegisterOperation(typeof(TracingOperation));
            registry.RegisterOperation(typeof(SpineTracer));
            registry.RegisterOperation(typeof(TraceToSegmentOperation));
        }

        #endregion
    }
    
}
