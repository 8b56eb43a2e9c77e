/*
 * Describes a single EM scan. Its scalar settings are stored as inherited key/value entries, and
 * an optional reference to a scan component is held in a private field. The reference is created
 * on first read and counts as present only when it carries a non-empty Id. Cloning, saving and
 * loading call the base class first and then handle the reference, which is stored under its own
 * element.
 */
namespace Zenlelio.Micro.Metadata
{
    public class EmChannelScanMetadata : MetadataStore
    {
        #region Private fields

        /// <summary>
        /// Stays null until the reference is read, assigned or loaded. AddClonedItems clones it
        /// whenever it is non-null, even if its Id is empty.
        /// </summary>
        private ObjectReference scanComponentRef = null;

        #endregion


        #region Public properties

        public ObjectReference ScanComponentRef
        {
            get
            {
                if (scanComponentRef == null)
                    scanComponentRef = new ObjectReference();
                return scanComponentRef;
            }
            set
            {
                scanComponentRef = value;
            }
        }

        public bool HasScanComponentRef
        {
            get
            {
                // A reference that was created by the getter but never given an Id does not count,
                // so a null or empty Id gives false.
                return (scanComponentRef != null) && !string.IsNullOrEmpty(scanComponentRef.Id);
            }
        }

        public string ScanType
        {
            get
            {
                return GetValue(Keys.ScanType, string.Empty);
            }
            set
            {
                SetValue(Keys.ScanType, value);
            }
        }

        public double DwellTime
        {
            get
            {
                return GetValue(Keys.DwellTime, double.NaN);
            }
            set
            {
                SetValue(Keys.DwellTime, value);
            }
        }

        public long LineAverages
        {
            get
            {
                // The repeat counts fall back to 1 rather than 0, so an unset count reads as 1.
                return GetValue(Keys.LineAverages, 1);
            }
            set
            {
                SetValue(Keys.LineAverages, value);
            }
        }

        public long Interlacing
        {
            get
            {
                return GetValue(Keys.Interlacing, 1);
            }
            set
            {
                SetValue(Keys.Interlacing, value);
            }
        }
        
        public long FrameRepeats
        {
            get
            {
                return GetValue(Keys.FrameRepeats, 1);
            }
            set
            {
                SetValue(Keys.FrameRepeats, value);
            }
        }

        /// <summary>
        /// Kept as a string rather than a number, with an empty string as its default.
        /// </summary>
        public string EstimatedFrameTime
        {
            get
            {
                return GetValue(Keys.EstimatedFrameTime, string.Empty);
            }
            set
            {
                SetValue(Keys.EstimatedFrameTime, value);
            }
        }
        #endregion


        #region Public methods 

        /// <summary>
        /// Clone this entity and all sub-entities.
        /// </summary>
        /// <returns>The copied clone</returns>
        public EmChannelScanMetadata Clone()
        {
            EmChannelScanMetadata metadata = new EmChannelScanMetadata();
            AddClonedItems(metadata);
            return metadata;
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { "EmChannelScan" };
        }


        /// <summary>
        /// Add all clones of sub items to the specified store
        /// (this inoke will be overriden by derived classes, the base function will be called first).
        /// </summary>
        /// <param name="store"></param>
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            EmChannelScanMetadata t = store as EmChannelScanMetadata;
            if (t != null)
            {
                if (scanComponentRef != null)
                    t.scanComponentRef = scanComponentRef.Clone();
            }
        }

        /// <summary>
        /// Stores all internal member data to the specified store (normally a XML node)
        /// </summary>
        /// <param name="st">Node to store data to</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // No Has flag is passed here. The field itself, which may be null, is handed to the
            // storage call.
            st.SaveElementDataOrRemoveElement(Keys.ScanComponentRef, scanComponentRef);
        }

        /// <summary>
        /// Restores the member data from the specified XML node.
        /// </summary>
        /// <param name="st">The node to load from</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // The reference element is optional. It is loaded only if present, and loading creates
            // the reference through the property.
            IXStorage store = st.GetElement(Keys.ScanComponentRef);
            if (store != null)
                store.LoadElementData(ScanComponentRef);
        }
        #endregion
    }
}
