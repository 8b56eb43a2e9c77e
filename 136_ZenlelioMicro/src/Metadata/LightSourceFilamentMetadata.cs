namespace Zenlelio.Micro.Metadata
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// Metadata for light sources that use an incandescent light bulb that produces the light from a wire filament heated to high temperature 
    /// </summary>
    public class LightSourceFilamentMetadata : MetadataStore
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
        public new LightSourceFilamentMetadata Clone()
        {
            LightSourceFilamentMetadata clone = new LightSourceFilamentMetadata();
            AddClonedItems(clone);

            return clone;
        }

        /// <summary>
        /// Schema element name for filament light sources.
        /// </summary>
        protected override string[] GetSchemaPath()
        {
            return new string[] { Names.LightSourceFilament };
        }

        #endregion
    }
}
