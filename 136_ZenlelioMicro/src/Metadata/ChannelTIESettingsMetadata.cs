namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Defines a metadata store object that represents the TIE acquisition settings of a channel.
    /// </summary>
    public class ChannelTIESettingsMetadata : MetadataStore
    {
        #region static keys
        /// <summary>
        /// These key strings are the XML element names, so renaming them breaks existing files.
        /// </summary>
        public static readonly string TIESliceDistanceKey = "SliceDistance";

        public static readonly string TIEContrastTypeKey = "ContrastType";
        #endregion static keys

        #region Properties

        /// <summary>
        /// Gets or sets the slice distance
        /// </summary>
        public double SliceDistance
        {
            // NaN means the slice distance was never stored.
            get { return GetValue(TIESliceDistanceKey, double.NaN); }
            set { SetValue(TIESliceDistanceKey, value); }
        }

        /// <summary>
        /// Gets or sets the contrast type
        /// </summary>
        public string ContrastType
        {
            // An empty string means the contrast type was never stored; it is never null unless
            // null was set.
            get { return GetValue(TIEContrastTypeKey, string.Empty); }
            set { SetValue(TIEContrastTypeKey, value); }
        }
        #endregion Properties

        #region public methods

        /// <summary>
        /// Creates a new MetadataStore object and copies all properties of this object to the new one.
        ///
        /// Invoke <see cref="MetadataStore.BeginChanges"/> before invoking this method to avoid extra
        /// processing cylces.
        /// </summary>
        public new ChannelTIESettingsMetadata Clone()
        {
            var clone = new ChannelTIESettingsMetadata();
            // The base copy carries all values, because this class keeps no fields of its own.
            this.AddClonedItems(clone);

            return clone;
        }
        #endregion public methods

        #region internal methods

        /// <summary>
        /// Gets the default path within the xml storage where this element is stored.
        /// </summary>
        /// <returns>
        /// The parent path used for local storage.
        /// </returns>
        protected override string[] GetSchemaPath()
        {
            // This element name is the XML location of the TIE settings.
            return new[] { "TIESettings" };
        }
        #endregion internal methods
    }
}
