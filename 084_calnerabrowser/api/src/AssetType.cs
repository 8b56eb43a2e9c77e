namespace calnera.browser.galratra
{
    /// <summary>
    /// What a hub transfer is about. The callers name the same kind in several ways (the web page's
    /// words and the menu's), so each kind carries its other names as aliases of one value.
    /// </summary>
    public enum AssetType
    {
        /// <summary>An image data set.</summary>
        Image = 0,
        Picture = Image, Dataset = Image,

        Pipeline = 1,

        /// <summary>A finished analysis job: its image, pipeline and objects.</summary>
        Analysis = 2,
        AnalysisJob = Analysis, AnalysisRun = Analysis,

        /// <summary>The objects an analysis job produced, on their own.</summary>
        Objects = 3,
        ObjectsOnly = Objects, AnalysisObject = Objects, Result = Objects,

        /// <summary>The metadata file that goes with an image.</summary>
        PersistenceFile = 4,

        AIAModel = 5,
    }
}
