// using calnera.analysis.operation;
using calnera.ipl;
using calnera.analysis.classifier.model;


namespace calnera.analysis.classifier.operation
{
    /// <summary>
    /// The two string identifiers for the Ilastik operations, one under the filter namespace and
    /// one under the segmentation namespace.
    /// </summary>
    public static class ClassifierOperationIds
    {
        public const string ILASTIK_FILTER_ID = "calnera.analysis.filter.Ilastik";
        public const string ILASTIK_ID = "calnera.analysis.segmentation.Ilastik";
    }
}
