namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// <see cref="IXPersistable"/> class to store eyepiece related metadata.
    /// </summary>
    public class MicroscopeEyepieceSettingsMetadata : MetadataStore
    {
        /// <summary>
        /// Provides access to the total magnification of the eyepieces.
        /// </summary>
        public double TotalMagnification
        {
            // NaN means the value was not recorded.
            get => GetValue("TotalMagnification", double.NaN);
            set => SetValue("TotalMagnification", value);
        }

        /// <summary>
        /// Clones all items with deep copy.
        /// </summary>
        /// <returns>The deep copy of all items.</returns>
        public MicroscopeEyepieceSettingsMetadata Clone()
        {
            var ret = new MicroscopeEyepieceSettingsMetadata();
            AddClonedItems(ret);
            return ret;
        }

        /// <summary>
        /// Provides the path to get to the target node.
        /// </summary>
        protected override string[] GetSchemaPath() { return new[] { "MicroscopeEyepieceSettings"}; }
    }
}
