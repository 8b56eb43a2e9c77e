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
            // AddClonedItems is not overridden in this class, so the clone copies only base store
            // values.
            EmChannelMicroManipulatorsMetadata metadata = new EmChannelMicroManipulatorsMetadata();
            AddClonedItems(metadata);
            return metadata;
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { "EmChannelMicroManipulator" };
        }

        #endregion
    }
}
