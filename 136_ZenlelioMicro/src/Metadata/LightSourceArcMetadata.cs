namespace Zenlelio.Micro.Metadata
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// Metadata for light sources that use the discharge of electric current into a gas, causing it to emit light.
    /// </summary>
    public class LightSourceArcMetadata : MetadataStore
    {
        #region Strings

        /// <summary>
        /// An empty string means "not set".
        /// </summary>
        public String Type
        {
            get
            {
                return GetValue(Names.Type, string.Empty);
            }

            set
            {
                SetValue(Names.Type, value);
            }
        }

        #endregion

        #region Details

        /// <summary>
        /// Returns the derived type; values are copied through AddClonedItems.
        /// </summary>
        public new LightSourceArcMetadata Clone()
        {
            LightSourceArcMetadata clone = new LightSourceArcMetadata();
            AddClonedItems(clone);

            return clone;
        }

        /// <summary>
        /// Schema element name for arc light sources.
        /// </summary>
        protected override string[] GetSchemaPath()
        {
            return new string[] { Names.LightSourceArc };
        }

        #endregion
    }
}
