using System.Threading;
using System.Windows.Media.Imaging;

using Zenlelio.Micro.Document;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Imaging.View
{
    /// <summary>
    /// A base class implementing the creation and synchronization of plugin specific thumbnails.
    /// </summary>
    public abstract class ViewerPluginThumbnailProviderBase
    {
        /// <summary>
        /// Return value of <see cref="UpdateProcessedImage"/> and <see cref="ReadOnlyCheckThumbnailCreationState"/>
        /// for defining what <see cref="ViewerPluginThumbnailProviderBase"/>
        /// should do when thumbnails are requested.
        /// </summary>
        public enum ThumbnailCreationState
        {
            /// <summary>
            /// Indicates that the plugin needs to calculate the <see cref="ThumbnailCreationState"/> first.
            /// </summary>
            NeedCalculation,

            /// <summary>
            /// Thumbnails should be created from the <see cref="ProcessedImage"/>.
            /// </summary>
            UseProcessedImage,

            /// <summary>
            /// Thumbnails should be created from the original image.
            /// </summary>
            UseOriginalImage,

            /// <summary>
            /// Thumbnail creation has failed and should be denied until some state changes.
            /// No thumbnails shall be created.
            /// </summary>
            Invalid
        }

        // This value reflects how many threads are in #ReadOnlyAreaAccessCheckGetThumbnail() (or in #EndReadOnlyAreaAccessCheckGetThumbnail())
        private volatile int thumbnailReaderCount;

        // This value reflects if #UpdateProcessedImage() is run, or not. Types / State of the image document or plugin might be changed.
        private volatile int thumbnailWriterCount;

        /// <summary>
        /// The processed image that is generated during plugin processing inside
        /// <see cref="UpdateProcessedImage"/>.
        /// </summary>
        protected abstract ImageDocument ProcessedImage { get; }

        /// <summary>
        /// Sets the bounds of <paramref name="imageAccessor"/> to what is required for thumbnails created by
        /// this plugin, e. g. the source image doesn't raw data but must be rendered.
        /// </summary>
        /// <param name="imageAccessor">Accessor to the source image.</param>
        /// <returns>An accessor whose bounds match thumbnail requirements.</returns>
        protected abstract SubsetBounds AdaptThumbnailBounds(ImageAccessor imageAccessor);

        /// <summary>
        /// This method MUST only READ ViewerPlugin state and MUST NOT change it.
        /// Checks if thumbnail creation needs some preparation or what thumbnails shall be created from.
        /// </summary>
        /// <param name="imageAccessor">Accessor to the source image.</param>
        /// <returns>
        /// The default should be to return <see cref="ThumbnailCreationState.NeedCalculation"/>. If you return
        /// <see cref="ThumbnailCreationState.NeedCalculation"/> this class will use a write lock and call
        /// <see cref="UpdateProcessedImage"/> and will recall your method inside this write area.
        /// We expect that a plugin updates the ProcessedImage when returning <see cref="ThumbnailCreationState.UseProcessedImage"/>.
        /// This avoids that the update of the plugin interferes with thumbnail creation, as nothing else is executed
        /// inside this write area.
        /// This mechanism is intended for plugins that create ProcessedImages rarely, for example on confocal data
        /// after scan stop or simulated structured data illumination (SIM) when reconstruction is triggered.
        /// If no ThumbnailsCreationState could be detected you will possibly store this in a field and return
        /// the stored value here.
        /// </returns>
        protected abstract ThumbnailCreationState ReadOnlyCheckThumbnailCreationState(ImageAccessor imageAccessor);

        /// <summary>
        /// Update the <see cref="ProcessedImage"/> and return a value describing how to
        /// proceed with thumbnail creation.
        /// </summary>
        /// <param name="imageAccessor">The accessor to the source image.</param>
        /// <returns>
        /// <see cref="ThumbnailCreationState.UseProcessedImage"/> indicates that the plugin updated the <see cref="ProcessedImage"/>
        /// and that thumbnails shall be created from this image. Otherwise return <see cref="ThumbnailCreationState.UseOriginalImage"/>
        /// and a thumbnail of the original image is produced.
        /// </returns>
        protected abstract ThumbnailCreationState UpdateProcessedImage(ImageAccessor imageAccessor);

        /// <summary>
        /// Gets the thumbnail of the ProcessedImage or the original image depending
        /// on what plugin code returns.
        /// </summary>
        /// <param name="imageAccessor">The accessor to the source image.
        /// Its bounds will be ignored in calling <see cref="AdaptThumbnailBounds(ImageAccessor)"/>
        /// and replaced by the value returned by this method.
        /// </param>
        /// <param name="size">The size.</param>
        /// <param name="displaySetting">The display setting.</param>
        /// <returns>A <see cref="BitmapSource"/> containing the thumbnail.</returns>
        public BitmapSource GetThumbnail(ImageAccessor imageAccessor, int size, DisplaySetting displaySetting)
        {
            // A write in progress refuses new readers at once; callers get null and must ask again
            // later.
            if (thumbnailWriterCount > 0)
            {
                return null;
            }

            // Registering as reader before the second check closes the gap where a writer started
            // between the first check and the increment.
            Interlocked.Increment(ref thumbnailReaderCount);
            try
            {
                // Shortly before this method was called the plugin might have checked for thumbnails,
                // invoked Update and decremented the writeCounter to zero.
                // This second inequality test to zero is used to handle corresponding updates.
                if (thumbnailWriterCount > 0)
                {
                    return null;
                }

                var bounds = AdaptThumbnailBounds(imageAccessor);
                // The accessor is replaced with one using the plugin's bounds, so the caller's
                // bounds are ignored.
                imageAccessor = imageAccessor.Container.CreateAccessor(bounds);
                
                var creationState = ReadOnlyCheckThumbnailCreationState(imageAccessor);
                if (creationState == ThumbnailCreationState.NeedCalculation)
                {
                    // At most one thread can detect Update() is requested and prepares Update() beeing executed; no more reads shall be started here
                    if (Interlocked.CompareExchange(ref thumbnailWriterCount, 1, 0) != 0)
                    {
                        return null;
                    }

                    try
                    {
                        // Wait until we are the only reader calling ReadOnlyXXX() methods above. The while check is necessary
                        // because the lock is released and acquired repeatedly.
                        SpinWait.SpinUntil(() => thumbnailReaderCount == 1);
                        // The update runs alone, so ReadOnly methods elsewhere never see
                        // ProcessedImage half updated.
                        creationState = UpdateProcessedImage(imageAccessor);
                    }
                    finally
                    {
                        // Leave the exclusive area. Please note that no read is performed in UpdateProcessedImage().
                        Interlocked.Decrement(ref thumbnailWriterCount);
                    }
                }

                // The result of the update, not the first check, decides the source;
                // NeedCalculation or Invalid gives null.
                return ReadOnlyCreateThumbnail(creationState, imageAccessor, size, displaySetting);
            }
            finally
            {
                // Always released, including on early returns, so a waiting writer's spin can end.
                Interlocked.Decrement(ref thumbnailReaderCount);
            }
        }

        /// <summary>
        /// Creates a thumbnail bitmap.
        /// </summary>
        /// <param name="thumbnailAccessor">An accessor to the image for which a thumbnail bitmap shall be created.</param>
        /// <param name="size">The size.</param>
        /// <param name="displaySetting">The display setting.</param>
        /// <returns>A <see cref="BitmapSource"/> containing the thumbnail image data. The minimum dimension is scaled to <c>size</c>.</returns>
        private static BitmapSource CreateThumbnailBitmap(ImageAccessor thumbnailAccessor, int size, DisplaySetting displaySetting)
        {
            if (thumbnailAccessor != null)
            {
                // The bounds are cloned so capping the size never changes the accessor's own
                // bounds.
                var bounds = thumbnailAccessor.Bounds.Clone(); // CreateAccessor(), which is expected to be called by the derived class, returns the accessor itself. We will not change another instance.
                // Each side is capped at 10000 pixels, so larger images produce thumbnails of only
                // their first 10000 pixels.
                bounds.SizeX = System.Math.Min(10000, bounds.SizeX); // Due to a bug in XnaFileFormatBase thumbnails are cropped to the #podpTextureMaxSize (which is 10000 on big graphics cards)
                bounds.SizeY = System.Math.Min(10000, bounds.SizeY);
                // Scale fits the longer side to size, e.g. size 256 on 2048 x 1024 gives 0.125, a
                // 256 x 128 thumbnail.
                return thumbnailAccessor.GetBitmapSource(bounds, displaySetting, size / (double)System.Math.Max(bounds.SizeX, bounds.SizeY));
            }

            return null;
        }

        private BitmapSource ReadOnlyCreateThumbnail(ThumbnailCreationState creationState, ImageAccessor imageAccessor, int size, DisplaySetting displaySetting)
        {
            switch (creationState)
            {
                case ThumbnailCreationState.UseProcessedImage:
                    // With no processed image the accessor is null and no thumbnail is made.
                    return CreateThumbnailBitmap(ProcessedImage?.CreateAccessor(imageAccessor.Bounds), size, displaySetting);
                case ThumbnailCreationState.UseOriginalImage:
                    return CreateThumbnailBitmap(imageAccessor, size, displaySetting);
                case ThumbnailCreationState.NeedCalculation:
                case ThumbnailCreationState.Invalid:
                    return null;
                default:
                    return null;
            }
        }
    }
}
