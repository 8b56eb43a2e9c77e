using System.Runtime.Serialization;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Stores the saved viewer related settings (e.g. per-viewer information  pane configuration) of a document.
    /// </summary>
    public class InformationViewerSettingsMetadata
        : MetadataStore
    {
        /// <summary>
        /// The key for the viewer settings in the viewer settings metadata.
        /// </summary>
        public const string SmlmViewerSettingsMetadataKey = "SmlmViewerSettings";

        /// <summary>
        /// The key for the <see cref="VivaTomeSettingsMetadata"/>
        /// </summary>
        private const string VivaTomeViewerSettingsKey = "VivaTomeSettings";

        /// <summary>
        /// The key for the <see cref="DynamicsProfilerViewerSettingsMetadata"/>
        /// </summary>
        private const string DynamicsProfilerViewerSettingsKey = "DynamicsProfilerViewerSettings";

        /// <summary>
        /// The backing field for <see cref="VivaTomeSettings"/>
        /// </summary>
        private VivaTomeSettingsMetadata vivaTomeSettings;

        /// <summary>
        /// Backing field for DynamicsProfilerViewerSettings. It stays null until the property is
        /// read or set, or until a matching element is loaded.
        /// </summary>
        private DynamicsProfilerViewerSettingsMetadata dynamicsProfilerViewerSettings;

        /// <summary>
        /// The backing field for <see cref="SmlmViewerSettings"/>
        /// </summary>
        private SmlmViewerSettingsMetadata smlmViewerSettings;

        /// <summary>
        /// Gets whether <see cref="VivaTomeSettings"/> are available.
        /// </summary>
        [IgnoreDataMember]
        public bool HasVivaTomeSettings => vivaTomeSettings != null;

        /// <summary>
        /// Gets or sets the zViewModel related settings. Lazy initialized.
        /// </summary>
        public VivaTomeSettingsMetadata VivaTomeSettings
        {
            // Reading this property creates an empty instance, so HasVivaTomeSettings turns true
            // after any read. Check HasVivaTomeSettings first when you only need to know whether
            // settings exist.
            get => vivaTomeSettings ?? (vivaTomeSettings = new VivaTomeSettingsMetadata());
            set => vivaTomeSettings = value;
        }

        /// <summary>
        /// Gets whether <see cref="DynamicsProfilerViewerSettings"/> are available.
        /// </summary>
        [IgnoreDataMember]
        public bool HasDynamicsProfilerViewerSettings => dynamicsProfilerViewerSettings != null;

        /// <summary>
        /// Gets or sets the dynamicsProfilerViewModel related settings. Lazy initialized.
        /// </summary>
        public DynamicsProfilerViewerSettingsMetadata DynamicsProfilerViewerSettings
        {
            // Reading this property creates an empty instance, so
            // HasDynamicsProfilerViewerSettings turns true after any read. Use the Has check to
            // test for presence.
            get => dynamicsProfilerViewerSettings ?? (dynamicsProfilerViewerSettings = new DynamicsProfilerViewerSettingsMetadata());
            set => dynamicsProfilerViewerSettings = value;
        }

        /// <summary>
        /// Gets whether <see cref="SmlmViewerSettings"/> are available.
        /// </summary>
        [IgnoreDataMember]
        public bool HasSmlmViewerSettings => smlmViewerSettings != null;

        /// <summary>
        /// Gets or sets the SMLM viewer related settings. Lazy initialized.
        /// </summary>
        public SmlmViewerSettingsMetadata SmlmViewerSettings
        {
            // Reading this property creates an empty instance, so HasSmlmViewerSettings turns true
            // after any read.
            get => smlmViewerSettings ?? (smlmViewerSettings = new SmlmViewerSettingsMetadata());
            set => smlmViewerSettings = value;
        }


        /// <summary>
        /// Clones all items with deep copy.
        /// </summary>
        /// <returns>The deep copy of all items.</returns>
        public InformationViewerSettingsMetadata Clone()
        {
            var ret = new InformationViewerSettingsMetadata();
            AddClonedItems(ret);
            return ret;
        }

        /// <summary>
        /// Clones all items with deep copy and plugs it into the provided <paramref name="store"/>.
        /// </summary>
        /// <param name="store">The <see cref="MetadataStore"/> in which all items should be plugged in.</param>
        protected override void AddClonedItems(MetadataStore store)
        {
            // The base copies the generic stored values first. The child settings are then cloned
            // so the copy shares no child object with this store.
            base.AddClonedItems(store);
            var targetStore = (InformationViewerSettingsMetadata)store;
            // A null child stays null in the copy, so its Has flag matches the source.
            targetStore.vivaTomeSettings = vivaTomeSettings?.Clone();
            targetStore.dynamicsProfilerViewerSettings = (DynamicsProfilerViewerSettingsMetadata)dynamicsProfilerViewerSettings?.Clone();
            targetStore.smlmViewerSettings = smlmViewerSettings?.GetClone();
        }

        /// <summary>
        /// Loads a single element stored in <paramref name="st1"/> and plugs it into the concrete metadata type.
        /// This does not handle child elements, but only direct child metadata store elements.
        /// </summary>
        /// <param name="st1">The element that should be processed.</param>
        /// <returns>True, if the element has been processed correctly, false otherwise.</returns>
        protected override bool LoadSingleElement(IXStorage st1)
        {
            // The base claims generic value elements. Only names it does not handle reach the
            // switch below.
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            var success = true;

            switch (st1.Name)
            {
                case VivaTomeViewerSettingsKey:
                    // Loading goes through the property, which creates the child on demand, so a
                    // present element makes HasVivaTomeSettings true.
                    st1.LoadElementData(VivaTomeSettings);
                    break;
                case DynamicsProfilerViewerSettingsKey:
                    st1.LoadElementData(DynamicsProfilerViewerSettings);
                    break;
                case SmlmViewerSettingsMetadataKey:
                    // The SMLM settings are replaced by the object the persister returns rather
                    // than filled in place.
                    SmlmViewerSettings = SmlmViewerSettingsMetadataXmlPersister.LoadFromXml(st1);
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
            // The fields are read instead of the properties, so saving never creates empty child
            // stores. A null field removes any existing element.
            st.SaveElementDataOrRemoveElement(VivaTomeViewerSettingsKey, vivaTomeSettings);
            st.SaveElementDataOrRemoveElement(DynamicsProfilerViewerSettingsKey, dynamicsProfilerViewerSettings);
            // The SMLM settings are written through their own persister, matching the load path.
            SmlmViewerSettingsMetadataXmlPersister.SaveToXml(st, smlmViewerSettings);
        }

        /// <summary>
        /// Provides the path to get to the target node.
        /// </summary>
        protected override string[] GetSchemaPath() { return new[] { "ViewerSettings" }; }
    }
}
