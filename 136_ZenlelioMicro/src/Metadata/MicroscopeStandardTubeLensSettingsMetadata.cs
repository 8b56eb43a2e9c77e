namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// <see cref="IXPersistable"/> class to store tube lens related metadata.
    /// </summary>
    public class MicroscopeStandardTubeLensSettingsMetadata : MetadataStore
    {
        /// <summary>
        /// Taken from MTBL_US-400-0903-1000.pdf
        /// </summary>
        private const double DefaultStandardTubeLensFocalDistance = 164.5;

        /// <summary>
        /// XML element names.
        /// </summary>
        private struct Keys
        {
            /// <summary>
            /// XML element name.
            /// </summary>
            public const string FocalLength = "FocalLength";
        }

        /// <summary>
        /// Provides access to the tube lens focal length.
        /// </summary>
        public double FocalLength
        {
            // Returns 164.5 when no focal length is stored, so reading never yields NaN, unlike
            // the other settings.
            get => GetValue(Keys.FocalLength, DefaultStandardTubeLensFocalDistance);
            set => SetValue(Keys.FocalLength, value);
        }

        /// <summary>
        /// Clones all items with deep copy.
        /// </summary>
        /// <returns>The deep copy of all items.</returns>
        public MicroscopeStandardTubeLensSettingsMetadata Clone()
        {
            var ret = new MicroscopeStandardTubeLensSettingsMetadata();
            AddClonedItems(ret);
            return ret;
        }

        /// <summary>
        /// Provides the path to get to the target node.
        /// </summary>
        protected override string[] GetSchemaPath() { return new[] { "MicroscopeStandardTubeLensSettings" }; }
    }
}
