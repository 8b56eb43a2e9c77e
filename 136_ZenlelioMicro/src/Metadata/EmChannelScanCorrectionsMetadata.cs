/*
 * Stores scan correction metadata purely as inherited key/value entries. It adds a typed Clone
 * that copies through AddClonedItems and a one-element schema path, EmChannelScanCorrections.
 */
namespace Zenlelio.Micro.Metadata
{
    public class EmChannelScanCorrectionsMetadata : MetadataStore
    {
        #region Public methods 

        /// <summary>
        /// Clone this entity and all sub-entities.
        /// </summary>
        /// <returns>The copied clone</returns>
        public EmChannelScanCorrectionsMetadata Clone()
        {
            EmChannelScanCorrectionsMetadata metadata = new EmChannelScanCorrectionsMetadata();
            AddClonedItems(metadata);
            return metadata;
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { "EmChannelScanCorrections" };
        }
        #endregion
    }
}
