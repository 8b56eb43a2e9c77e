namespace calnera.objectstore.sqlite.database
{
    /// <summary>
    /// Utility class for current vertion and build information of this dll file
    /// </summary>
    internal struct AppInfo
    {
        /// <summary>
        /// Holds a name with a three-part version split into major, minor and patch.
        /// </summary>
        public string Name;
        public int majorVersion;
        public int minorVersion;
        public int patchVersion;
    }
}
