namespace Zenlelio.Micro.Metadata
{
    /// <summary>Stores per dimension information about the generated camera pixel size (μm).</summary>
    public class CameraPixelSizeMetadata : MetadataStore
    {
        /// <summary>Defines the keys to access "items" within the metadata.</summary>
        static class Keys
        {
            /// <summary>Pixel size in x direction.</summary>
            public static readonly string X = nameof(X);

            /// <summary>Pixel size in y direction.</summary>
            public static readonly string Y = nameof(Y);
        }

        /// <summary>Gets or sets Pixel size in x direction.</summary>
        public double X
        {
            // A pixel size that was never set reads as NaN, not 0, so an unknown size can be told
            // apart from a stored zero. Callers using it in arithmetic get NaN results.
            get => GetValue(Keys.X, double.NaN);
            set => SetValue(Keys.X, value);
        }

        /// <summary>Gets or sets Pixel size in Y direction.</summary>
        public double Y
        {
            get => GetValue(Keys.Y, double.NaN);
            set => SetValue(Keys.Y, value);
        }

        /// <summary> Makes a deep clone of itself. </summary>
        /// <returns> Cloned specific MetadataInfo object.</returns>
        public new CameraPixelSizeMetadata Clone()
        {
            // The copy is built through the same AddClonedItems path that derived stores would
            // extend.
            var clone = new CameraPixelSizeMetadata();
            AddClonedItems(clone);
            return clone;
        }
        /// <summary> Adds the metadata properties of this class to the cloned one.</summary>
        /// <param name="store"> The <see cref="MetadataStore" /> to which the cloned items are added.</param>
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            // Only a CameraPixelSizeMetadata target receives X and Y. Any other store gets just
            // the base items.
            if (store is not CameraPixelSizeMetadata pixelSize)
            {
                return;
            }
            // Unset values copy over as NaN through the setter, so the clone stores explicit NaN
            // entries where the source had none.
            pixelSize.X = X;
            pixelSize.Y = Y;
        }
    }
}
