/*
 * Stores one micro manipulator's metadata purely as inherited key/value entries. It adds a typed
 * Clone built on AddClonedItems and declares EmChannelMicroManipulator as its schema path.
 */
namespace Zenlelio.Micro.Metadata
{
    public class EmChannelMicroManipulatorMetadata : MetadataStore
    {
        #region Public methods 

        /// <summary>
        /// Clone this entity and all sub-entities.
        /// </summary>
        /// <returns>The copied clone</returns>
        public EmChannelMicroManipulatorMetadata Clone()
        {
            EmChannelMicroManipulatorMetadata metadata = new EmChannelMicroManipulatorMetadata();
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
