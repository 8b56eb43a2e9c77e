namespace Zenlelio.Micro.Metadata
{
    /// <summary>Stores dimension information about the camers sensor size in pixel.</summary>
    public class CameraSensorSizeInPixelMetadata : MetadataStore
    {
        /// <summary>Defines the keys to access "items" within the metadata.</summary>
        static class Keys
        {
            /// <summary>Camera pixel height.</summary>
            public static readonly string Height = nameof(Height);

            /// <summary>Camera pixel width.</summary>
            public static readonly string Width = nameof(Width);
        }

        /// <summary>Gets or sets cameras sensor size in pixels heigt</summary>
        public double Height
        {
            // An unset dimension reads as NaN, distinguishing an unknown sensor size from zero.
            get => GetValue(Keys.Height, double.NaN);
            set => SetValue(Keys.Height, value);
        }

        /// <summary>Gets or sets cameras sensor size in pixels width</summary>
        public double Width
        {
            get => GetValue(Keys.Width, double.NaN);
            set => SetValue(Keys.Width, value);
        }

        /// <summary> Makes a deep clone of itself. </summary>
        /// <returns> Cloned specific MetadataInfo object.</returns>
        public new CameraSensorSizeInPixelMetadata Clone()
        {
            // The clone is filled by AddClonedItems, so base items and both dimensions are copied
            // in one place.
            var clone = new CameraSensorSizeInPixelMetadata();
            AddClonedItems(clone);
            return clone;
        }
        /// <summary> Adds the metadata properties of this class to the cloned one.</summary>
        /// <param name="store"> The <see cref="MetadataStore" /> to which the cloned items are added.</param>
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            // The type check lets the base clone path pass any store. Height and Width are copied
            // only when the target is this type.
            if (store is not CameraSensorSizeInPixelMetadata cameraPixelSize)
            {
                return;
            }
            // Copying through the properties writes NaN for an unset source value, so the clone
            // holds explicit entries even where the original had none.
            cameraPixelSize.Height = Height;
            cameraPixelSize.Width = Width;
        }
    }
}
