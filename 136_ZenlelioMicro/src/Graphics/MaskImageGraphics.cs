/*
 * Shows a rectangle-based overlay that paints a single-colour mask taken from Data. Setting Data
 * to an ImageSource, ImageAccessor or ImageDocument turns it into a bitmap. That bitmap then
 * becomes a Bgra32 image in which every pixel carries the Foreground colour, and only pixels with
 * a non-zero source value get an alpha derived from Opacity. The frozen result is cached and drawn
 * by RenderCore at Left, Top. Foreground and Opacity are read only when Data changes, so the mask
 * reflects their values at that moment. Analysis and animation are reported as unsupported.
 */
namespace Zenlelio.Micro.Graphics
{
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using Zenlelio.Micro.Imaging;
    using Zenlelio.Micro.Reflection;
    using System.Windows.Controls;

    /// <summary>
    /// MaskImageGraphics
    /// </summary>
    [GraphicElement("MaskImageGraphics", "Overlay")]
    public class MaskImageGraphics : RectangleGraphics
    {
        #region Private Types & Constants

        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string TheCategory = "MaskImageGraphics";

        #endregion

        #region Private Fields

        /// <summary>
        /// Stored Data
        /// </summary>
        private object data;

        /// <summary>
        /// The cached mask image, which stays null until a convertible Data value has been set.
        /// </summary>
        private BitmapSource maskBitmapSource;
        #endregion

        #region Constructor, Cloning, Serialization

        /// <summary>
        /// Initializes a new instance of the MaskImage class. 
        /// </summary>
        public MaskImageGraphics()
            : base(TheCategory)
        {
        }

        public override bool CanEnableAnalysis
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets or sets Data
        /// </summary>
        public object Data
        {
            get
            {
                return this.data;
            }
            set
            {
                // Object comparison here is by reference, so assigning the same instance again
                // skips the conversion.
                if (this.data != value)
                {
                    this.data = value;
                    ConvertDataToMaskBitmap();
                    OnVisualPropertyChanged("Data");
                }
            }
        }

        /// <inherited/>
        public override bool SupportsAnimation()
        {
            return false;
        }

        #endregion

        #region Protected Methods

        /// <inherited/>
        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            if (maskBitmapSource != null)
            {
                // The drawing size is the bitmap's pixel count, one unit per pixel, with no
                // stretching to the rectangle's own size.
                drawingContext.DrawImage(maskBitmapSource, new Rect(Left, Top, maskBitmapSource.PixelWidth, maskBitmapSource.PixelHeight));
            }
        }
        #endregion
        private void ConvertDataToMaskBitmap()
        {
            // A null Data returns early and keeps any mask built before.
            if(Data==null) return;
            BitmapSource dataBitmapSource = null;
            var dataAsImageSource= Data as ImageSource;
            if (dataAsImageSource!=null)
            {
                var image = new Image();
                image.Source = dataAsImageSource;//Data is of type ImageSource
                // The Image control is laid out at the source's size and rendered into a 96 DPI
                // Pbgra32 bitmap. The cast to int truncates fractional sizes.
                image.Arrange(new Rect(0, 0, dataAsImageSource.Width, dataAsImageSource.Height));
                image.UpdateLayout();
                var renderTargetBitmap = new RenderTargetBitmap((int)dataAsImageSource.Width, (int)dataAsImageSource.Height, 96, 96, PixelFormats.Pbgra32);
                renderTargetBitmap.Render(image);
                dataBitmapSource = renderTargetBitmap;
            }
            else
            {
                // An ImageDocument is reached only when Data is not already an accessor. Any other
                // type leaves dataBitmapSource null, so no mask is built.
                ImageAccessor accessor = Data as ImageAccessor;
                if (accessor==null)
                {
                    var imageDoc = Data as ImageDocument;
                    if (imageDoc!=null)
                    {
                        accessor = imageDoc.CreateAccessor();//Data is of type ImageDocument
                    }
                }
                if (accessor!=null)//Data is of type ImageAccessor
                {
                    dataBitmapSource = accessor.GetBitmapSource();
                }
            }

            if (dataBitmapSource!=null)
            {
                int bitsPerPixel_Src = dataBitmapSource.Format.BitsPerPixel;
                // Stride rounds the row's bits up to whole bytes, for example 10 pixels at 1 bit
                // gives (10 + 7) / 8 = 2 bytes.
                int stride_Src = (dataBitmapSource.PixelWidth * dataBitmapSource.Format.BitsPerPixel + 7) / 8;
                byte[] pixels_Src = new byte[stride_Src * dataBitmapSource.PixelHeight];
                dataBitmapSource.CopyPixels(pixels_Src, stride_Src, 0);

                var pixelWidth = dataBitmapSource.PixelWidth;
                var pixelHeight = dataBitmapSource.PixelHeight;
                var pixelFormat = PixelFormats.Bgra32;
                int stride = (pixelWidth * pixelFormat.BitsPerPixel + 7) / 8;
                // The new array is zero-filled, so a pixel's alpha stays 0 (fully transparent)
                // unless it is set below.
                byte[] outputPixels = new byte[stride * pixelHeight];

                // Foreground must be a SolidColorBrush. Otherwise the cast yields null and reading
                // Color throws.
                var color = (Foreground as SolidColorBrush)!.Color;
                // Opacity maps to a byte alpha, for example 0.5 gives 127.
                var alpha = (byte)(255 * Opacity);

                // Process pixels
                for (int y = 0; y < pixelHeight; y++)
                {
                    int rowOffset_Src = y * stride_Src;
                    int rowOffset = y * stride;
                    for (int x = 0; x < pixelWidth; x++)
                    {
                        int pixelOffset_Src = (x * bitsPerPixel_Src) / 8;
                        // Each output pixel is 4 bytes, so this is 4 * x.
                        int pixelOffset = (x * pixelFormat.BitsPerPixel + 7) / 8;
                        int idx_Src = rowOffset_Src + pixelOffset_Src;
                        int idx = rowOffset + pixelOffset;

                        // Read the original pixel value (assuming grayscale)
                        int value = 0;
                        // Sources of 24 bits or more are treated as non-zero if any of the first
                        // three channel bytes is non-zero; 8 to 23 bit formats read only the first
                        // byte, and formats below 8 bits read the pixel's own bits.
                        if (bitsPerPixel_Src >= 24)
                        {
                            // The three bytes add up to at most 765, and any non-zero byte makes
                            // the sum positive. A 32-bit source's fourth byte is ignored.
                            value = pixels_Src[idx_Src] + pixels_Src[idx_Src + 1] + pixels_Src[idx_Src + 2];
                        }
                        else if (bitsPerPixel_Src < 8)
                        {
                            // Sub-byte pixels are packed from the high bit. At 1 bit per pixel, x
                            // = 3 gives shift 8 - 1 - 3 = 4, and the mask 1 keeps that single bit.
                            int shift_Src = 8 - bitsPerPixel_Src - (x * bitsPerPixel_Src) % 8;
                            value = (pixels_Src[idx_Src] >> shift_Src) & ((1 << bitsPerPixel_Src) - 1);
                        }
                        else
                        {
                            value = pixels_Src[idx_Src];
                        }
                        outputPixels[idx] = color.B;         // B
                        outputPixels[idx + 1] = color.G;     // G
                        outputPixels[idx + 2] = color.R;     // R
                        // Only non-zero source pixels become visible. Zero pixels keep the colour
                        // bytes but stay transparent.
                        if (value > 0)
                        {
                            outputPixels[idx + 3] = alpha;
                        }
                    }
                }

                // Create BitmapSource
                maskBitmapSource = BitmapSource.Create(
                    pixelWidth,
                    pixelHeight,
                    96,
                    96,
                    pixelFormat,
                    null,
                    outputPixels,
                    stride
                );
                // Freezing makes the cached bitmap unmodifiable and usable from any thread during
                // rendering.
                maskBitmapSource.Freeze();
            }
        }
    }
}
