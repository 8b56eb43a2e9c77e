/*
 * Holds the per-channel Airy scan settings as key/value entries in the inherited metadata store,
 * along with an optional nested fast Airy scan settings object kept in a private field. The scalar
 * properties read and write through GetValue and SetValue, with NaN or an empty string as the
 * default. The nested object is created on first access, and HasFastAiryScanSettings reports
 * whether it exists. Cloning, clearing, saving and loading each call the base implementation first
 * and then handle the nested object, so the inherited entries and the nested settings travel
 * together. On load, LoadSingleElement sends a child node named FastAiryScanSettings into the
 * nested object.
 */
namespace Zenlelio.Micro.Metadata
{
    public class ChannelAiryScanSettingsMetadata : MetadataStore
    {
        /// <summary>
        /// Element names private to this class. This nested Keys hides the shared Keys type, so the
        /// shared keys below are written as Metadata.Keys.
        /// </summary>
        private static class Keys
        {
            public const string FastAiryScanSettings = "FastAiryScanSettings";
        }

        #region Private Fields
        /// <summary>
        /// Stays null until FastAiryScanSettings is first read or a matching node is loaded.
        /// HasFastAiryScanSettings reports exactly this null state.
        /// </summary>
        private FastAiryScanSettingsMetadata fastAiryScanSettings;
        #endregion
        #region Public Properties
        public string AiryScanMode
        {
            get
            {
                return GetValue(Metadata.Keys.Mode, string.Empty);
            }
            set
            {
                SetValue(Metadata.Keys.Mode, value);
            }
        }

        public double ScanMagnification
        {
            get
            {
                return GetValue(Metadata.Keys.Magnification, double.NaN);
            }
            set
            {
                SetValue(Metadata.Keys.Magnification, value);
            }
        }

        public double TransformationXX
        {
            get
            {
                return GetValue(Metadata.Keys.TransformationXX, double.NaN);
            }
            set
            {
                SetValue(Metadata.Keys.TransformationXX, value);
            }
        }

        public double TransformationXY
        {
            get
            {
                return GetValue(Metadata.Keys.TransformationXY, double.NaN);
            }
            set
            {
                SetValue(Metadata.Keys.TransformationXY, value);
            }
        }

        public double TransformationYX
        {
            get
            {
                return GetValue(Metadata.Keys.TransformationYX, double.NaN);
            }
            set
            {
                SetValue(Metadata.Keys.TransformationYX, value);
            }
        }

        public double TransformationYY
        {
            get
            {
                return GetValue(Metadata.Keys.TransformationYY, double.NaN);
            }
            set
            {
                SetValue(Metadata.Keys.TransformationYY, value);
            }
        }

        public double VirtualPinHoleSize
        {
            get
            {
                return GetValue(Metadata.Keys.VirtualPinholeSize, double.NaN);
            }
            set
            {
                SetValue(Metadata.Keys.VirtualPinholeSize, value);
            }
        }
        /// <summary>
        /// There is no setter, and the getter creates an empty instance on first read. Just reading
        /// this property therefore makes HasFastAiryScanSettings true, and the nested element is
        /// then written on the next save.
        /// </summary>
        public FastAiryScanSettingsMetadata FastAiryScanSettings
        {
            get
            {
                if (fastAiryScanSettings == null)
                {
                    fastAiryScanSettings = new FastAiryScanSettingsMetadata();
                }
                return fastAiryScanSettings;
            }
        }
        public bool HasFastAiryScanSettings
        {
            get
            {
                return fastAiryScanSettings != null;
            }
        }
        #endregion
        #region Public Methods
        public ChannelAiryScanSettingsMetadata Clone()
        {
            // Starts from an empty instance and lets the AddClonedItems chain copy the base
            // entries and a clone of the nested settings.
            ChannelAiryScanSettingsMetadata metadata = new ChannelAiryScanSettingsMetadata();
            AddClonedItems(metadata);
            return metadata;
        }
        #endregion
        #region Protected Methods
        /// <summary>
        /// Removes all sub-entites from this instance (FeatureComponents->RemoveAll)
        /// </summary>
        protected override void ClearCore()
        {
            base.ClearCore();
            // Dropping the field sets HasFastAiryScanSettings back to false, so a later save
            // treats the nested element as absent.
            fastAiryScanSettings = null;
        }

        /// <summary>
        /// Add all clones of sub items to the specified store
        /// (this inoke will be overriden by derived classes, the base function will be called first).
        /// </summary>
        /// <param name="store"></param>
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            // Clone passes a new instance of this class here. The nested object is cloned only
            // when it exists, so the copy's HasFastAiryScanSettings matches this instance.
            var target = store as ChannelAiryScanSettingsMetadata;
            if (fastAiryScanSettings != null)
                target.fastAiryScanSettings = fastAiryScanSettings.Clone();
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // HasFastAiryScanSettings is the condition that decides whether the nested element is
            // written or removed.
            st.SaveElementDataOrRemoveElement(Keys.FastAiryScanSettings, fastAiryScanSettings, HasFastAiryScanSettings);
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // After the base load, each scalar is read from the node and written through its
            // setter. An element missing from the node is therefore stored with the default given
            // in the call.
            AiryScanMode = st.GetElementValue(Metadata.Keys.Mode, string.Empty);
            ScanMagnification = st.GetElementValue(Metadata.Keys.Magnification, double.NaN);
            TransformationXX = st.GetElementValue(Metadata.Keys.TransformationXX, double.NaN);
            TransformationXY = st.GetElementValue(Metadata.Keys.TransformationXY, double.NaN);
            TransformationYX = st.GetElementValue(Metadata.Keys.TransformationYX, double.NaN);
            TransformationYY = st.GetElementValue(Metadata.Keys.TransformationYY, double.NaN);
            VirtualPinHoleSize = st.GetElementValue(Metadata.Keys.VirtualPinholeSize, double.NaN);
        }

        /// <summary>
        /// Load a single sub node in this entity.
        /// </summary>
        /// <param name="st1">The storage node to load data from (this may have child nodes and sub nodes).</param>
        /// <returns>True, if the node has been accepted, else false.</returns>
        protected override bool LoadSingleElement(IXStorage st1)
        {
            // The base class gets the first chance at every node, and only the nodes it rejects
            // reach the switch below.
            if (base.LoadSingleElement(st1))
                return true;

            bool addNode = true; // Mark the node as supported NodeName that needs to be loaded 
            switch (st1.Name)
            {
                case Keys.FastAiryScanSettings:
                    // Loading goes through the property, which creates the nested object if
                    // needed, so loading this node makes HasFastAiryScanSettings true.
                    st1.LoadElementData(FastAiryScanSettings);
                    break;
                default: 
                    // Any other name returns false to tell the caller that the node was not taken.
                    addNode = false; 
                    break;
            }
            return addNode;
        }
        #endregion
    }
}
