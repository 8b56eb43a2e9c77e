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
        Raw = -1, NONE = Raw, ExternDocument = -2, IN_RAM = Analysis, SDB = Analysis, ON_DISK = Objects, TrackingDocument = Objects, Lookup = Objects, // the names of the object table (109); Raw: neither store
        SpatialStore = Objects,
        LocalStorage = Objects, Local = Objects, Primary = Objects, None = Raw, // the names of the copy job (039) and the track editor (077): the document's own store; None: neither store
        FastBinary = 2 // the store an object export asks its features to be loaded for (109); no document is kept in it
    }
}
