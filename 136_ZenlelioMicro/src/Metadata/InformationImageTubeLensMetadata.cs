namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Contains the tube lens metadata for image documents and <c>IConnectionVault</c>s.
    /// </summary>
    public class InformationImageTubeLensMetadata
    {
        /// <summary>
        /// Stores the tube lens reference.
        /// </summary>
        private ObjectReference tubeLensRef;

        /// <summary>
        /// A reference with a null or empty Id counts as absent.
        /// </summary>
        public bool HasTubeLensRef => tubeLensRef != null && !string.IsNullOrEmpty(tubeLensRef.Id);

        /// <summary>
        /// Gets or sets the tube lens reference. <see cref="ObjectReference"/>
        /// </summary>
        public ObjectReference TubeLensRef
        {
            get
            {
                if (tubeLensRef == null)
                {
                    // The getter creates an empty reference, so HasTubeLensRef stays false until
                    // an Id is set.
                    tubeLensRef = new ObjectReference();
                }

                return tubeLensRef;
            }
            set => tubeLensRef = value;
        }

        /// <summary>
        /// Gets the tube lens metadata for a specific <see cref="TubeLensRef"/>.
        /// </summary>
        /// <param name="instrumentMetadata">The list containing the collection of the tube lenses.</param>
        /// <returns>The tube lens information.</returns>
        public InstrumentTubeLensMetadata GetTubeLens(InstrumentMetadata instrumentMetadata)
        {
            if (HasTubeLensRef)
            {
                // Returns null when there is no reference, no instrument metadata, or the
                // instrument has no tube lenses.
                string tubeLensId = tubeLensRef.Id;
                if (instrumentMetadata?.HasTubeLenses == true)
                {
                    return instrumentMetadata.TubeLenses.Find(tubeLensId);
                }
            }

            return null;
        }

        /// <summary>
        /// Makes a deep copy of this item.
        /// </summary>
        /// <returns>The duplicate of this item.</returns>
        public InformationImageTubeLensMetadata Clone()
        {
            var ret = new InformationImageTubeLensMetadata();

            if (this.tubeLensRef is not null)
            {
                // A null reference stays null in the copy.
                ret.tubeLensRef = this.tubeLensRef.Clone();

            }
            return ret;
        }

    }
}
