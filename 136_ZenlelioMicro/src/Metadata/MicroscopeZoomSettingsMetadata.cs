namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// <see cref="IXPersistable"/> class to store zoom related metadata.
    /// </summary>
    public class MicroscopeZoomSettingsMetadata : MetadataStore
    {
        /// <summary>
        /// Provides access to the zoom magnification of the microscope.
        /// </summary>
        public double Magnification
        {
            // NaN means the value was not recorded.
            get => GetValue("Magnification", double.NaN);
            set => SetValue("Magnification", value);
        }

        /// <summary>
        /// Clones all items with deep copy.
        /// </summary>
        /// <returns>The deep copy of all items.</returns>
        public MicroscopeZoomSettingsMetadata Clone()
        {
            var ret = new MicroscopeZoomSettingsMetadata();
            AddClonedItems(ret);
            return ret;
        }

        /// <summary>
        /// Provides the path to get to the target node.
        /// </summary>
        protected override string[] GetSchemaPath() { return new[] { "MicroscopeZoomSettings"}; }
    }
}
