using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Imaging.View;

/// <summary>
/// Class for bitmap helper method
/// </summary>
public static class BitmapHelper
{
    /// <summary>
    /// Gets the bitmap pixel creator type for the bitmap helper
    /// </summary>
    /// <remarks>Default is the BitmapPixelCreator type</remarks>
    public static Type BitmapPixelCreatorType
    {
        get => bitmapPixelCreatorType;
        set => bitmapPixelCreatorType = value;
    }

    /// <summary>
    /// Initializes a bitmap source from an <see cref="ImageAccessor"/> object. 
    /// </summary>
    /// <param name="imageAccessor">Specifies an <see cref="ImageAccessor"/> object that provides a source for this
    ///             <b>BitmapSource</b></param>
    /// <param name="bounds">Specifies the bounds of the <b>ImageAccessor</b>. Use null to use the bounds from the <b>ImageAccessor</b>.</param>
    /// <param name="displaySetting">Specifies the display settings. Use <b>null</b> to use the <b>DisplaySetting</b> from the image document.</param>
    /// <param name="scale">Specifies the scale factor. Valid values 0 (exclusive) to 1 (inclusive).</param>
    /// <returns>Specifies a new <b>BitmapSource</b>.</returns>
    public static BitmapSource? CreateBitmapSource(ImageAccessor imageAccessor, SubsetBounds? bounds, DisplaySetting? displaySetting, double scale)
    {
        return CreateBitmapSource(imageAccessor, bounds, displaySetting, scale, CancellationToken.None);
    }

    /// <summary>
    /// Initializes a bitmap source from an <see cref="ImageAccessor"/> object. 
    /// </summary>
    /// <param name="imageAccessor">Specifies an <see cref="ImageAccessor"/> object that provides a source for this
    ///             <b>BitmapSource</b></param>
    /// <param name="bounds">Specifies the bounds of the <b>ImageAccessor</b>. Use null to use the bounds from the <b>ImageAccessor</b>.</param>
    /// <param name="displaySetting">Specifies the display settings. Use <b>null</b> to use the <b>DisplaySetting</b> from the image document.</param>
    /// <param name="scale">Specifies the scale factor. Valid values 0 (exclusive) to 1 (inclusive).</param>
    /// <param name="cancellationToken">Specifies the cancellation token</param>
    /// <returns>Specifies a new <b>BitmapSource</b>.</returns>
    [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible")]
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    public static unsafe BitmapSource? CreateBitmapSource(ImageAccessor imageAccessor, SubsetBounds? bounds, DisplaySetting? displaySetting, double scale, CancellationToken cancellationToken)
    {
        // A null bounds falls back to the accessor's own bounds, so the timing label and the pixel
        // creation below always see a concrete rectangle.
        if (bounds == null)
            bounds = imageAccessor.Bounds;

        if (cancellationToken.IsCancellationRequested)
            return null;

        using var ts = new TimingSection(imageAccessor, 1, string.Format("CreateBitmapSource {0}*{1} sc={2:F2}", bounds.SizeX, bounds.SizeY, scale), "Imaging");
        BitmapSource? bitmapSource = null;
        // Pixel creation goes straight to BitmapPixelCreator; the BitmapPixelCreatorType property
        // is not consulted here.
        using (var bitmapPixels = BitmapPixelCreator.CreateBitmapPixels(imageAccessor, bounds, displaySetting, scale))
        {
            // A creator result without a buffer yields the shared invalid bitmap rather than null,
            // so callers can tell "nothing to show" apart from cancellation.
            if (bitmapPixels.Buffer is null)
                return ImageSubBlock.InvalidBitmap;

            var stride = bitmapPixels.Rect.Width * PixelHelper.GetBytesPerPixel(bitmapPixels.PixelType);
            var size = stride * bitmapPixels.Rect.Height;
            // ByteLength should match bitmapPixels.Rect.Height x stride.
            // With MultiScene EDOF and scale, they do not.
            // (NOTE: size should not be larger; PixelAccessor may cause buffer overrun, but we've not yet seen mismatch other way around.)
            size = Math.Min(size, (int)bitmapPixels.Buffer.ByteLength);
            stride = bitmapPixels.Rect.Width * PixelHelper.GetBytesPerPixel(bitmapPixels.PixelType);
            byte* buffer = null;
            try
            {
                // The pointer stays acquired only until the synchronous Wait below returns; the
                // finally block releases it exactly when it was obtained.
                bitmapPixels.Buffer.AcquirePointer(ref buffer);
                if (buffer != null)
                {
                    // Creation runs on the background dispatcher and is waited on, so the
                    // unmanaged buffer is still pinned while BitmapSource.Create copies from it.
                    BackgroundDispatcherTaskScheduler.Run(() =>
                    {
                        bitmapSource = BitmapSource.Create(bitmapPixels.Rect.Width, bitmapPixels.Rect.Height, 96, 96, PixelHelper.GetPixelFormatFromPixelType(bitmapPixels.PixelType), null, (IntPtr)buffer, size, stride);
                        // Freezing inside the dispatcher call lets the result be used from other
                        // threads once it is handed back.
                        bitmapSource.Freeze();
                    }).Wait();
                }
            }
            finally
            {
                if (buffer != null)
                    bitmapPixels.Buffer.ReleasePointer();
            }

            if (bitmapSource != null)
                bitmapSource.Freeze();

            // Only successful or empty creations reach the counters; an early return for an
            // invalid buffer is not timed or counted.
            ts.Stop();
            createBitmapSourceTicksCounter.IncrementBy(ts.Stopwatch.Elapsed.Ticks);
            numCreateBitmapSourceCounter.Increment();

            return bitmapSource;
        }
    }

    /// <summary>
    /// Returns the BitmapSource created from an ImageAccessor object.
    /// </summary>
    /// <param name="imageAccessor">Specifies an <see cref="ImageAccessor"/> object that provides a source for this
    ///             <b>BitmapSource</b></param>
    /// <param name="bounds">Specifies the bounds of the <b>ImageAccessor</b>. Use null to use the bounds from the <b>ImageAccessor</b>.</param>
    /// <param name="displaySetting">Specifies the display settings. Use <b>null</b> to use the <b>DisplaySetting</b> from the image document.</param>
    /// <param name="angle">The angle (in radians) to rotate the image.</param>
    /// <param name="scale">Specifies the scale factor. Valid values 0 (exclusive) to 1 (inclusive).</param>
    /// <returns>The <b>BitmapSource</b> object.</returns>
    public static BitmapSource? CreateBitmapSourceRotated(ImageAccessor imageAccessor, SubsetBounds bounds, DisplaySetting? displaySetting, double angle, double scale)
    {
        return CreateBitmapSourceRotated(imageAccessor, bounds, displaySetting, angle, scale, CancellationToken.None);
    }

    /// <summary>
    /// Returns the BitmapSource created from an ImageAccessor object.
    /// </summary>
    /// <param name="imageAccessor">Specifies an <see cref="ImageAccessor"/> object that provides a source for this
    ///             <b>BitmapSource</b></param>
    /// <param name="bounds">Specifies the bounds of the <b>ImageAccessor</b>. Use null to use the bounds from the <b>ImageAccessor</b>.</param>
    /// <param name="displaySetting">Specifies the display settings. Use <b>null</b> to use the <b>DisplaySetting</b> from the image document.</param>
    /// <param name="angle">The angle (in radians) to rotate the image.</param>
    /// <param name="scale">Specifies the scale factor. Valid values 0 (exclusive) to 1 (inclusive).</param>
    /// <param name="cancellationToken">Specifies the cancellation token</param>
    /// <returns>The <b>BitmapSource</b> object.</returns>
    [SuppressMessage("Microsoft.Portability", "CA1903:UseOnlyApiFromTargetedFramework", MessageId = "System.IO.FileAccess.Read")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
    [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Windows.Media.Imaging.BitmapFrame.Create(System.Uri,System.Windows.Media.Imaging.BitmapCreateOptions,System.Windows.Media.Imaging.BitmapCacheOption)")]
    public static BitmapSource? CreateBitmapSourceRotated(ImageAccessor imageAccessor, SubsetBounds bounds, DisplaySetting? displaySetting, double angle, double scale, CancellationToken cancellationToken)
    {
        // A zero angle skips the enlarged-bounds path, so unrotated images keep their exact bounds
        // and are not cropped.
        if (DoubleUtility.IsZero(angle))
            return CreateBitmapSource(imageAccessor, bounds, displaySetting, scale, cancellationToken);

        // adjust the bounds to the size to contain the rotated image
        var adjustedBounds = AdjustBounds(bounds, angle);

        // The enlarged bounds need a fresh accessor on the same container, because the original
        // accessor may not cover the larger square.
        var adjustedAccessor = ((IImage)imageAccessor.Container!).CreateAccessor(adjustedBounds);
        var bitmapSource = CreateBitmapSource(adjustedAccessor, adjustedBounds, displaySetting, scale, cancellationToken);
        // Null or 1x1 results are returned unrotated, because rotating and cropping them would
        // give an empty or invalid crop rectangle.
        if (bitmapSource == null || (bitmapSource.PixelWidth <= 1 && bitmapSource.PixelHeight <= 1))
            return bitmapSource;
        var rotatedSource = RotateBitmapSource(bitmapSource, angle);

        // still not easy to get the inner rectangle of the rotated image that must be shown
        var sqrArea = bitmapSource.Width * bitmapSource.Width;
        // The squared aspect ratio feeds the inner-rectangle size; for example a 400x300 subset
        // gives (4/3)^2, about 1.78.
        var sqrAspect = ((double)bounds.SizeX / bounds.SizeY) * ((double)bounds.SizeX / bounds.SizeY);
        // With the square side w, the inner height h satisfies h^2 * (aspect^2 + 1) = w^2. For a
        // 500 px square and aspect 4/3, h is 300 and the width is 400.
        var sqrHeight = Math.Sqrt(sqrArea / (sqrAspect + 1));
        var width = (double)bounds.SizeX / bounds.SizeY * sqrHeight;
        // The crop origin centers the inner rectangle in the rotated square. Using the 500 px
        // example, x1 is 50 and y1 is 100.
        var x1 = Convert.ToInt32((bitmapSource.Width - width) / 2);
        var y1 = Convert.ToInt32((bitmapSource.Height - sqrHeight) / 2);
        int x2;
        int y2;
        // When the output is scaled, the crop uses the computed scaled size, at least 1 px. At
        // full scale it uses the requested bounds exactly.
        if (scale != 1)
        {
            x2 = Math.Max(Convert.ToInt32(width), 1);
            y2 = Math.Max(Convert.ToInt32(sqrHeight), 1);
        }
        else
        {
            x2 = bounds.SizeX;
            y2 = bounds.SizeY;
        }

        var rcTicket = new CroppedBitmap(rotatedSource, new Int32Rect(x1, y1, x2, y2));
        // RenderTargetBitmap yields Pbgra32; converting back to Bgr24 matches the pixel type of
        // the unrotated path.
        var croppedCorrected = new FormatConvertedBitmap(rcTicket, PixelFormats.Bgr24, null, 0);
        return croppedCorrected;
    }

    /// <summary>
    /// Adjust the bounds to the biggest enclosing square.
    /// </summary>
    /// <returns>Returns an new <b>Bounds</b> object.</returns>
    private static SubsetBounds AdjustBounds(SubsetBounds bounds, double angle)
    {
        // The square is centered on the subset and its side is the diagonal, so any rotation of
        // the subset stays inside it. For example, 300x400 gives a 500 px square.
        var center = new Point(bounds.StartX + (double)bounds.SizeX / 2, bounds.StartY + (double)bounds.SizeY / 2);
        var radius = Math.Sqrt((double)bounds.SizeX * bounds.SizeX + (double)bounds.SizeY * bounds.SizeY);
        var rect = new Rect(center.X - radius / 2, center.Y - radius / 2, radius, radius);
        var newBounds = bounds.Clone();
        newBounds.StartX = Convert.ToInt32(rect.Left);
        newBounds.SizeX = Convert.ToInt32(rect.Width + .5);
        newBounds.StartY = Convert.ToInt32(rect.Top);
        newBounds.SizeY = Convert.ToInt32(rect.Height + .5);
        return newBounds;
    }

    /// <summary>
    /// Rotates the given bitmap source.
    /// </summary>
    private static BitmapSource RotateBitmapSource(BitmapSource bitmapSource, double angle)
    {
        // The target keeps the source size, so corners rotated outside it are clipped. The caller
        // later crops only the inner rectangle.
        var rtb = new RenderTargetBitmap(bitmapSource.PixelWidth, bitmapSource.PixelHeight, 96, 96, PixelFormats.Pbgra32);
        var dv = new DrawingVisual();
        // WPF rotates in degrees about the bitmap center, so the radian angle is converted here.
        dv.Transform = new RotateTransform(angle * 180 / Math.PI, bitmapSource.PixelWidth / 2.0, bitmapSource.PixelHeight / 2.0);
        using (var ctx = dv.RenderOpen())
        {
            ctx.DrawImage(bitmapSource, new Rect(0, 0, bitmapSource.PixelWidth, bitmapSource.PixelHeight));
        }
        rtb.Render(dv);
        return rtb;
    }

    private static readonly LiveInfoItem createBitmapSourceTicksCounter = LiveInfoItems.Open(LiveInfoCategories.Imaging, LiveInfoCategories.ImagingCounters.CreateBitmapSourceTicks);
    private static readonly LiveInfoItem numCreateBitmapSourceCounter = LiveInfoItems.Open(LiveInfoCategories.Imaging, LiveInfoCategories.ImagingCounters.NumCreateBitmapSource);

    private static Type bitmapPixelCreatorType = typeof(BitmapPixelCreator);
}
