namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Wraps at most one micro-manipulator entry.
    /// </summary>
    public class EmChannelMicroManipulatorsMetadata : MetadataStore
    {
        #region Private fields

        private EmChannelMicroManipulatorMetadata emChannelMicroManipulator = null;

        #endregion

        #region Public properties
        /// <summary>
        /// Unlike the blocks in EmChannelMetadata, this getter does not create a value and may
        /// return null.
        /// </summary>
        public EmChannelMicroManipulatorMetadata EmChannelMicroManipulator
        {
            get
            {
                return emChannelMicroManipulator;
            }
            set
            {
                emChannelMicroManipulator = value;
            }
        }
        #endregion
        #region Public methods 

        /// <summary>
        /// Clone this entity and all sub-entities.
        /// </summary>
        /// <returns>The copied clone</returns>
        public EmChannelMicroManipulatorsMetadata Clone()
        {
            // AddClonedItems copies the base store values and clones the entry.
            EmChannelMicroManipulatorsMetadata metadata = new EmChannelMicroManipulatorsMetadata();
            AddClonedItems(metadata);
            return metadata;
        }

        /// <summary>
        /// Add all clones of sub items to the specified store.
        /// </summary>
        /// <param name="store"></param>
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            EmChannelMicroManipulatorsMetadata t = store as EmChannelMicroManipulatorsMetadata;
            if (t != null && emChannelMicroManipulator != null)
                t.emChannelMicroManipulator = emChannelMicroManipulator.Clone();
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { "EmChannelMicroManipulator" };
        }

        #endregion
    }
}
