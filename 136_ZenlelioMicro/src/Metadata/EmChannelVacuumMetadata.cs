/*
 * Stores vacuum metadata purely as inherited key/value entries. It adds a typed Clone that copies
 * through AddClonedItems and the one-element schema path EmChannelVacuum.
 */
namespace Zenlelio.Micro.Metadata
{
    public class EmChannelVacuumMetadata : MetadataStore
    {
        #region Public methods 

        /// <summary>
        /// Clone this entity and all sub-entities.
        /// </summary>
        /// <returns>The copied clone</returns>
        public EmChannelVacuumMetadata Clone()
        {
            EmChannelVacuumMetadata metadata = new EmChannelVacuumMetadata();
            AddClonedItems(metadata);
            return metadata;
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { "EmChannelVacuum" };
        }
        #endregion
    }
}
