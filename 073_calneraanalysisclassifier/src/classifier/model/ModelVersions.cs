namespace calnera.analysis.classifier.classifier.model
{
    /// <summary>
    /// Known classifier model versions. Only increment if a breaking data model change is done
    /// </summary>
    public static class ModelVersions
    {
        /// <summary>
        /// The version where model version was still not used/ was introduced
        /// </summary>
        public const  string Initial = null;

        /// <summary>
        /// 'interim' version in between
        /// </summary>
        public const  string Version2_0 = "2.0";

        /// <summary>
        /// The latest version
        /// </summary>
        public const string Latest = Version2_0;
    }
}
