namespace calnera.browser.image
{
    /// <summary>
    /// Which object storage of a document an operation uses: the document's own objects or those
    /// of its analysis.
    /// </summary>
    public enum DocumentStorageType
    {
        Objects,
        Analysis,
        ObjectStore = Objects,
        ObjectStoreAnalysis = Analysis,
        AnalysisDocument = Analysis,
        AnalysisStorage = Analysis,
        AnalysisStore = Analysis,
        SpatialStore = Objects
    }
}
