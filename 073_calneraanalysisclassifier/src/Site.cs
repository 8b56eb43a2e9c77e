using calnera.analysis.core;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.objectstore;

namespace calnera.analysis.classifier
{
    /// <summary>
    /// The host's document services the object classification publisher uses: the document's
    /// object store (through the analysis site) and the batching of its object change events.
    /// </summary>
    internal static class Site
    {
        public static IObjectStoreFactory GetObjectStoreFactory(IDocument document, bool useAnalysis)
        {
            return AnalysisCore.Site.GetObjectStoreFactory(document, useAnalysis);
        }

        public static void BeginObjectUpdate(IDocument document, bool useAnalysis)
        {
            (document as Document)?.BeginObjectUpdate(useAnalysis);
        }

        public static void EndObjectUpdate(IDocument document, bool useAnalysis)
        {
            (document as Document)?.EndObjectUpdate(useAnalysis);
        }
    }
}
