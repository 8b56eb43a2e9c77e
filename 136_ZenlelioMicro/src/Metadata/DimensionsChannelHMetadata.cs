
namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// <para>Rotation phase steps for PolScope acquisition of CZI metadata. It is attached under /ImageDocument/Metadata/Experiment/ExperimentBlocks/AcquisitionBlock/SubDimensionSetups/RegionsSetup/Dimensions/H.</para>
    /// </summary>
    public class DimensionsChannelHMetadata : DimensionsHMetadata
    {
        #region Private Fields
        /// <summary>
        /// This field hides the base class field of the same name and is separate from it; only
        /// AddClonedItems reads it, and it is never loaded or saved here.
        /// </summary>
        private PositionDefinition? positions;
        #endregion Private Fields

        #region Public Methods
        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>Return a clone of this instance.</returns>
        public new DimensionsChannelHMetadata Clone()
        {
            // The 'new' Clone hides the base Clone, so the result depends on the static type of
            // the variable it is called through.
            DimensionsChannelHMetadata store = new();
            this.AddClonedItems(store);

            return store;
        }

        /// <summary>
        /// Adds a clone of the items to the specified store instance.
        /// </summary>
        /// <param name="store">The clone instance.</param>
        protected override void AddClonedItems(MetadataStore store)
        {
            // The base clones its own positions field before this type's field is copied.
            base.AddClonedItems(store);

            if (store is DimensionsChannelHMetadata clone)
            {
                if (this.positions != null)
                {
                    clone.positions = this.positions.Clone();
                }
            }
        }
        #endregion Public Methods

        #region Public implicitly Overrides
        /// <summary>
        /// Gets the schema path.
        /// </summary>
        /// <returns>The schema path.</returns>
        protected override string[] GetSchemaPath()
        {
            // Replaces the base path so this store is read and written under a "Phase" element
            // rather than Dimensions/H.
            return ["Phase"];
        }
        #endregion Public implicitly Overrides
    }
}
