namespace calnera.analysis.classifier.operation
{
    /// <summary>
    /// Ids of all operations that use the Ilastik Pixel Classifier Machine Framework
    /// </summary>
    public static class ClassifierOperationIds
    {
        /// <summary>
        /// Operation Id of the real time classifier
        /// </summary>
        public const string ILASTIK_FILTER_ID = "calnera.analysis.filter.Ilastik";

        /// <summary>
        /// Operation Id of the segmentation classifier
        /// </summary>
        public const string ILASTIK_ID = "calnera.analysis.segmentation.Ilastik";
    }
}
