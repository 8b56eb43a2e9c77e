using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

using Microsoft.Extensions.Logging;

using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Utilities;

using Enumerable = System.Linq.Enumerable;

namespace Zenlelio.Micro.Imaging.View
{
    /// <summary>
    /// Provides a base class for a image viewer plugin.
    /// </summary>
    public abstract class ViewerPlugin : BindableObject, IDisposable
    {
        /// <summary>
        /// Occurs when a new bitmap is available.
        /// </summary>
        public event EventHandler NewBitmapAvailable;

        /// <summary>
        /// Gets a value indicating whether the current uptodate. Must always be false for SCA since we get new data all the time.
        /// </summary>
        public virtual bool IsRenderedViewValid => false;

        /// <summary>
        /// Gets a value indicating whether [supports incremental update].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [supports incremental update]; otherwise, <c>false</c>.
        /// </value>
        public virtual bool SupportsIncrementalUpdate => false;

        /// <summary>
        /// Gets a value indicating whether live update feature is supported.
        /// </summary>
        /// <value>True, if live update is supported; otherwise false.</value>
        public virtual bool SupportsFollowAcquisition => false;

        /// <summary>
        /// Gets a value indicating whether image analysis is allowed for current viewer plugin.
        /// </summary>
        public virtual bool AllowPluginImageAnalysis => false;
        
        /// <summary>
        /// Gets a value indicating whether this instance has own display settings.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has own display settings; otherwise, <c>false</c>.
        /// </value>
        public virtual bool HasOwnDisplaySettings => false;

        /// <summary>
        /// Gets or sets a value indicating whether [follows acquisition].
        /// </summary>
        /// <value>
        /// <c>true</c> if [follows acquisition]; otherwise, <c>false</c>.
        /// </value>
        public virtual bool FollowsAcquisition { get; set; }

        /// <summary>
        /// Determines whether [the specified image document] is applicable by this image viewer plugin.
        /// </summary>
        /// <param name="imageDocument">The image document.</param>
        /// <returns><c>True</c> if yes; otherwise <c>.</c>. </returns>
        public static bool SupportsDocument(ImageDocument imageDocument)
        {
            // Has to be overriden in derived class...
            return false;
        }

        /// <summary>
        /// Updates the plugin option page visibility.
        /// </summary>
        /// <param name="imageDocument">The image document.</param>
        /// <param name="optionsVisibilities">The options.</param>
        public static void UpdatePluginOptionPageVisibility(ImageDocument imageDocument, ObjectNamespaceDictionary optionsVisibilities)
        {
            // Has to be overriden in derived class...
        }

        /// <summary>
        /// Changes the extent of the view for the given original size.
        /// </summary>
        /// <param name="originalSize">The original size.</param>
        /// <returns>The size of the rendered view.</returns>
        public abstract Size ChangeExtent(Size originalSize);

        /// <summary>
        /// Reads the pixel value at the given position.
        /// </summary>
        /// <param name="imageAccessor">The image accessor.</param>
        /// <param name="positionX">The x-position.</param>
        /// <param name="positionY">The y-position.</param>
        /// <returns>The pixel value.</returns>
        public abstract object ReadPixel(ImageAccessor imageAccessor, int positionX, int positionY);

        /// <summary>
        /// Gets a thumbnail of the image.
        /// </summary>
        /// <param name="imageAccessor">The image accessor.</param>
        /// <param name="size">Size of the image.</param>
        /// <param name="displaySetting">The display setting.</param>
        /// <returns>A bitmap Source.</returns>
        public virtual BitmapSource GetThumbnail(ImageAccessor imageAccessor, int size, DisplaySetting displaySetting)
        {
            // The base gives no thumbnail; callers must handle null.
            return null;
        }

        /// <summary>
        /// Gets a <see cref="BitmapSource"/>.
        /// </summary>
        /// <param name="imageAccessor">The image accessor.</param>
        /// <param name="bounds">The bounds to honor.</param>
        /// <param name="displaySetting">The display setting.</param>
        /// <param name="scale">The scale applied to the given bounds.</param>
        /// <param name="asynchronous">The asynchronous.</param>
        /// <returns>A bitmap Source.</returns>
        public BitmapSource GetBitmapSource(ImageAccessor imageAccessor, SubsetBounds bounds, DisplaySetting displaySetting, double scale, bool asynchronous = true) 
        {
            // A null render accessor gives a null bitmap rather than an exception.
            var renderImageAccessor = GetRenderImageAccessor(imageAccessor, bounds, asynchronous);
            return renderImageAccessor?.GetBitmapSource(bounds, displaySetting, scale);
        }

        /// <summary>
        /// Gets the render image accessor.
        /// </summary>
        /// <param name="imageAccessor">The image accessor.</param>
        /// <param name="bounds">The bounds to honor.</param>
        public ImageAccessor GetRenderImageAccessor(ImageAccessor imageAccessor, SubsetBounds bounds)
        {
            // Without a flag rendering defaults to asynchronous.
            return GetRenderImageAccessor(imageAccessor, bounds, true);
        }

        /// <summary>
        /// Gets the render image accessor.
        /// </summary>
        /// <param name="imageAccessor">The image accessor.</param>
        /// <param name="bounds">The bounds to honor.</param>
        /// <param name="asynchronous">if set to <c>true</c> [asynchronous].</param>
        public abstract ImageAccessor GetRenderImageAccessor(ImageAccessor imageAccessor, SubsetBounds bounds, bool asynchronous);

        /// <summary>
        /// Gets the render image accessor.
        /// </summary>
        /// <returns>The accessor to the rendered image.</returns>
        public virtual ImageAccessor GetRenderImageAccessor(SubsetBounds bounds)
        {
            return null;
        }

        /// <summary>
        /// The the image document, that is used to analyze data.
        /// (batch processing classes, etc... are using this for data analysis)
        /// </summary>
        /// <returns>image document</returns>
        public virtual ImageDocument GetImageDocumentForAnalysis()
        {
            return null;
        }

        /// <summary>
        /// Gets the bounds, that this plugin is expecting as source bounds for all
        /// calls to <see cref="GetBitmapSource" /> or <see cref="GetRenderImageAccessor(SubsetBounds)" />
        /// </summary>
        /// <param name="referenceImageDocument">Document that may be inspected for dimensions and properties that determine bounds</param>
        /// <returns>bounds of the rendered document; null, if unable to determine bounds</returns>
        public virtual SubsetBounds GetRenderBounds(ImageDocument referenceImageDocument)
        {
            // The source document's bounds are used when a plugin renders at the same size; a null
            // document gives null.
            return referenceImageDocument?.Bounds;
        }

        /// <summary>
        /// Called when the viewmodel is changed and initialized and the plugin needs to update it's state.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public virtual void OnChangeViewModel(IPluggableViewer viewModel)
        {
        }

        /// <summary>
        /// Called when [initialize view model].
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public virtual void OnInitializedByViewModel(IPluggableViewer viewModel)
        {
        }

        /// <summary>
        /// Resets the cache.
        /// </summary>
        public virtual void ResetCache()
        {
        }

        /// <summary>
        /// Does the incremental update.
        /// </summary>
        /// <param name="renderAccessor">The docview accessor.</param>
        /// <param name="sourceDirtyBounds">The dirty bounds.</param>
        /// <returns>Returns the output dirty bounds.</returns>
        public virtual SubsetBounds DoIncrementalUpdate(ImageAccessor renderAccessor, SubsetBounds sourceDirtyBounds)
        {
            // default: incremental update not supported...
            var ret = sourceDirtyBounds.Clone();
            ret.Intersect(renderAccessor.Bounds);
            return ret;
        }

        /// <summary>
        /// Synchronizes from another plugin.
        /// Properties, that are present in both, aren't changed to keep both plugins own settings.
        /// </summary>
        /// <param name="other">the other plugin</param>
        /// <param name="propertyName">Name of the property that changed</param>
        public virtual void SynchronizeFrom(ViewerPlugin other, string propertyName)
        {
            // Default implementation does nothing.
        }

        /// <summary>
        /// Detaches from source image.
        /// Used to disconnect the plugin from the source image on destruction.
        /// </summary>
        public virtual void DetachFromSourceImage()
        {
            // Has to be overriden in derived class...
        }

        /// <summary>
        /// Gets the image dimensions which should be skipped if the high dimensions image accessor
        /// of a given viewer model or the <see cref="Zenlelio.Micro.Imaging.View.ImageAccessor.AuxiliaryBounds"/>
        /// are created by <see cref="ImageDocument.CreateAccessor()"/>.
        /// The references given here are not synchronized with that image of the viewer model. The caller of this method must 
        /// request a new set of bounds after creation of the image accessor for the viewer model.
        /// Call <see cref="ImageDocument.TrimAuxiliaryDimensions"/> to reset to what was requested.
        /// Returns <see cref="Enumerable.Empty{ImageDimension}"/> if the plugin doesn't need to skip any high dimensions.
        /// </summary>
        /// <returns>List of parent dimensions to skip.</returns>
        public virtual IEnumerable<ImageDimension> GetImageDimensionsToSkip()
        {
            return Enumerable.Empty<ImageDimension>();
        }

        /// <inheritdoc/>
        public virtual void Dispose()
        {            
        }

        /// <summary>
        /// Raises the new bitmap available event.
        /// </summary>
        protected void RaiseNewBitmapAvailable()
        {
            // Copying the handler through the null-conditional call avoids a race with a
            // subscriber leaving between the check and the call.
            NewBitmapAvailable?.Invoke(this, EventArgs.Empty);
        }
    }
}
