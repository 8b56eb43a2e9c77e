namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Stores the microscope settings of an image.
    /// </summary>
    public class ImageMicroscopeSettingsMetadata : MetadataStore
    {
        /// <summary>
        /// XML element names.
        /// </summary>
        private struct Keys
        {
            /// <summary>
            /// XML element name.
            /// </summary>
            public const string ZoomSettings = "ZoomSettings";
            /// <summary>
            /// XML element name.
            /// </summary>
            public const string EyepieceSettings = "EyepieceSettings";
            /// <summary>
            /// XML element name.
            /// </summary>
            public const string StandardTubeLensSettings = "StandardTubeLensSettings";
        }

        /// <summary>
        /// Backing field for <see cref="ZoomSettings"/>
        /// </summary>
        private MicroscopeZoomSettingsMetadata zoomSettings;
        /// <summary>
        ///  Backing field for <see cref="EyepieceSettings"/>
        /// </summary>
        private MicroscopeEyepieceSettingsMetadata eyepieceSettings;

        /// <summary>
        ///  Backing field for <see cref="StandardTubeLensSettings"/>
        /// </summary>
        private MicroscopeStandardTubeLensSettingsMetadata standardTubeLensSettings;

        /// <summary>
        /// Gets whether ZoomSettings are available
        /// </summary>
        public bool HasZoomSettings => zoomSettings != null;

        /// <summary>
        /// Gets the <see cref="MicroscopeZoomSettingsMetadata"/>. Never <see langword="null"/>.
        /// </summary>
        public MicroscopeZoomSettingsMetadata ZoomSettings => zoomSettings ??= new MicroscopeZoomSettingsMetadata();

        /// <summary>
        /// Gets whether EyepieceSettings are available
        /// </summary>
        public bool HasEyepieceSettings => eyepieceSettings != null;

        /// <summary>
        /// Gets the <see cref="MicroscopeEyepieceSettingsMetadata"/>. Never <see langword="null"/>.
        /// </summary>
        public MicroscopeEyepieceSettingsMetadata EyepieceSettings => eyepieceSettings ??= new MicroscopeEyepieceSettingsMetadata();

        /// <summary>
        /// Gets whether standard tube lens settings are available.
        /// </summary>
        public bool HasStandardTubeLensSettings => standardTubeLensSettings != null;

        /// <summary>
        /// Gets the <see cref="MicroscopeStandardTubeLensSettingsMetadata"/>. Never <see langword="null"/>.
        /// </summary>
        public MicroscopeStandardTubeLensSettingsMetadata StandardTubeLensSettings => standardTubeLensSettings ??= new MicroscopeStandardTubeLensSettingsMetadata();

        /// <summary>
        /// Clones all items with deep copy.
        /// </summary>
        /// <returns>The deep copy of all items.</returns>
        public ImageMicroscopeSettingsMetadata Clone()
        {
            var ret = new ImageMicroscopeSettingsMetadata();
            AddClonedItems(ret);
            return ret;
        }

        /// <summary>
        /// Clears all information held.
        /// </summary>
        protected override void ClearCore()
        {
            base.ClearCore();

            // The fields are set to null rather than cleared, so the Has flags report false and
            // the next save removes the elements.
            zoomSettings = null;
            eyepieceSettings = null;
            standardTubeLensSettings = null;
        }

        /// <summary>
        /// Clones all items with deep copy and plugs it into the provided <paramref name="store"/>.
        /// </summary>
        /// <param name="store">The <see cref="MetadataStore"/> in which all items should be plugged in.</param>
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            // Any other store type receives only the base items.
            if (store is not ImageMicroscopeSettingsMetadata targetStore)
            {
                return;
            }

            // Absent children stay absent in the copy, so the copy's Has flags match the source.
            if (zoomSettings != null)
            {
                targetStore.zoomSettings = zoomSettings.Clone();
            }

            if (eyepieceSettings != null)
            {
                targetStore.eyepieceSettings = eyepieceSettings.Clone();
            }

            if (standardTubeLensSettings != null)
            {
                targetStore.standardTubeLensSettings = standardTubeLensSettings.Clone();
            }
        }

        /// <summary>
        /// Loads a single element stored in <paramref name="st1" /> and plugs it into the 
        /// concrete metadata type.
        /// This does not handle child elements, but only direct child metadata store elements.
        /// </summary>
        /// <param name="st1">The element that should be processed.</param>
        /// <returns><see langword="true"/>, if the element has been processed correctly, <see langword="false"/> otherwise.</returns>
        protected override bool LoadSingleElement(IXStorage st1)
        {
            // The base claims generic value elements first. Only names it does not handle reach
            // the switch.
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            var success = true;

            switch (st1.Name)
            {
                case Keys.ZoomSettings:
                    // Loading through the property creates the child, so HasZoomSettings is true
                    // after this element is read.
                    st1.LoadElementData(ZoomSettings);
                    break;
                case Keys.EyepieceSettings:
                    st1.LoadElementData(EyepieceSettings);
                    break;
                case Keys.StandardTubeLensSettings:
                    st1.LoadElementData(StandardTubeLensSettings);
                    break;
                default:
                    // Returning false reports the element as unknown to the caller.
                    success = false;
                    break;
            }

            return success;
        }

        /// <summary>
        /// Persists the settings to a XML store.
        /// </summary>
        /// <param name="st">The <see cref="IXStorage"/> store.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // The fields are used instead of the properties, so saving creates no empty children.
            // A null child removes any existing element of that name.
            st.SaveElementDataOrRemoveElement(Keys.ZoomSettings, zoomSettings);
            st.SaveElementDataOrRemoveElement(Keys.EyepieceSettings, eyepieceSettings);
            st.SaveElementDataOrRemoveElement(Keys.StandardTubeLensSettings, standardTubeLensSettings);
        }

        /// <summary>
        /// Provides the path to get to the target node.
        /// </summary>
        protected override string[] GetSchemaPath() { return new[] { "ImageMicroscopeSettings"}; }
    }
}
