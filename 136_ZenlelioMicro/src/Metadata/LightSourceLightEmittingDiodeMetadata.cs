namespace Zenlelio.Micro.Metadata
{
    #region Using Directives


    #endregion

    /// <summary>
    /// Metadata for light in a form emitted by semiconductor light source.
    /// </summary>
    public class LightSourceLightEmittingDiodeMetadata : MetadataStore
    {
        #region Details

        /// <summary>
        /// Returns the derived type; values are copied through AddClonedItems.
        /// </summary>
        public new LightSourceLightEmittingDiodeMetadata Clone()
        {
            LightSourceLightEmittingDiodeMetadata clone = new LightSourceLightEmittingDiodeMetadata();
            AddClonedItems(clone);

            return clone;
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { Names.LightSourceLightEmittingDiode };
        }

        #endregion
    }
}
