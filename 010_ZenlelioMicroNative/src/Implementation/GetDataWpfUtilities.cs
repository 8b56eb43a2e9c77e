using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Native.Implementation.Interop;
using Zenlelio.Micro.Native.Interfaces;

namespace Zenlelio.Micro.Native.Implementation
{
    /// <summary>
    /// Class to help utilize <see cref="System.Windows.Media.Imaging.BitmapSource"/> for movies.
    /// </summary>
    internal class GetDataWpfUtilities
    {
        /// <summary>
        /// Describes the source of a scale operation.
        /// </summary>
        public struct ScaleSourceInfo
        {
            /// <summary>
            /// Resize mode.
            /// </summary>
            public MovieResizeMode ResizeMode;

            /// <summary>
            /// Destination width.
            /// </summary>
            public int DestWidth;

            /// <summary>
            /// Destination height.
            /// </summary>
            public int DestHeight;

            /// <summary>
            /// Pixel aspect ratio of the destination.
            /// </summary>
            public double PixelAspectDest;

            /// <summary>
            /// Source bitmap source to resize.
            /// </summary>
            public BitmapSource Source;
        }

        /// <summary>
        /// Gets a <see cref="BitmapSource"/> for a movie frame.
        /// </summary>
        /// <param name="scaleInfo">Source/target information for the resize.</param>
        /// <returns>A <see cref="BitmapSource"/>.</returns>
        public static BitmapSource GetBitmapSourceForMovieFrame(in ScaleSourceInfo scaleInfo)
        {
            switch (scaleInfo.ResizeMode)
            {
                case MovieResizeMode.FitAndCrop:
                    return GetBitmapSourceForMovie_StretchUniformToFill(scaleInfo);
                case MovieResizeMode.FitAll:
                    return GetBitmapSourceForMovie_StretchUniform(scaleInfo);
                case MovieResizeMode.FitAndStretch:
                    return GetBitmapSourceForMovie_StretchFill(scaleInfo);
                case MovieResizeMode.Crop:
                    return GetBitmapSourceForMovie_StretchNone(scaleInfo);
                // Unknown resize modes give null, which the caller treats as nothing to copy.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Preforms the final pixel copy to the provided destination.
        /// </summary>
        /// <param name="bmSource">Bitmap object to copy pixels.</param>
        /// <param name="callbackInfo">CallbackInfo to get output dest.</param>
        /// <returns>True if successful.</returns>
        public static bool CopyPixels(BitmapSource bmSource, NativeInterop.MovieWriterGetDataCallbackInfo callbackInfo)
        {
            // As per min & mem request.
            int pitch = callbackInfo.Pitch;
            if (callbackInfo.MediaSampleWidth != callbackInfo.Width)
            {
                pitch = Calc_Pitch(callbackInfo.Bmtype, (int)callbackInfo.MediaSampleWidth);
            }

            // When the source format already matches the requested layout, pixels are copied with
            // no conversion.
            if (bmSource.Format == PixelFormats.Bgr24 && callbackInfo.Bmtype == NativeInterop.MovieWriterGetDataCallbackInfo.BitmapType.Rgb24)
            {
                return BitmapSourceCopyPixels(bmSource, (int)callbackInfo.MediaSampleWidth, (int)callbackInfo.MediaSampleHeight, pitch, callbackInfo.PBuffer);
            }

            if (bmSource.Format == PixelFormats.Bgr32 && callbackInfo.Bmtype == NativeInterop.MovieWriterGetDataCallbackInfo.BitmapType.Rgbx32)
            {
                return BitmapSourceCopyPixels(bmSource, (int)callbackInfo.MediaSampleWidth, (int)callbackInfo.MediaSampleHeight, pitch, callbackInfo.PBuffer);
            }

            // Other source formats are converted to the 24- or 32-bit BGR layout the native buffer
            // expects before copying.
            if (callbackInfo.Bmtype == NativeInterop.MovieWriterGetDataCallbackInfo.BitmapType.Rgb24)
            {
                var formatted = new FormatConvertedBitmap();
                formatted.BeginInit();
                formatted.Source = bmSource;
                formatted.DestinationFormat = PixelFormats.Bgr24;
                formatted.EndInit();
                return BitmapSourceCopyPixels(formatted, (int)callbackInfo.MediaSampleWidth, (int)callbackInfo.MediaSampleHeight, pitch, callbackInfo.PBuffer);
            }

            if (callbackInfo.Bmtype == NativeInterop.MovieWriterGetDataCallbackInfo.BitmapType.Rgbx32)
            {
                var formatted = new FormatConvertedBitmap();
                formatted.BeginInit();
                formatted.Source = bmSource;
                formatted.DestinationFormat = PixelFormats.Bgr32;
                formatted.EndInit();
                return BitmapSourceCopyPixels(formatted, (int)callbackInfo.MediaSampleWidth, (int)callbackInfo.MediaSampleHeight, pitch, callbackInfo.PBuffer);
            }

            // Bitmap types other than Rgb24 and Rgbx32 are not supported and report failure.
            return false;
        }

        /// <summary>Rounds up from pitch formulas to steps of two or four bytes. This value is more minimum and memory friendly.</summary>
        /// <param name="s">pitch-size.</param>
        /// <returns>A beter size</returns>
        private static int RoundUp2_4Bytes(int s)
        {
            // Rounds up to a multiple of four bytes, for example 3*101 = 303 becomes 304.
            return (s + 3) / 4 * 4;
        }

        /// <summary>Calculates the pitch for BitmapType and width.</summary>
        /// <param name="bitmapType">BitmapType can have RGB or RGBX images.</param>
        /// <param name="width">Width.</param>
        /// <returns>Calculated pitch size.</returns>
        private static int Calc_Pitch(NativeInterop.MovieWriterGetDataCallbackInfo.BitmapType bitmapType, int width)
        {
            int component;
            if (bitmapType == NativeInterop.MovieWriterGetDataCallbackInfo.BitmapType.Rgb24)
            {
                component = 3;
            }
            else if (bitmapType == NativeInterop.MovieWriterGetDataCallbackInfo.BitmapType.Rgbx32)
            {
                component = 4;
            }
            else
            {
                // Unknown bitmap types give a pitch of 0.
                return 0;
            }

            return RoundUp2_4Bytes(component * width);
        }

        /// <summary>
        /// Copies the bitmap bits of a bitmap source to a location in memory.
        /// </summary>
        /// <param name="bmSource">see <see cref="BitmapSource"/>.</param>
        /// <param name="destWidth">Destination Width.</param>
        /// <param name="destHeight">Destination Height.</param>
        /// <param name="destPitch">Destination Pitch.</param>
        /// <param name="pDest">Pointer to destination memory.</param>
        /// <returns>True if copied successfully, false otherwise.</returns>
        private static bool BitmapSourceCopyPixels(BitmapSource bmSource, int destWidth, int destHeight, int destPitch, IntPtr pDest)
        {
            try
            {
                // The buffer size passed is destHeight times destPitch; a rectangle larger than
                // the bitmap raises ArgumentOutOfRangeException, which is turned into false.
                bmSource.CopyPixels(new Int32Rect(0, 0, destWidth, destHeight), pDest, destHeight * destPitch, destPitch);
            }
            catch (ArgumentNullException)
            {
                return false;
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Scales the image to fill the entire destination.
        /// FitAndCrop.
        /// </summary>
        /// <param name="scaleInfo">scale informaiton.</param>
        /// <returns>bitmapscale.</returns>
        private static BitmapSource GetBitmapSourceForMovie_StretchUniformToFill(in ScaleSourceInfo scaleInfo)
        {
            var info = new TransformInfo();
            info.SrcX = 0;
            info.SrcY = 0;
            info.SrcWidth = scaleInfo.Source.PixelWidth;
            info.SrcHeight = scaleInfo.Source.PixelHeight;
            double scaleX = (double)scaleInfo.DestWidth / (double)scaleInfo.Source.PixelWidth;
            double scaleY = (double)scaleInfo.DestHeight / (double)scaleInfo.Source.PixelHeight;
            // The larger scale covers the whole destination and the overflow is cut off, for
            // example 100x50 into 64x64 scales by 1.28 to 128x64.
            double minScale = Math.Max(scaleX, scaleY);
            info.DestWidth = (int)(minScale * info.SrcWidth);
            info.DestHeight = (int)(minScale * info.SrcHeight);
            info.DestX = (scaleInfo.DestWidth - info.DestWidth) / 2;
            info.DestY = (scaleInfo.DestHeight - info.DestHeight) / 2;
            info.DestSizeX = scaleInfo.DestWidth;
            info.DestSizeY = scaleInfo.DestHeight;
            info.UpsideDown = true;
            return DoTransform(info, scaleInfo.Source);
        }

        /// <summary>
        /// Scales the image to fit in the destination.
        /// FitAll.
        /// </summary>
        /// <param name="scaleInfo">scale information.</param>
        /// <returns>bitmapscale.</returns>
        private static BitmapSource GetBitmapSourceForMovie_StretchUniform(in ScaleSourceInfo scaleInfo)
        {
            var info = new TransformInfo();
            info.SrcX = 0;
            info.SrcY = 0;
            info.SrcWidth = scaleInfo.Source.PixelWidth;
            info.SrcHeight = scaleInfo.Source.PixelHeight;
            double scaleX = (double)scaleInfo.DestWidth / (double)scaleInfo.Source.PixelWidth;
            double scaleY = (double)scaleInfo.DestHeight / (double)scaleInfo.Source.PixelHeight;
            // The smaller scale fits the whole source, for example 100x50 into 64x64 scales by
            // 0.64 to 64x32, centred with DestY = 16.
            double minScale = Math.Min(scaleX, scaleY);
            // Clamping stops rounding from going past the destination size.
            info.DestWidth = Math.Min((int)(minScale * info.SrcWidth), scaleInfo.DestWidth);
            info.DestHeight = Math.Min((int)(minScale * info.SrcHeight), scaleInfo.DestHeight);
            info.DestX = (scaleInfo.DestWidth - info.DestWidth) / 2;
            info.DestY = (scaleInfo.DestHeight - info.DestHeight) / 2;
            info.DestSizeX = scaleInfo.DestWidth;
            info.DestSizeY = scaleInfo.DestHeight;
            info.UpsideDown = true;
            return DoTransform(info, scaleInfo.Source);
        }

        /// <summary>
        /// Scales the image to fill the destination. Stretches the image if necessary.
        /// FitAndStretch.
        /// </summary>
        /// <param name="scaleInfo">scale information.</param>
        /// <returns>bitmapscale.</returns>
        private static BitmapSource GetBitmapSourceForMovie_StretchFill(in ScaleSourceInfo scaleInfo)
        {
            var info = new TransformInfo();
            info.SrcX = 0;
            info.SrcY = 0;
            info.SrcWidth = scaleInfo.Source.PixelWidth;
            info.SrcHeight = scaleInfo.Source.PixelHeight;
            info.DestX = 0;
            info.DestY = 0;
            info.DestWidth = scaleInfo.DestWidth;
            info.DestHeight = scaleInfo.DestHeight;
            info.DestSizeX = scaleInfo.DestWidth;
            info.DestSizeY = scaleInfo.DestHeight;
            info.UpsideDown = true;
            return DoTransform(info, scaleInfo.Source);
        }

        /// <summary>
        /// Makes no scaling.
        /// Crop.
        /// </summary>
        /// <param name="scaleInfo">scale information.</param>
        /// <returns>bitmapscale.</returns>
        private static BitmapSource GetBitmapSourceForMovie_StretchNone(in ScaleSourceInfo scaleInfo)
        {
            var info = new TransformInfo();
            info.SrcX = 0;
            info.SrcY = 0;
            info.SrcWidth = scaleInfo.Source.PixelWidth;
            info.SrcHeight = scaleInfo.Source.PixelHeight;
            info.DestX = 0;
            info.DestY = 0;
            // The source is drawn at native size from the top-left corner, and anything past
            // DestSizeX by DestSizeY is cut off.
            info.DestWidth = scaleInfo.Source.PixelWidth;
            info.DestHeight = scaleInfo.Source.PixelHeight;
            info.DestSizeX = scaleInfo.DestWidth;
            info.DestSizeY = scaleInfo.DestHeight;
            info.UpsideDown = true;
            return DoTransform(info, scaleInfo.Source);
        }

        /// <summary>
        /// Does a transform information provided.
        /// </summary>
        /// <param name="transInfo">Transformation information.</param>
        /// <param name="source">Source BitmapSource.</param>
        /// <returns>Result of transformation.</returns>
        private static BitmapSource DoTransform(in TransformInfo transInfo, BitmapSource source)
        {
            // Step 1 - crop image.
            var cropped = new CroppedBitmap(source, new Int32Rect(transInfo.SrcX, transInfo.SrcY, transInfo.SrcWidth, transInfo.SrcHeight));

            // Step 2 - render image to target
            var dest = new RenderTargetBitmap(transInfo.DestSizeX, transInfo.DestSizeY, 96, 96, PixelFormats.Pbgra32);
            var drawingVisual = new DrawingVisual();

            // Every resize mode sets this flag, so every movie frame is flipped.
            if (transInfo.UpsideDown)
            {
                // Flips vertically about the target height, so row 0 is drawn at the bottom and
                // the frame comes out bottom-up.
                drawingVisual.Transform = new MatrixTransform(1, 0, 0, -1, 0, transInfo.DestSizeY);
            }

            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawImage(cropped, new Rect(transInfo.DestX, transInfo.DestY, transInfo.DestWidth, transInfo.DestHeight));
            }

            dest.Render(drawingVisual);
            return dest;
        }

        /// <summary>
        /// Transform information used.
        /// </summary>
        private struct TransformInfo
        {
            /// <summary>
            /// Source Crop rectangle X.
            /// </summary>
            public int SrcX;

            /// <summary>
            /// Source Crop rectangle Y.
            /// </summary>
            public int SrcY;

            /// <summary>
            /// Source Crop rectangle Width.
            /// </summary>
            public int SrcWidth;

            /// <summary>
            /// Source Crop rectangle Height.
            /// </summary>
            public int SrcHeight;

            /// <summary>
            /// Destination X.
            /// </summary>
            public int DestX;

            /// <summary>
            /// Destination Y.
            /// </summary>
            public int DestY;

            /// <summary>
            /// Destination Width.
            /// </summary>
            public int DestWidth;

            /// <summary>
            /// Destination Height.
            /// </summary>
            public int DestHeight;

            /// <summary>
            /// Size of destination overall.
            /// </summary>
            public int DestSizeX;

            /// <summary>
            /// Size of destination overall.
            /// </summary>
            public int DestSizeY;

            /// <summary>
            /// True if the image should be drawn upside down.
            /// </summary>
            public bool UpsideDown;
        }
    }
}
