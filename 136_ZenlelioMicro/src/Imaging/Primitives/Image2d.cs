/*
 * Manages one two-dimensional pixel buffer that can carry a border of extra rows and columns
 * around the inner image. The buffer lives in private memory (managed or unmanaged) or in memory
 * attached from elsewhere, and a table of per-row pointers is built over it. The memory is
 * allocated lazily, and its address is pinned only while BeginAccess calls outnumber EndAccess
 * calls. Callers must bracket GetDataBuffer, GetDataLines and Data with BeginAccess and EndAccess.
 * The public methods fill that buffer from accessors, sub-blocks, bitmaps, other images or a small
 * binary file, split colour channels, fill borders and write pixels back out. The arithmetic
 * operators hand images to a processing routine looked up by reflection.
 */
namespace Zenlelio.Micro.Imaging.Primitives
{
    using Microsoft.Extensions.Logging;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Interfaces;
    using Zenlelio.Micro.Processing.Primitives;
    using Zenlelio.Micro.Utilities;
    using Zenlelio.Micro.Win32;

    /// <summary>
    /// Provides access to image data stored in unmanaged memory.
    /// </summary>
    [DebuggerDisplay("Image2d Name: {Name} [{width} x {height}]: {pixelType} Bytes: {BufferSize} Disposed: {isDisposed} Border: {Border}")]
    public class Image2d : IImage2d, ISupportsUnsafeAccess, IDisposable, IImage2dExtensions, INotifyPropertyChanged
    {
        /// <summary>
        /// Passed boxed to the processing routine by Arithmetic. Each operator overload picks the
        /// value, and scalar subtraction and division are rewritten as Addition and Multiplication.
        /// </summary>
        private enum Operation { Addition, Subtraction, Multiplication, Division };

        /// <summary>
        /// One logger shared by all instances. Save and Load use it for trace messages and for the
        /// exceptions they swallow, and AllocateDataBuffer uses it for its error message.
        /// </summary>
        private static readonly ILogger log = new Logger(typeof(Image2d));
        /// <summary>
        /// Set only by CreateProxy. Dispose clears PreventSwapOut on it and calls Unlock, which
        /// releases the lock CreateProxy took.
        /// </summary>
        private ImageSubBlock proxySubblock;
        /// <summary>
        /// Memory object holding the pixel bytes, including the border. It either comes from
        /// AllocatePrivateMemory or is attached by AttachExternalMemory, and isDataOwner records
        /// which.
        /// </summary>
        private ISupportsUnsafeAccess dataBufferMemory;
        /// <summary>
        /// Address obtained from dataBufferMemory by LockDataBuffer. IntPtr.Zero means no pointer
        /// is currently held, and UnlockDataBuffer resets it to that after releasing the pointer.
        /// </summary>
        private IntPtr dataBuffer;
        /// <summary>
        /// When false, the next EnsureDataBuffer allocates new memory. InvalidateDataBuffer clears
        /// it only for owned memory, so attached memory is kept across re-initialisation.
        /// </summary>
        private bool dataBufferValid;
        /// <summary>
        /// Holds TotalHeight pointers, one per row including border rows. Each pointer addresses
        /// the first pixel right of the left border in its row.
        /// </summary>
        private ISupportsUnsafeAccess dataLinesWithBorderMemory;
        private IntPtr dataLinesWithBorder;
        /// <summary>
        /// The row table advanced by border.Top entries. Index 0 is the first inner row, and
        /// negative indices down to -Top reach the top border rows.
        /// </summary>
        private IntPtr dataLines;
        /// <summary>
        /// Cleared whenever the geometry or the buffer address changes, so that EnsureDataLines
        /// rebuilds the row table before the next GetDataLines.
        /// </summary>
        private bool dataLinesValid;

        private bool isDisposed;
        /// <summary>
        /// Value written by Clear() and by AllocateDataBuffer into every freshly allocated buffer.
        /// When it is null, Clear(object) zero-fills instead.
        /// </summary>
        private object initPixel;
        /// <summary>
        /// Depth of nested BeginAccess calls. Pointers to the pixel memory and the row table are
        /// released only when EndAccess brings it back to zero.
        /// </summary>
        private int accessCounter;

        private PixelType pixelType;
        /// <summary>
        /// Source metadata (pixel type, origin, full size, plane). Initialize and the
        /// InitializeFrom overloads set these, and they never affect the buffer layout.
        /// </summary>
        private PixelType pixelTypeOrg;
        private int pixelPlane;
        private int width;
        private int height;
        private Image2dBorder border;
        private int leftOrg;
        private int topOrg;
        private int widthOrg;
        private int heightOrg;
        private string name;
        private Int32Rect sourceRect;
        private ImageComponent imageComponent;

        /// <summary>
        /// Shared counter for ImageId values. Image2d(object) draws from it with
        /// Interlocked.Increment, so concurrent constructions still get distinct ids.
        /// </summary>
        private static long debugId;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Image2d() : this((string)null)
        {
        }

        /// <summary>
        /// Only constructors that chain through Image2d(object) assign an id. Those chaining
        /// through Image2d(string) leave ImageId at long.MaxValue.
        /// </summary>
        private long localId = long.MaxValue;
        /// <summary>
        /// True until AttachExternalMemory runs. While false, the buffer is never reallocated,
        /// disposed or cropped by this instance.
        /// </summary>
        private bool isDataOwner = true;
        /// <summary>
        /// Serialises BeginAccess, EndAccess, building the row table in GetDataLines, and
        /// DisposePrivateMemory.
        /// </summary>
        private object syncObject = new object();

        /// <summary>
        /// Constructor with an initial pixel value.
        /// </summary>
        public Image2d(object initPixel)
        {
            this.localId = Interlocked.Increment(ref debugId);
            this.initPixel = initPixel;
        }

        /// <summary>
        /// Constructorise.
        /// </summary>
        public Image2d(int width, int height, PixelType pixelType) : this((string)null)
        {
            // Initialize records only the geometry. Memory is allocated later, on the first
            // BeginAccess or GetDataBuffer.
            this.Initialize(width, height, pixelType);
        }

        /// <summary>
        /// Constructorise.
        /// </summary>
        public Image2d(int width, int height, PixelType pixelType, object initPixel) : this(initPixel)
        {
            // Because initPixel is set first, the buffer that is allocated later gets filled with
            // it by AllocateDataBuffer.
            this.Initialize(width, height, pixelType);
        }

        /// <summary>
        /// Constructorise.
        /// </summary>
        public Image2d(int width, int height, PixelType pixelType, Image2dBorder border) : this((string)null)
        {
            this.Initialize(width, height, pixelType, border);
        }

        /// <summary>
        /// Constructorise.
        /// </summary>
        public Image2d(int width, int height, PixelType pixelType, Image2dBorder border, object initPixel = null) : this(initPixel)
        {
            // A call with exactly four arguments binds to the overload above rather than this one,
            // so it gets no ImageId.
            this.Initialize(width, height, pixelType, border);
        }

        /// <summary>
        /// Defines for all instances of Image2d if a wrong ordering of BeginAccess and EndAccess should throw an exception or not.
        /// Default: False.
        /// </summary>
        public static bool ThrowOnAccessInconsistency
        { get; set; }

        /// <summary>
        /// Defines if the data for this instance should be kept in managed memory.
        /// Default: False.
        /// </summary>
        public bool UseManagedMemory
        { get; set; }

        /// <summary>
        /// Gets the image id.
        /// </summary>
        public long ImageId
        {
            get
            {
                return this.localId;
            }
        }

        /// <summary>
        /// Gets the current access counter.
        /// </summary>
        public int AccessCounter
        {
            get
            {
                return this.accessCounter;
            }
        }

        /// <summary>
        /// Gets the result of GetDataBuffer() with border information.
        /// </summary>
        public Image2dData Data
        {
            get
            {
                // The check fires only when the static ThrowOnAccessInconsistency is set.
                // Otherwise the snapshot is built anyway, and GetDataLines starts an access
                // itself.
                if (this.accessCounter < 1 && ThrowOnAccessInconsistency)
                {
                    throw new InvalidOperationException("BeginAccess was not called");
                }

                // A snapshot of the geometry plus the inner-row pointer from GetDataLines. Owner
                // lets the consumer reach this image. The pointers inside stay meaningful only
                // while an access is held.
                return new Image2dData
                {
                    width = this.width,
                    height = this.height,
                    pixelType = (int)this.pixelType,
                    dataLines = this.GetDataLines(),
                    border = this.border,
                    leftOrg = this.leftOrg,
                    topOrg = this.topOrg,
                    widthOrg = this.widthOrg,
                    heightOrg = this.heightOrg,
                    Owner = this,
                };
            }
        }

        /// <summary>
        /// Gets the pixeltype of the image2d.
        /// </summary>
        public PixelType PixelType
        {
            get
            {
                return this.pixelType;
            }
        }

        /// <summary>
        /// Gets the width including borders.
        /// </summary>
        public int TotalWidth
        {
            get
            {
                // Example: width 100 with a border of 2 on the left and right gives 104.
                return this.width + this.border.TotalWidth;
            }
        }

        /// <summary>
        /// Gets the height including borders.
        /// </summary>
        public int TotalHeight
        {
            get
            {
                return this.height + this.border.TotalHeight;
            }
        }

        /// <summary>
        /// Gets the width without borders.
        /// </summary>
        public int Width
        {
            get
            {
                return this.width;
            }
        }

        /// <summary>
        /// Gets the height without borders.
        /// </summary>
        public int Height
        {
            get
            {
                return this.height;
            }
        }

        /// <summary>
        /// Gets the border.
        /// </summary>
        public Image2dBorder Border
        {
            get
            {
                return this.border;
            }
        }

        /// <summary>
        /// Gets the stride in bytes.
        /// </summary>
        public int Stride
        {
            get
            {
                // Rows are packed without padding. Example: 104 total pixels of Bgr24 at 3 bytes
                // each give a stride of 312 bytes.
                return this.TotalWidth * PixelHelper.GetBytesPerPixel(this.PixelType);
            }
        }

        /// <summary>
        /// Gets the size in bytes of the buffer
        /// (including borders).
        /// </summary>
        public int BufferSize
        {
            get
            {
                // This is an int product. Initialize rejects any geometry whose byte count exceeds
                // Int32.MaxValue, so the product stays in range for images sized through it.
                return this.Stride * this.TotalHeight;
            }
        }

        /// <summary>
        /// Gets the length in bytes of the buffer
        /// (including borders).
        /// </summary>
        public ulong ByteLength
        {
            get
            {
                // Same value as BufferSize but computed in ulong. Clear(int) uses it as the
                // zero-fill length.
                return (ulong)this.Stride * (ulong)this.TotalHeight;
            }
        }

        /// <summary>
        /// Gets the stride which is expected from an image accessor
        /// aligned with the start of the image buffer including border.
        /// Empty pixels are added for alignment when required.
        /// </summary>
        public int WidthInBytes
        {
            get
            {
                // Computed exactly like Stride, so the two always agree.
                return this.TotalWidth * PixelHelper.GetBytesPerPixel(this.PixelType);
            }
        }

        /// <summary>
        /// Gets the offset in bytes from the start of the image buffer including border
        /// to the start of the image buffer without border.
        /// </summary>
        public int OffsetInBytes
        {
            get
            {
                int nPixelSize = PixelHelper.GetBytesPerPixel(this.PixelType);
                // Example: Bgr24 with border top 2 and left 2 and a WidthInBytes of 312 gives
                // 2*312 + 2*3 = 630 bytes.
                int bufferOffset = this.Border.Top * this.WidthInBytes + this.Border.Left * nPixelSize;
                return bufferOffset;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the image buffer is empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // Uses total sizes, so an image with zero inner size but a non-zero border is not
                // empty.
                return this.TotalWidth == 0 || this.TotalHeight == 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the image has been disposed.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                return this.isDisposed;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the image has data attached.
        /// </summary>
        public bool IsMemoryAllocated
        {
            get
            {
                // Mirrors dataBufferValid, which EnsureDataBuffer sets just before allocating and
                // AttachExternalMemory sets on attach.
                return this.dataBufferValid;
            }
        }

        /// <summary>
        /// Gets or sets the pixel type of the source.
        /// </summary>
        public PixelType PixelTypeOrg
        {
            get
            {
                return this.pixelTypeOrg;
            }

            set
            {
                this.pixelTypeOrg = value;
            }
        }

        /// <summary>
        /// Gets or sets the pixelPlane.
        /// </summary>
        public int PixelPlane
        {
            get
            {
                return this.pixelPlane;
            }

            set
            {
                this.pixelPlane = value;
            }
        }

        /// <summary>
        /// Gets or sets the LeftOrg.
        /// </summary>
        public int LeftOrg
        {
            get
            {
                return this.leftOrg;
            }

            set
            {
                this.leftOrg = value;
            }
        }

        /// <summary>
        /// Gets or sets the TopOrg.
        /// </summary>
        public int TopOrg
        {
            get
            {
                return this.topOrg;
            }

            set
            {
                this.topOrg = value;
            }
        }

        /// <summary>
        /// Gets or sets the WidthOrg.
        /// </summary>
        public int WidthOrg
        {
            get
            {
                return this.widthOrg;
            }

            set
            {
                this.widthOrg = value;
            }
        }

        /// <summary>
        /// Gets or sets the HeightOrg.
        /// </summary>
        public int HeightOrg
        {
            get
            {
                return this.heightOrg;
            }

            set
            {
                this.heightOrg = value;
            }
        }

        /// <summary>
        ///  Initialization for Images[3] (RGB) of correct sizes and content from ImageAccessor.
        /// </summary>
        public static void InitializeFrom(Image2d[] images, ImageAccessor imageAccessor, Int32Rect sourceRect, Image2dBorder border, Image2dInitializeModes modes, PixelType pixelType)
        {
            // The three empty rectangles make the full overload use its defaults: the whole
            // source, and a destination sized from the source.
            Image2d.InitializeFrom(images, imageAccessor, sourceRect, border, modes, pixelType, Int32Rect.Empty, Int32Rect.Empty, Int32Rect.Empty);
        }

        /// <summary>
        ///  Initialization for Images[3] (B,G,R) of correct sizes and content from ImageAccessor.
        /// </summary>
        public static unsafe void InitializeFrom(Image2d[] images, ImageAccessor imageAccessor, Int32Rect sourceRect, Image2dBorder border, Image2dInitializeModes modes, PixelType pixelType, Int32Rect destinationRect, Int32Rect sourceClipRect, Int32Rect destinationClipRect)
        {
            // Exactly three target images are required. Any other count returns without touching
            // them.
            if (images.Length != 3)
            {
                return;
            }

            switch (imageAccessor.PixelType)
            {
                // Only color pixel types are supported so far
                case PixelType.Bgr24:
                // Only these four colour accessor types are accepted. For any other type the
                // method returns silently.
                case PixelType.Bgr48:
                case PixelType.Bgra32:
                case PixelType.Bgr96Float:
                    break;
                default:
                    return;
            }

            // Do the equal stuff
            if (sourceRect.IsEmpty)
            {
                // An empty source rectangle means the whole accessor.
                sourceRect = new Int32Rect(0, 0, imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY);
            }

            // The full accessor area. Border handling uses it to decide which source pixels really
            // exist.
            var totalRect = new Int32Rect(0, 0, imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY);

            // Kept unchanged so that every image in the loop is sized from the caller's request,
            // while sourceRect and border are rewritten inside the loop.
            var requestedRect = sourceRect;
            var requestedBorder = border;

            // expand image by border if it should not be fully copied
            for (int i = 0; i < images.Length; i++)
            {
                var image = images[i];
                // Sizes the image to the requested rectangle plus border. The rectangle's X and Y
                // become LeftOrg and TopOrg.
                image.Initialize(requestedRect, pixelType, requestedBorder);

                // store the size of the complete input image
                image.WidthOrg = totalRect.Width;
                image.HeightOrg = totalRect.Height;
                image.PixelTypeOrg = imageAccessor.PixelType;

                // A zero-sized request stops here, after the images are sized but before any copy
                // or BeginAccess.
                if (image.Width == 0 || image.Height == 0)
                {
                    return;
                }

                // Without CopyContent the images are only sized. The copy below still runs, using
                // the caller's unadjusted rectangles.
                if ((modes & Image2dInitializeModes.CopyContent) != 0)
                {
                    // A filled border must not be larger than the source image
                    if (!requestedBorder.IsEmpty)
                    {
                        Image2dBorder originalBorder = requestedBorder;
                        // StripBorder and GetModifiedBorder may change the requested border to fit
                        // the source. A changed border means a different total size, so the buffer
                        // and row table are invalidated and the next access reallocates.
                        border = FillBorders.StripBorder(requestedBorder, requestedRect, totalRect);
                        FillBorders.CheckBorder(border, requestedRect, totalRect);
                        image.border = FillBorders.GetModifiedBorder(border, requestedRect, totalRect);
                        if (image.border != originalBorder)
                        {
                            image.InvalidateDataBuffer();
                            image.InvalidateDataLines();
                        }

                        // Widens the source by the adjusted border so that border pixels are read
                        // from the source. Example: request (10,10,100,80) with border 2 gives
                        // (8,8,104,84).
                        sourceRect = new Int32Rect(requestedRect.X - image.border.left, requestedRect.Y - image.border.top, requestedRect.Width + image.border.TotalWidth, requestedRect.Height + image.border.TotalHeight);
                    }

                    // With DataInit, each image is filled with its own initPixel before the copy
                    // overwrites the copied area.
                    if ((modes & Image2dInitializeModes.DataInit) != 0)
                    {
                        image.Clear(image.initPixel);
                    }

                    // Filled only once, from the first image, because the rectangle is no longer
                    // empty afterwards.
                    if (destinationRect.IsEmpty)
                    {
                        destinationRect = new Int32Rect(0, 0, sourceRect.Width, sourceRect.Height);
                    }
                }
            }

            // Counts the successful BeginAccess calls so that the finally block ends exactly
            // those, even if a later image fails.
            int accessCount = 0;
            try
            {
                SubsetBounds sourceBounds = new SubsetBounds(sourceRect);

                IntPtr[] dataBuffer = new IntPtr[3];

                // validate all images and get the data
                int bufferSize = 0;
                // The first image fixes the expected size and stride. A mismatch in a later image
                // returns early, and the finally block still ends every access begun.
                int stride = 0;
                for (int imageIndex = 0; imageIndex < images.Length; imageIndex++)
                {
                    var image = images[imageIndex];
                    image.BeginAccess();
                    accessCount++;
                    dataBuffer[imageIndex] = image.GetDataBuffer();

                    // check if all images are consistent
                    if (imageIndex == 0)
                    {
                        bufferSize = image.BufferSize;
                        stride = image.Stride;
                    }
                    else
                    {
                        if (bufferSize != image.BufferSize)
                        {
                            return;
                        }

                        if (stride != image.Stride)
                        {
                            return;
                        }
                    }
                }

                // also lock the data of the accessor and do copy data of accessor into this Image2d
                using (new ImageDataLock(images))
                {
                    // A pinned array of three pointers, one per destination image. It is passed to
                    // the accessor as a single address together with one image's size and stride.
                    fixed (byte* pDestinationBuffers = new byte[images.Length * IntPtr.Size])
                    {
                        for (int imageIndex = 0; imageIndex < images.Length; imageIndex++)
                        {
                            *((IntPtr*)pDestinationBuffers + imageIndex) = images[imageIndex].GetDataBuffer();
                        }

                        // Int32.MaxValue as the component differs from the single-image overload,
                        // which passes a component index of 0 or more or no mapping at all.
                        DataMapping pixelMapping = new DataMapping();
                        pixelMapping.PixelComponent = Int32.MaxValue;

                        // Relative origin: sourceBounds is taken relative to the accessor's own
                        // bounds.
                        imageAccessor.CopyPixelsToBuffer(sourceBounds, sourceClipRect, (IntPtr)pDestinationBuffers, bufferSize, stride, pixelType, destinationRect, destinationClipRect, pixelMapping, BoundsOrigin.Relative);
                    }
                }
            }
            finally
            {
                // Each image whose access began is ended here, matching the BeginAccess calls in
                // the validation loop.
                for (int imageIndex = 0; imageIndex < accessCount; imageIndex++)
                {
                    var image = images[imageIndex];
                    image.EndAccess();
                }
            }

            // now fill size/position information for getting valid data values.
            // free border is filled with pixel from the original image.
            if (!border.IsEmpty)
            {
                // Runs only when a border exists. It uses the border as adjusted for the last
                // image and the widened sourceRect, with totalRect marking the real source pixels.
                for (int i = 0; i < images.Length; i++)
                {
                    var image = images[i];
                    image.InternalFillBorders(border, sourceRect, totalRect);
                }
            }
        }

        /// <summary>
        /// Splits given image into different components and merges them into an array of images.
        /// <param name="imageSrc">Source image to be splitted.</param>
        /// <param name="pixelComponentIndex">0..3 -> GetComponent(), -1 -> SplitComponents()</param>
        /// </summary>
        public static Image2d[] SplitComponents(Image2d imageSrc, int pixelComponentIndex = -1)
        {
            Image2d[] result = null;

            // Indices 0 to 3 pick one plane, and any negative value splits all planes.
            if (pixelComponentIndex > 3)
            {
                throw new ArgumentOutOfRangeException("pixelComponentIndex");
            }
            else if (pixelComponentIndex < 0)
            {
                // A scalar source yields a one-element array holding a clone, whatever index was
                // requested.
                if (PixelHelper.IsScalar(imageSrc.PixelType))
                {
                    result = new[] { imageSrc.Clone() };
                }
                else if (PixelHelper.GetIsColor(imageSrc.PixelType))
                {
                    // A colour source yields four images: three single planes and their mean,
                    // produced by the private SplitComponents. For types that are neither scalar
                    // nor colour, result stays null.
                    result = new Image2d[4];
                    for (int i = 0; i < 4; i++)
                    {
                        result[i] = new Image2d();
                    }

                    Image2d.SplitComponents(ref result, imageSrc);
                }
            }
            else
            {
                if (PixelHelper.IsScalar(imageSrc.PixelType))
                {
                    result = new[] { imageSrc.Clone() };
                }
                else if (PixelHelper.GetIsColor(imageSrc.PixelType))
                {
                    result = new Image2d[1];
                    result[0] = new Image2d();
                    // Sizes the destination to the source extent and border first. GetComponent
                    // refills it only for Bgr24 and Bgr48 sources, so other colour types keep this
                    // sized but uncopied image.
                    result[0].InitializeFrom(imageSrc, Image2dInitializeModes.ExtentWithBorder);

                    Image2d.GetComponent(ref result, imageSrc, pixelComponentIndex);
                }
            }

            return result;
        }

        /// <summary>
        /// Creates a sub-block of the given image.
        /// </summary>
        public static Image2d CreateProxy(ImageSubBlock imageSubBlock)
        {
            // The sub-block stays locked for the whole life of the proxy. The lock is released on
            // the two error paths here or later in Dispose.
            imageSubBlock.Lock();
            var data = imageSubBlock.BeginImageDataAccess();
            if (data == null)
            {
                imageSubBlock.Unlock();
                throw new ArgumentException("Image data has been disposed");
            }

            // Set for as long as the proxy exists. It is reset when the memory check fails and in
            // Dispose.
            data.PreventSwapOut = true;

            ISupportsUnsafeAccess memory = data.Memory as ISupportsUnsafeAccess;

            if (memory == null)
            {
                imageSubBlock.Unlock();
                data.PreventSwapOut = false;
                throw new ArgumentException("MemoryUnit does not implement ISupportsUnsafeAccess");
            }

            // The proxy has no border. Its size comes from the sub-block's pixel bounds, and the
            // constructor allocates nothing.
            Image2d result = new Image2d(imageSubBlock.PixelBounds.SizeX, imageSubBlock.PixelBounds.SizeY, imageSubBlock.PixelType, Image2dBorder.Empty);
            // Shares the sub-block's memory instead of copying it. The proxy is then not the data
            // owner and never frees that memory.
            result.AttachExternalMemory(memory);
            // Stored so that Dispose can undo the lock and PreventSwapOut.
            result.proxySubblock = imageSubBlock;

            return result;
        }

        /// <summary>
        /// Creates a subblock proxy of this image.
        /// </summary>
        public ImageSubBlock CreateSubblockProxy()
        {
            ImageSubBlock result = new ImageSubBlock();
            using (new ImageDataLock(this))
            {
                // The buffer must exist before it can be wrapped. When the memory object is not an
                // IMemoryUnit, null is returned and the new sub-block is dropped.
                this.EnsureDataBuffer();
                IMemoryUnit mu = this.dataBufferMemory as IMemoryUnit;

                if (mu == null)
                {
                    return null;
                }

                // The bounds cover only the inner width and height, without the border.
                SubsetBounds sb = new SubsetBounds(this.width, this.height);
                result.Initialize(this.PixelType, sb, sb, new BinaryData(mu));
                result.Data.PreventSwapOut = true;
            }

            return result;
        }

        /// <summary>
        /// Gets the first byte of the pixel data, after the upper left corner.
        /// </summary>
        public IntPtr GetDataBufferAtOffset()
        {
            // Uses OffsetInBytes. Example: with OffsetInBytes 630 the result is the buffer start
            // plus 630, the first inner pixel. BeginAccess must be active for the base pointer to
            // be non-zero.
            return this.GetDataBuffer() + this.OffsetInBytes;
        }

        /// <summary>
        /// Gets the number of bytes required for a single pixel.
        /// </summary>
        public int GetBytesPerPixel()
        {
            return PixelHelper.GetBytesPerPixel(this.PixelType);
        }

        /// <summary>
        /// Gets the number of bytes required for a line without considering borders.
        /// </summary>
        public int GetBytesPerLine()
        {
            // Excludes the border. Save uses it as the number of bytes copied per row.
            return PixelHelper.GetBytesPerPixel(this.PixelType) * this.Width;
        }

        /// <summary>
        /// Gets the number of bits required for a single pixel.
        /// </summary>
        public int GetBitsPerPixel()
        {
            return PixelHelper.GetBitsPerPixel(this.PixelType);
        }

        /// <summary>
        /// Gets the bounds of this image without border.
        /// </summary>
        public SubsetBounds GetBounds()
        {
            return new SubsetBounds(this.Width, this.Height);
        }

        /// <summary>
        /// Attaches external unmanaged memory to the image.
        /// Use this method only for unmanaged memory.
        /// </summary>
        public void AttachExternalMemory(ISupportsUnsafeAccess memory)
        {
            // Compares against the current geometry, so Initialize must come before attaching.
            // Example: 100x80 Gray8 with no border needs 8000 bytes, and less memory throws.
            if (this.BufferSize > (long)memory.ByteLength)
            {
                throw new ArgumentException("Memory size is too small");
            }

            this.dataBufferMemory = memory;
            // With isDataOwner false, InvalidateDataBuffer keeps the memory, AllocateDataBuffer
            // refuses to replace it, and DisposeDataBuffer only releases the pointer.
            this.isDataOwner = false;
            this.isDisposed = false;
            // Marking the buffer valid stops EnsureDataBuffer from allocating. Zeroing dataBuffer
            // makes the next LockDataBuffer acquire a pointer from the new memory.
            this.dataBufferValid = true;
            this.dataBuffer = IntPtr.Zero;
            this.InvalidateDataLines();
        }

        /// <summary>
        /// Initializes the image without border.
        /// The memorybuffer is reallocated only if size or type have changed.
        /// </summary>
        public void Initialize(int width, int height, PixelType pixelType)
        {
            this.Initialize(width, height, pixelType, Image2dBorder.Empty);
        }

        /// <summary>
        /// Initializes the image with border information.
        /// The memorybuffer is reallocated only if size or type have changed.
        /// The pixelplane is initilaized with -1.
        /// Changing the size after this call requires to use Initialize again.
        /// </summary>
        public void Initialize(int width, int height, PixelType pixelType, Image2dBorder border)
        {
            // The origin of the rectangle is 0,0, so LeftOrg and TopOrg become 0.
            this.Initialize(new Int32Rect(0, 0, width, height), pixelType, border);
        }

        /// <summary>
        /// Locks the image data in memory and access to all internal member variables of the image is safe.
        /// BeginAccess and EndAccess can be used more then once to avoid roundtrips between managed and unmanaged space.
        /// Internal used heap memory is allocated here.
        /// </summary>
        public void BeginAccess()
        {
            // Under the lock: the counter is raised, memory is allocated if needed, and a pointer
            // is acquired. LockDataBuffer acquires only while dataBuffer is zero, so nested calls
            // reuse the first pointer.
            lock (this.syncObject)
            {
                Interlocked.Increment(ref this.accessCounter);
                this.EnsureDataBuffer();
                this.LockDataBuffer();
            }
        }

        /// <summary>
        /// Releases all internal member variables. The internal heap buffer does not need to be freed yet.
        /// </summary>
        public void EndAccess()
        {
            lock (this.syncObject)
            {
                // Only the outermost EndAccess releases the pixel pointer and the row-table
                // pointer. The table's memory is kept, and a later LockDataBuffer invalidates it
                // because the new address may differ.
                if (Interlocked.Decrement(ref this.accessCounter) == 0)
                {
                    this.UnlockDataBuffer();
                    this.UnlockDataLines();
                }
            }
        }

        /// <summary>
        /// Returns the pointer to the image buffer.
        /// </summary>
        /// <remarks>This method requires that BeginAccess has been called.</remarks>
        public IntPtr GetDataBuffer()
        {
            // Unlike GetDataLines, this throws InvalidProgramException and never begins an access
            // itself. Without an active access, dataBuffer is IntPtr.Zero unless a pointer is held
            // some other way.
            if (this.accessCounter <= 0 && ThrowOnAccessInconsistency)
            {
                throw new InvalidProgramException("BeginAccess was not called!");
            }

            this.EnsureDataBuffer();
            return this.dataBuffer;
        }

        /// <summary>
        /// Gets the pointers to the image lines.
        /// </summary>
        public unsafe IntPtr[] GetDataLinesArray()
        {
            // One entry per inner row, each pointing past the left border. GetDataLines must
            // succeed, which requires or begins an access.
            IntPtr[] result = new IntPtr[this.Height];
            byte** pSrcLine = (byte**)this.GetDataLines();
            for (int i = 0; i < this.Height; i++)
            {
                result[i] = new IntPtr((void*)*(pSrcLine + i));
            }

            return result;
        }

        /// <summary>
        /// Reads the pixel value at the given position.
        /// </summary>
        public unsafe int GetPixel(int x, int y)
        {
            // Out-of-range coordinates return 0, which cannot be told apart from a stored 0.
            if (x < 0 || this.Width <= x || y < 0 || this.Height <= y)
            {
                return 0;
            }

            int result = 0;

            // Brackets its own access, so it works without the caller calling BeginAccess.
            this.BeginAccess();
            try
            {
                switch (this.pixelType)
                {
                    case PixelType.Gray8:
                        byte** pSrc8Line = (byte**)this.GetDataLines();
                        result = (int)(*(*(pSrc8Line + y) + x));
                        break;
                    case PixelType.Gray16:
                        ushort** pSrc16Line = (ushort**)this.GetDataLines();
                        result = (int)(*(*(pSrc16Line + y) + x));
                        break;
                    case PixelType.Gray32Float:
                        float** pSrc32Line = (float**)this.GetDataLines();
                        // The float value is converted by truncation toward zero, for example 2.9
                        // becomes 2.
                        result = (int)(*(*(pSrc32Line + y) + x));
                        break;
                    case PixelType.Bgr24:
                        byte** pSrc24Line = (byte**)this.GetDataLines();
                        // Returns the first byte of the 3-byte pixel at column x. Example: x = 4
                        // reads byte 12 of the row.
                        result = (int)((*(pSrc24Line + y)) [x * 3]);
                        break;
                    case PixelType.Bgr48:
                        ushort** pSrc48Line = (ushort**)this.GetDataLines();
                        // Returns the first 16-bit element of the pixel. Pixel types not listed
                        // return 0.
                        result = (int)(*(*(pSrc48Line + y) + x * 3));
                        break;
                    default:
                        break;
                }
            }
            finally
            {
                this.EndAccess();
            }

            return result;
        }

        /// <summary>
        /// Reads the pixel value as float value at the given position.
        /// </summary>
        public unsafe float GetPixelAsFloat(int x, int y)
        {
            if (x < 0 || this.Width <= x || y < 0 || this.Height <= y)
            {
                return 0;
            }

            // Only Gray32Float images give values. All other pixel types return 0.
            if (this.pixelType != PixelType.Gray32Float)
            {
                return 0;
            }

            // No BeginAccess here. GetDataLines supplies the access when
            // ThrowOnAccessInconsistency is false and throws otherwise.
            float** pSrc32Line = (float**)this.GetDataLines();
            return (*(*(pSrc32Line + y) + x));
        }

        /// <summary>
        /// Sets  the border of the image.
        /// Does not copy the pixel contents of the border.
        /// </summary>
        public void InflateSize(Image2dBorder deltaBorder)
        {
            if (deltaBorder.IsEmpty)
            {
                return;
            }

            // The delta may not exceed the existing border on any side, because this moves border
            // rows and columns into the inner area. Example: width 100 with border 2 on each side,
            // inflated by 2, gives width 104.
            if (deltaBorder.Left > this.border.Left || deltaBorder.Right > this.border.Right || deltaBorder.Top > this.border.Top || deltaBorder.Bottom > this.border.Bottom)
            {
                throw new ArgumentOutOfRangeException("deltaBorder", "deltaBorder must not be larger than the border of this image");
            }

            this.width += deltaBorder.TotalWidth;
            this.height += deltaBorder.TotalHeight;
            // The total size is unchanged, so only the row table needs rebuilding, because its
            // base pointer is shifted by border.Top.
            this.border.Deflate(deltaBorder);
            this.InvalidateDataLines();
        }

        /// <summary>
        ///  Sets the border of the image.
        ///  Does not copy the pixel contents of the border.
        /// </summary>
        public void InflateSize(int deltaBorder)
        {
            if (deltaBorder == 0)
            {
                return;
            }

            // A positive value inflates on all sides, and a negative value deflates by its
            // magnitude.
            if (deltaBorder > 0)
            {
                this.InflateSize(new Image2dBorder(deltaBorder));
                return;
            }

            this.DeflateSize(new Image2dBorder(-deltaBorder));
        }

        /// <summary>
        /// Sets the border of the image.
        /// Does not copy the pixel contents of the border.
        /// </summary>
        public void DeflateSize(Image2dBorder deltaBorder)
        {
            if (deltaBorder.IsEmpty)
            {
                return;
            }

            // At least one inner pixel must remain in each direction. Example: width 10 with a
            // delta of 5 on each side gives a TotalWidth of 10, which is not below 10, so it
            // throws.
            if (deltaBorder.TotalWidth >= this.width || deltaBorder.TotalHeight >= this.height)
            {
                throw new ArgumentOutOfRangeException("deltaBorder", String.Format("deltaBorder {0} is larger than the dimensions of this image {1}.", deltaBorder, this));
            }

            // Inner rows and columns become border. The buffer keeps its total size, and only the
            // row table is invalidated.
            this.width -= deltaBorder.TotalWidth;
            this.height -= deltaBorder.TotalHeight;
            this.border.Inflate(deltaBorder);
            this.InvalidateDataLines();
        }

        /// <summary>
        /// Sets the border of the image.
        /// Does not copy the pixel contents of the border.
        /// </summary>
        /// <param name="deltaBorder">Delta.</param>
        public void DeflateSize(int deltaBorder)
        {
            if (deltaBorder == 0)
            {
                return;
            }

            this.DeflateSize(new Image2dBorder(deltaBorder));
        }

        /// <summary>
        /// Returns a pointer to the lines including borders on the left and top edge.
        /// Line and column 0 point to the position of the image including border.
        /// </summary>
        /// <remarks> This method requires that BeginAccess has been called.</remarks>
        public IntPtr GetDataLines()
        {
            // Without an active access this throws when ThrowOnAccessInconsistency is set.
            // Otherwise it calls BeginAccess on the caller's behalf, which raises the counter.
            if (this.accessCounter < 1)
            {
                if (ThrowOnAccessInconsistency)
                {
                    throw new InvalidOperationException("BeginAccess was not called");
                }
                else
                {
                    this.BeginAccess();
                }
            }

            // Checked after the access step, because BeginAccess may reallocate and reset
            // isDisposed through EnsureDataBuffer.
            if (this.isDisposed)
            {
                throw new ObjectDisposedException("Image2d");
            }

            // Building and locking the row table under syncObject keeps concurrent first callers
            // from building it twice.
            lock (this.syncObject)
            {
                this.EnsureDataLines();
                this.LockDataLines();
            }

            return this.dataLines;
        }

        /// <summary>
        /// Clears the image including border.
        /// </summary>
        public void Clear(int value)
        {
            try
            {
                this.BeginAccess();
                // Zero takes the byte fill over ByteLength. Any other value is converted by
                // PixelConverter.Fill for the current pixel type. Both cover the border too.
                if (value == 0)
                {
                    PixelConverter.FillByte(this.dataBuffer, (int)this.ByteLength, 0);
                    return;
                }

                PixelConverter.Fill(this.dataBuffer, this.BufferSize, this.PixelType, value);
            }
            finally
            {
                this.EndAccess();
            }
        }

        /// <summary>
        /// Clears the image including border.
        /// </summary>
        public void Clear(float value)
        {
            try
            {
                this.BeginAccess();
                // Magnitudes below 1e-8 count as zero and are byte-filled, so 1e-9 clears to
                // exactly 0.
                if (Math.Abs(value) < 0.00000001)
                {
                    PixelConverter.FillByte(this.dataBuffer, this.BufferSize, 0);
                    return;
                }

                PixelConverter.Fill(this.dataBuffer, this.BufferSize, this.PixelType, value);
            }
            finally
            {
                this.EndAccess();
            }
        }

        /// <summary>
        /// Clears the image including border.
        /// </summary>
        public void Clear(object pixel)
        {
            try
            {
                this.BeginAccess();

                // A null pixel, including an unset initPixel, zero-fills the whole buffer.
                if (pixel == null)
                {
                    PixelConverter.FillByte(this.dataBuffer, this.BufferSize, 0);
                    return;
                }

                var pixelType = pixel.GetType();
                // A float NaN fills only Gray32Float and Bgr96Float images. Images of any other
                // type are left unchanged.
                if (pixelType == typeof(float) && float.IsNaN((float)pixel))
                {
                    switch (this.PixelType)
                    {
                        case PixelType.Gray32Float:
                            PixelConverter.Fill(this.dataBuffer, this.BufferSize, this.PixelType, float.NaN);
                            break;
                        case PixelType.Bgr96Float:
                            PixelConverter.Fill(this.dataBuffer, this.BufferSize, this.PixelType, float.NaN, float.NaN, float.NaN);
                            break;
                    }
                    return;
                }

                // Dispatches on the simple type name. A boxed type not listed, such as a plain
                // float 5.0f (name Single), falls to the default and zero-fills.
                switch (pixel.GetType().Name)
                {
                    case "Gray8Pixel":
                        PixelConverter.Fill(this.dataBuffer, this.BufferSize, this.PixelType, (int)((Gray8Pixel)pixel).Value);
                        break;
                    case "Gray16Pixel":
                        PixelConverter.Fill(this.dataBuffer, this.BufferSize, this.PixelType, (int)((Gray16Pixel)pixel).Value);
                        break;
                    case "Gray32FloatPixel":
                        PixelConverter.Fill(this.dataBuffer, this.BufferSize, this.PixelType, ((Gray32FloatPixel)pixel).Value);
                        break;
                    case "Gray64ComplexFloatPixel":
                        PixelConverter.Fill(this.dataBuffer, this.BufferSize, this.PixelType, ((Gray64ComplexFloatPixel)pixel).Real, ((Gray64ComplexFloatPixel)pixel).Imaginary);
                        break;

                    case "Bgra32Pixel":
                        // The alpha channel of Bgra32Pixel is not passed to Fill.
                        PixelConverter.Fill(this.dataBuffer, this.BufferSize, this.PixelType, ((Bgra32Pixel)pixel).Red, ((Bgra32Pixel)pixel).Green, ((Bgra32Pixel)pixel).Blue);
                        break;
                    case "Bgr24Pixel":
                        PixelConverter.Fill(this.dataBuffer, this.BufferSize, this.PixelType, ((Bgr24Pixel)pixel).Red, ((Bgr24Pixel)pixel).Green, ((Bgr24Pixel)pixel).Blue);
                        break;
                    case "Bgr48Pixel":
                        PixelConverter.Fill(this.dataBuffer, this.BufferSize, this.PixelType, ((Bgr48Pixel)pixel).Red, ((Bgr48Pixel)pixel).Green, ((Bgr48Pixel)pixel).Blue);
                        break;
                    case "Bgr96FloatPixel":
                        PixelConverter.Fill(this.dataBuffer, this.BufferSize, this.PixelType, ((Bgr96FloatPixel)pixel).Red, ((Bgr96FloatPixel)pixel).Green, ((Bgr96FloatPixel)pixel).Blue);
                        break;
                    case "Bgr192ComplexFloatPixel":
                        PixelConverter.Fill(this.dataBuffer, this.BufferSize, this.PixelType, ((Bgr192ComplexFloatPixel)pixel).RealRed, ((Bgr192ComplexFloatPixel)pixel).ImaginaryRed, ((Bgr192ComplexFloatPixel)pixel).RealGreen, ((Bgr192ComplexFloatPixel)pixel).ImaginaryGreen, ((Bgr192ComplexFloatPixel)pixel).RealBlue, ((Bgr192ComplexFloatPixel)pixel).ImaginaryBlue);
                        break;
                    default:
                        PixelConverter.FillByte(this.dataBuffer, this.BufferSize, 0);
                        break;
                }
            }
            finally
            {
                this.EndAccess();
            }
        }

        /// <summary>
        /// Clears the image including border.
        /// </summary>
        public void Clear()
        {
            this.Clear(this.initPixel);
        }

        /// <summary>
        /// Clones this image to another object.
        /// </summary>
        public Image2d Clone()
        {
            Image2d result = new Image2d();
            // Mode All copies the border pixels and the border mode as well as the inner pixels.
            result.InitializeFrom(this, Image2dInitializeModes.All);
            return result;
        }

        /// <summary>
        /// Releases all resources.
        /// </summary>
        public void Dispose()
        {
            if (!this.isDisposed)
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Copies a section of the given <paramref name="imageAccessor"/> into this image.
        /// </summary>
        public void InitializeFrom(ImageAccessor imageAccessor, Int32Rect sourceRect, Image2dBorder border, Image2dInitializeModes modes, PixelType pixelType)
        {
            this.InitializeFrom(imageAccessor, sourceRect, border, modes, pixelType, -1, Int32Rect.Empty, Int32Rect.Empty, Int32Rect.Empty);
        }

        /// <summary>
        /// Copies a section of the given <paramref name="imageAccessor"/> into this image.
        /// </summary>
        public void InitializeFrom(ImageAccessor imageAccessor, Int32Rect sourceRect, Image2dBorder border, Image2dInitializeModes modes, PixelType pixelType, int pixelComponentIndex)
        {
            this.InitializeFrom(imageAccessor, sourceRect, border, modes, pixelType, pixelComponentIndex, Int32Rect.Empty, Int32Rect.Empty, Int32Rect.Empty);
        }

        /// <summary>
        /// Copies a section of the given <paramref name="imageAccessor"/> into this image.
        /// </summary>
        public void InitializeFrom(ImageAccessor imageAccessor, Int32Rect sourceRect, Image2dBorder border, Image2dInitializeModes modes, PixelType pixelType, int pixelComponentIndex, Int32Rect destinationRect, Int32Rect sourceClipRect, Int32Rect destinationClipRect)
        {
            // An empty source means the whole accessor. totalRect always marks the full accessor
            // as the real pixels available.
            if (sourceRect.IsEmpty)
            {
                sourceRect = new Int32Rect(0, 0, imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY);
            }

            var totalRect = new Int32Rect(0, 0, imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY);
            this.Initialize(sourceRect, pixelType, border);

            // wird gleiche Groesse wie das ganze Sourcebild angenommen, wenn sourcerect von aussen nicht gesetzt wird
            this.WidthOrg = totalRect.Width;
            this.HeightOrg = totalRect.Height;
            this.PixelTypeOrg = imageAccessor.PixelType;

            // A zero-sized request leaves the image sized but copies nothing.
            if (this.Width == 0 || this.Height == 0)
            {
                return;
            }

            // Without CopyContent the call only sizes the image.
            if ((modes & Image2dInitializeModes.CopyContent) != 0)
            {
                if (!border.IsEmpty)
                {
                    // A filled border must not be larger than the source image
                    Image2dBorder originalBorder = border;
                    // The border may be shrunk or changed to fit the source. A changed border
                    // changes the total size, so the buffer and row table are rebuilt before the
                    // copy.
                    border = FillBorders.StripBorder(border, sourceRect, totalRect);

                    FillBorders.CheckBorder(border, sourceRect, totalRect);
                    this.border = FillBorders.GetModifiedBorder(border, sourceRect, totalRect);
                    if (this.border != originalBorder)
                    {
                        this.InvalidateDataBuffer();
                        this.InvalidateDataLines();
                    }

                    // Example: source (10,10,100,80) with a border of 2 gives (8,8,104,84), so the
                    // copy also fills the border from real pixels.
                    sourceRect = new Int32Rect(sourceRect.X - this.border.left, sourceRect.Y - this.border.top, sourceRect.Width + this.border.TotalWidth, sourceRect.Height + this.border.TotalHeight);
                }

                var subsetBounds = new SubsetBounds(sourceRect);

                if ((modes & Image2dInitializeModes.DataInit) != 0)
                {
                    // Filling with initPixel before the copy gives a defined value to destination
                    // areas the copy does not reach.
                    this.Clear(this.initPixel);
                }

                if (destinationRect.IsEmpty)
                {
                    destinationRect = new Int32Rect(0, 0, sourceRect.Width, sourceRect.Height);
                }

                try
                {
                    this.BeginAccess();

                    DataMapping pixelMapping = null;
                    // A non-negative index copies one component of each pixel. The default of -1
                    // passes no mapping and copies whole pixels.
                    if (pixelComponentIndex >= 0)
                    {
                        pixelMapping = new DataMapping();
                        pixelMapping.PixelComponent = pixelComponentIndex;
                    }

                    imageAccessor.CopyPixelsToBuffer(subsetBounds, sourceClipRect, this.dataBuffer, this.BufferSize, this.Stride, pixelType, destinationRect, destinationClipRect, pixelMapping, BoundsOrigin.Relative);
                }
                finally
                {
                    this.EndAccess();
                }

                if (!border.IsEmpty)
                {
                    // fill the border
                    if ((modes & Image2dInitializeModes.AllowAccessorBorderAccess) != 0 && imageAccessor.Container != null)
                    {
                        // With AllowAccessorBorderAccess, the valid area becomes the container's
                        // sub-block bounds, shifted to the accessor's coordinates. Pixels outside
                        // the accessor but inside the container then count as real.
                        SubsetBounds sb = imageAccessor.GetSubBlocks().Bounds.Clone();
                        sb.OffsetNegative(imageAccessor.Bounds);

                        totalRect = new Int32Rect(sb.StartX, sb.StartY, sb.SizeX, sb.SizeY);
                    }

                    // Receives the border as adjusted above, the widened source and the valid
                    // area, and synthesises only what lies outside the valid area.
                    this.InternalFillBorders(border, sourceRect, totalRect);
                }
            }
        }

        /// <summary>
        /// Copies into the whole accessor area without stretching.
        /// </summary>
        public void CopyPixelsTo(ImageAccessor imageAccessor)
        {
            this.CopyPixelsTo(imageAccessor, Int32Rect.Empty);
        }

        public void CopyPixelsTo(ImageAccessor imageAccessor, Int32Rect destinationRect)
        {
            this.CopyPixelsTo(imageAccessor, destinationRect, false);
        }

        /// <summary>
        /// Copies image into an image accessor.
        /// </summary>
        public void CopyPixelsTo(ImageAccessor imageAccessor, Int32Rect destinationRect, bool stretchPixels)
        {
            if (this.Width == 0 || this.Height == 0)
            {
                return;
            }

            if (destinationRect.IsEmpty)
            {
                // An empty destination means the whole accessor area.
                destinationRect = new Int32Rect(0, 0, imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY);
            }

            // The source is always the inner image; border pixels are never written out.
            Int32Rect sourceRect = new Int32Rect(this.border.Left, this.border.Top, this.width, this.height);
            SubsetBounds subsetBounds = new SubsetBounds(destinationRect.X, destinationRect.Y, destinationRect.Width, destinationRect.Height);
            // Without stretching, both rectangles are clipped to the smaller size. Example: a
            // 100x80 image into a 64x64 destination copies its top-left 64x64 pixels.
            if (!stretchPixels)
            {
                int width = Math.Min(destinationRect.Width, this.width);
                int height = Math.Min(destinationRect.Height, this.height);

                sourceRect = new Int32Rect(this.border.Left, this.border.Top, width, height);
                subsetBounds = new SubsetBounds(destinationRect.X, destinationRect.Y, width, height);
            }

            try
            {
                this.BeginAccess();

                // With stretching, the full inner size and the full destination size are passed,
                // and any resizing is left to CopyPixelsFromBuffer.
                imageAccessor.CopyPixelsFromBuffer(subsetBounds, Int32Rect.Empty, this.dataBuffer, this.BufferSize, this.Stride, this.PixelType, sourceRect, Int32Rect.Empty, BoundsOrigin.Relative);
            }
            finally
            {
                this.EndAccess();
            }
        }

        /// <summary>
        /// Initializes the Image2d with a section of the given <paramref name="bitmapSource"/>.
        /// </summary>
        public void InitializeFrom(BitmapSource bitmapSource, Int32Rect sourceRect, Image2dBorder border)
        {
            PixelType requestedPixelType = PixelHelper.GetPixelTypeFromPixelFormat(bitmapSource.Format);
            // The buffer is invalidated when the total size or the bytes per pixel would change.
            // The comparison uses the rectangle as passed, before the empty default below.
            if (this.TotalWidth != sourceRect.Width + border.TotalWidth ||
                this.TotalHeight != sourceRect.Height + border.TotalHeight ||
                PixelHelper.GetBytesPerPixel(this.PixelType) != PixelHelper.GetBytesPerPixel(requestedPixelType))
            {
                this.InvalidateDataBuffer();
            }

            // The bitmap is converted first when its format differs from the format PixelHelper
            // requires for it.
            PixelFormat requiredConversionFormat = PixelHelper.GetRequiredConversionFormat(bitmapSource.Format);
            if (bitmapSource.Format != requiredConversionFormat)
            {
                var convertedBitmapSource = new FormatConvertedBitmap(bitmapSource, requiredConversionFormat, null, 0);
                bitmapSource = convertedBitmapSource;
            }

            // expand image by border if it should not be fully copied
            if (sourceRect.IsEmpty)
            {
                sourceRect = new Int32Rect(0, 0, bitmapSource.PixelWidth, bitmapSource.PixelHeight);
            }

            // Widens the source by the border, so CopyPixels reads the border area too.
            sourceRect = AddBorders(sourceRect, border);
            this.width = sourceRect.Width;
            this.height = sourceRect.Height;
            this.pixelType = requestedPixelType;

            try
            {
                this.BeginAccess();

                // CopyPixels writes rows of Stride bytes into the pinned buffer. BufferSize bounds
                // how much it may write.
                bitmapSource.CopyPixels(sourceRect, this.dataBuffer, this.BufferSize, this.Stride);

                if (!border.IsEmpty)
                {
                    // Synthesises border pixels that fall outside the bitmap bounds.
                    this.InternalFillBorders(border, sourceRect, new Int32Rect(0, 0, bitmapSource.PixelWidth, bitmapSource.PixelHeight));
                }
            }
            finally
            {
                this.EndAccess();
            }
        }

        /// <summary>
        /// Gets the image as a <see cref="BitmapSource"/> which can be used in Windows Presentation foundation.
        /// </summary>
        public BitmapSource GetBitmapSource()
        {
            try
            {
                this.BeginAccess();
                // Uses the total size including the border, 96 dpi and no palette. The pixel
                // format is derived back from PixelType.
                BitmapSource result = BitmapSource.Create(this.TotalWidth, this.TotalHeight, 96, 96, PixelHelper.GetPixelFormatFromPixelType(this.PixelType), null, this.dataBuffer, this.BufferSize, this.Stride);
                return result;
            }
            finally
            {
                this.EndAccess();
            }
        }

        /// <summary>
        /// Gets the image as a <see cref="Bitmap"/>.
        /// </summary>
        public Bitmap GetBitmap()
        {
            return Image2dToBitmapConverter.GetBitmap(this, false);
        }

        /// <summary>
        /// Initializes the image with the size of the reference image and copies
        /// the data.
        /// </summary>
        public void InitializeFrom(Image2d image2dReference, Image2dInitializeModes modes)
        {
            this.InitializeFrom(image2dReference, modes, image2dReference.PixelType);
        }

        /// <summary>
        /// Initializes the image with the size of the reference image and copies
        /// the data.
        /// </summary>
        public void InitializeFrom(Image2d image2dReference, Image2dInitializeModes modes, PixelType pixelType)
        {
            // Switches on exact values only. Flag combinations fall to the default and copy
            // nothing, although the metadata below is still copied.
            switch (modes)
            {
                case Image2dInitializeModes.All:
                    {
                        // Inflating the reference turns its border into inner pixels, so the whole
                        // bordered area is copied. Both images are then deflated back. Example:
                        // 100x100 with border 2 becomes 104x104, is copied, then each returns to
                        // 100x100 with border 2.
                        var border = image2dReference.Border;
                        image2dReference.InflateSize(border);
                        this.InitializeFrom(image2dReference, Image2dBorder.Empty, pixelType);
                        image2dReference.DeflateSize(border);
                        this.DeflateSize(border);
                        this.border.mode = border.mode;
                    }

                    break;
                case Image2dInitializeModes.CopyContent:
                    {
                        // Copies only the inner pixels without a border, keeping this image's
                        // previous border mode.
                        var oldBorderMode = this.border.Mode;
                        this.InitializeFrom(image2dReference, Image2dBorder.Empty, pixelType);
                        this.border.Mode = oldBorderMode;
                    }

                    break;
                case Image2dInitializeModes.Extent:
                    {
                        var oldBorderMode = this.border.Mode;

                        // Only sizes the image, without a border and without copying, keeping the
                        // previous border mode.
                        this.Initialize(image2dReference.Width, image2dReference.Height, pixelType, Image2dBorder.Empty);
                        this.border.Mode = oldBorderMode;
                    }

                    break;
                case Image2dInitializeModes.ExtentWithBorder:
                    // Sizes the image with the reference's border but copies no pixels.
                    this.Initialize(image2dReference.Width, image2dReference.Height, pixelType, image2dReference.Border);
                    break;
                default:
                    break;
            }

            // The reference's source metadata overrides whatever the chosen Initialize path set.
            this.topOrg = image2dReference.topOrg;
            this.heightOrg = image2dReference.heightOrg;
            this.leftOrg = image2dReference.leftOrg;
            this.widthOrg = image2dReference.widthOrg;
            this.pixelTypeOrg = image2dReference.pixelTypeOrg;
            this.borderSizeOrg = image2dReference.borderSizeOrg;
        }

        /// <summary>
        /// Initializes the image with the size of the reference image and copies
        /// the data.
        /// </summary>
        /// <remarks>
        /// This method allocates new memory for the border if necessary.
        /// </remarks>
        public void InitializeFrom(Image2d image2dReference, Image2dBorder border, PixelType pixelType)
        {
            // Memory is reallocated only when the total size or the pixel type changes. Otherwise
            // the existing buffer is reused.
            if (this.TotalWidth != image2dReference.Width + border.TotalWidth ||
                this.TotalHeight != image2dReference.Height + border.TotalHeight ||
                this.PixelType != pixelType)
            {
                this.InvalidateDataBuffer();
            }

            this.InvalidateDataLines();

            this.LeftOrg = image2dReference.LeftOrg;
            this.TopOrg = image2dReference.TopOrg;
            this.WidthOrg = image2dReference.WidthOrg;
            this.HeightOrg = image2dReference.HeightOrg;

            // The inner size always comes from the reference. The border comes from the argument,
            // not from the reference.
            this.width = image2dReference.Width;
            this.height = image2dReference.Height;

            var copiedRectangle = new Int32Rect(0, 0, image2dReference.Width, image2dReference.Height);

            this.border = border;
            this.pixelType = pixelType;
            this.pixelTypeOrg = image2dReference.PixelType;
            this.pixelPlane = -1;

            try
            {
                this.BeginAccess();
                image2dReference.BeginAccess();

                // Same pixel type copies the data directly. A different type goes through
                // ChangePixelType conversion.
                if (image2dReference.PixelType == this.PixelType)
                {
                    image2dReference.Data.CopyTo(this.Data);
                }
                else
                {
                    Image2d.ChangePixelType(image2dReference.Data, this.Data);
                }

                // Border pixels are synthesised from the copied inner area only when a border
                // exists and its mode is defined. Example: a 100x80 image with border 2 passes
                // (-2,-2,104,84) as copied and (0,0,100,80) as valid.
                if (!border.IsEmpty && border.Mode != BorderMode.Undefined)
                {
                    var totalRect = new Int32Rect(copiedRectangle.X - border.left, copiedRectangle.Y - border.top, copiedRectangle.Width + border.TotalWidth, copiedRectangle.Height + border.TotalHeight);
                    this.InternalFillBorders(border, totalRect, copiedRectangle);
                }
            }
            finally
            {
                // Both accesses are ended even when the copy throws.
                this.EndAccess();
                image2dReference.EndAccess();
            }
        }

        /// <summary>
        /// Acquires a pointer to the image buffer.
        /// </summary>
        public unsafe void AcquirePointer(ref byte* ptr)
        {
            // A non-null pointer on entry is rejected. Each successful call begins an access,
            // which ReleasePointer must end.
            if ((nint)ptr != 0)
            {
                throw new InvalidOperationException("ptr must be null on entry");
            }

            this.BeginAccess();
            ptr = (byte*)this.dataBuffer;
        }

        /// <summary>
        /// Releases the buffer.
        /// </summary>
        public void ReleasePointer()
        {
            this.EndAccess();
        }

        /// <summary>
        /// Initializes the image from the subBlock.
        /// </summary>
        public void InitializeFrom(ImageSubBlock subBlock, Int32Rect sourceRect, Image2dBorder border, bool copyData)
        {
            this.InitializeFrom(subBlock, sourceRect, border, copyData, subBlock.PixelType);
        }

        /// <summary>
        /// Initializes the image from the subBlock.
        /// </summary>
        public void InitializeFrom(ImageSubBlock subBlock, Int32Rect sourceRect, Image2dBorder border, bool copyData, PixelType pixelType)
        {
            this.InitializeFrom(subBlock, sourceRect, border, copyData, pixelType, false);
        }

        /// <summary>
        /// Initializes the image from the subBlock.
        /// </summary>
        public void InitializeFrom(ImageSubBlock subBlock, Int32Rect sourceRect, Image2dBorder border, bool copyData, PixelType pixelType, bool onlyArtificialBorder)
        {
            if (this.TotalWidth != sourceRect.Width + border.TotalWidth ||
                this.TotalHeight != sourceRect.Height + border.TotalHeight ||
                this.PixelType != pixelType)
            {
                this.InvalidateDataBuffer();
            }

            this.InvalidateDataLines();

            // The caller's rectangle before the empty default is applied. With
            // onlyArtificialBorder it marks the valid pixels.
            var wholeRect = sourceRect;

            if (sourceRect.IsEmpty)
            {
                sourceRect = new Int32Rect(0, 0, subBlock.PixelBounds.SizeX, subBlock.PixelBounds.SizeY);
            }

            // expand image by border if it should not be fully copied
            this.width = sourceRect.Width;
            this.height = sourceRect.Height;
            sourceRect = AddBorders(sourceRect, border);

            SubsetBounds bounds = new SubsetBounds(sourceRect);

            this.border = border;
            this.pixelType = pixelType;
            this.pixelTypeOrg = subBlock.PixelType;
            this.pixelPlane = -1;
            // The destination is the whole buffer starting at 0,0, so the border area receives
            // source pixels too.
            var copiedRect = new Int32Rect(0, 0, sourceRect.Width, sourceRect.Height);

            // With copyData false only the geometry changes, and nothing is allocated or copied.
            if (copyData)
            {
                try
                {
                    this.BeginAccess();

                    // Absolute origin, unlike the accessor overloads, which use a relative origin.
                    subBlock.CopyPixelsToBuffer(bounds, Int32Rect.Empty, this.dataBuffer, this.BufferSize, this.Stride, pixelType, copiedRect, Int32Rect.Empty, null, BoundsOrigin.Absolute);

                    if (!border.IsEmpty)
                    {
                        // onlyArtificialBorder treats only the caller's rectangle as real, so
                        // every border pixel is synthesised even where the sub-block has data.
                        // Otherwise the sub-block's pixel bounds count as valid.
                        if (onlyArtificialBorder)
                        {
                            this.InternalFillBorders(border, sourceRect, wholeRect);
                        }
                        else
                        {
                            this.InternalFillBorders(border, sourceRect, new Int32Rect(0, 0, subBlock.PixelBounds.SizeX, subBlock.PixelBounds.SizeY));
                        }
                    }
                }
                finally
                {
                    this.EndAccess();
                }
            }
        }

        /// <summary>
        /// Copies pixels of the given subblock into this image.
        /// </summary>
        public void CopyPixelsFromSubBlock(ImageSubBlock subBlock, Int32Rect destinationRect, Int32Rect sourceRect)
        {
            // Empty rectangles default to the sub-block's own size (destination at 0,0) and its
            // own bounds (source).
            if (destinationRect.IsEmpty)
            {
                destinationRect = new Int32Rect(0, 0, subBlock.Bounds.SizeX, subBlock.Bounds.SizeY);
            }

            if (sourceRect.IsEmpty)
            {
                sourceRect = new Int32Rect(subBlock.Bounds.StartX, subBlock.Bounds.StartY, subBlock.Bounds.SizeX, subBlock.Bounds.SizeY);
            }

            // The sub-block's bounds are cloned so that dimensions other than X and Y keep their
            // values, while start and size in X and Y come from sourceRect.
            SubsetBounds bounds = subBlock.Bounds.Clone();
            bounds.StartX = sourceRect.X;
            bounds.StartY = sourceRect.Y;
            bounds.SizeX = sourceRect.Width;
            bounds.SizeY = sourceRect.Height;

            try
            {
                this.BeginAccess();

                subBlock.CopyPixelsToBuffer(bounds, Int32Rect.Empty, this.dataBuffer, this.BufferSize, this.Stride, this.PixelType, destinationRect, Int32Rect.Empty, null, BoundsOrigin.Absolute);
            }
            finally
            {
                this.EndAccess();
            }
        }

        /// <summary>
        /// Copies the image to the given subblock.
        /// </summary>
        public void CopyPixelsToSubBlock(ImageSubBlock subBlock, Int32Rect destinationRect, bool includeBorder)
        {
            if (destinationRect.IsEmpty)
            {
                destinationRect = new Int32Rect(subBlock.Bounds.StartX, subBlock.Bounds.StartY, subBlock.Bounds.SizeX, subBlock.Bounds.SizeY);
            }

            Int32Rect sourceRect;
            // Without the border, the source is the inner area starting at the border offset. With
            // it, the source is the whole buffer.
            if (!includeBorder)
            {
                sourceRect = new Int32Rect(this.border.Left, this.border.Top, this.TotalWidth - this.border.TotalWidth, this.TotalHeight - this.border.TotalHeight);
            }
            else
            {
                sourceRect = new Int32Rect(0, 0, this.TotalWidth, this.TotalHeight);
            }

            // As in CopyPixelsFromSubBlock, only the X and Y start and size are overwritten in the
            // cloned bounds.
            SubsetBounds bounds = subBlock.Bounds.Clone();
            bounds.StartX = destinationRect.X;
            bounds.StartY = destinationRect.Y;
            bounds.SizeX = destinationRect.Width;
            bounds.SizeY = destinationRect.Height;

            try
            {
                this.BeginAccess();

                subBlock.CopyPixelsFromBuffer(bounds, Int32Rect.Empty, this.dataBuffer, this.BufferSize, this.Stride, this.PixelType, sourceRect, Int32Rect.Empty, BoundsOrigin.Absolute);
            }
            finally
            {
                this.EndAccess();
            }
        }

        /// <summary>
        /// Copies the image to the given subblock.
        /// </summary>
        public void CopyPixelsToSubBlock(ImageSubBlock subBlock, Int32Rect destinationRect)
        {
            this.CopyPixelsToSubBlock(subBlock, destinationRect, false);
        }

        /// <summary>
        /// Gets a string representation of this instance.
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            result.Append(this.GetType()).Append(' ');
            // Example output: the full type name followed by "100*80 (Gray8) / border : " and the
            // border's own text.
            result.AppendFormat("{0}*{1} ({2}) / border : {3}", this.width, this.height, this.PixelType, this.border);

            return result.ToString();
        }

        /// <summary>
        /// Creates an accessor to this image.
        /// </summary>
        public ImageAccessor2d CreateAccessor()
        {
            return new ImageAccessor2d(this, this);
        }

        /// <summary>
        /// Saves the image.
        /// </summary>
        public unsafe void Save(string fileName, BinaryData fileInfo = null)
        {
            var extension = System.IO.Path.GetExtension(fileName);
            // The .tif and .czi branches are identical. Each builds an image document of the inner
            // size, copies into its first 2D accessor and saves it. When the split yields no
            // accessor, nothing is saved.
            if (extension == ".tif")
            {
                var name = System.IO.Path.GetFileName(fileName);

                ImageDocument imageDoc = new ImageDocument();
                imageDoc.Name = name;
                imageDoc.Initialize(this.PixelType, new SubsetBounds(this.Width, this.Height));

                ImageAccessorCollection accessors = imageDoc.CreateAccessor().Split2d();
                if (accessors.Count < 1)
                {
                    return;
                }

                var destination = accessors[0];
                this.CopyPixelsTo(destination);

                imageDoc.SaveAs(fileName);
                imageDoc.Close();
            }
            else if (extension == ".czi")
            {
                var name = System.IO.Path.GetFileName(fileName);

                ImageDocument imageDoc = new ImageDocument();
                imageDoc.Name = name;
                imageDoc.Initialize(this.PixelType, new SubsetBounds(this.Width, this.Height));

                ImageAccessorCollection accessors = imageDoc.CreateAccessor().Split2d();
                if (accessors.Count < 1)
                {
                    return;
                }

                var destination = accessors[0];
                this.CopyPixelsTo(destination);

                imageDoc.SaveAs(fileName);
                imageDoc.Close();
            }
            else
            {
                // Any other extension is replaced by .i2d, and the raw format below is written.
                fileName = System.IO.Path.ChangeExtension(fileName, ".i2d");

                if (log.IsTraceEnabled())
                {
                    log.TraceFormat("Save - saving image data to file {0}", fileName);
                }

                var folder = System.IO.Path.GetDirectoryName(fileName);
                if (!System.IO.Directory.Exists(folder))
                {
                    // Create the directory, it does not exist yet.
                    System.IO.Directory.CreateDirectory(folder);
                }

                // This is Height rows of Stride bytes. Each row holds the inner pixels of one image
                // row, so the border is not written.
                int nBufferSize = this.Height * this.Stride;
                // An image with no rows or a zero stride throws before any file is touched.
                if (nBufferSize <= 0)
                {
                    throw new Exception("Image Size Error");
                }

                // Tracks whether LockDataBuffer ran, so the finally block releases the pointer
                // only then. Using LockDataBuffer directly leaves the access counter unchanged.
                bool locked = false;

                try
                {
                    this.LockDataBuffer();
                    locked = true;

                    // An existing file is deleted so the new one starts empty.
                    if (System.IO.File.Exists(fileName))
                    {
                        System.IO.File.Delete(fileName);
                    }

                    System.IO.FileStream stream = System.IO.File.Create(fileName);
                    System.IO.BinaryWriter fileWriter = new System.IO.BinaryWriter(stream);

                    // BinaryWriter writes the string with a length prefix, and Load reads it back
                    // with ReadString.
                    string header = "ZI2D";
                    fileWriter.Write(header);

                    // 16 bytes for the four int fields written next, plus the length of any
                    // fileInfo block. Load uses the difference to find that block.
                    int dwHeaderSize = 16; // 4 int Variablen
                    if (fileInfo != null)
                    {
                        dwHeaderSize += (int)fileInfo.Length;
                    }

                    // Layout: marker string, header size, width, height, stride, pixel type,
                    // optional fileInfo bytes, then Height rows of Stride bytes.
                    fileWriter.Write(dwHeaderSize);
                    fileWriter.Write(this.Width);
                    fileWriter.Write(this.Height);
                    fileWriter.Write(this.Stride);
                    fileWriter.Write((int)this.PixelType);

                    if (fileInfo != null)
                    {
                        fileInfo.WriteToStream(stream);
                    }

                    nBufferSize = this.Height * this.Stride;
                    // Each row holds GetBytesPerLine bytes of pixels, and the rest of the row
                    // stays zero. Example: Gray8 width 100 with border 2 has a stride of 104, so
                    // each row holds 100 pixels and 4 zero bytes.
                    byte[] dstArray = new byte[nBufferSize];

                    int nLineBytes = this.GetBytesPerLine();
                    fixed (byte* pDstBuffer = (dstArray))
                    {
                        for (int y = 0; y < this.Height; y++)
                        {
                            // The source is the start of inner row y, skipping the top and left
                            // border through OffsetInBytes.
                            NativeMethods.memcpy((IntPtr)pDstBuffer + y * this.Stride, this.dataBuffer + this.OffsetInBytes + y * this.Stride, nLineBytes);
                        }
                    }

                    fileWriter.Write(dstArray);
                    fileWriter.Close();
                }
                catch (Exception ex)
                {
                    // Any failure after the size check is logged and swallowed, so the caller sees
                    // no exception.
                    log.ErrorFormat("Save(): Exception caught and ignored: {0}", ex);
                }
                finally
                {
                    if (locked)
                    {
                        this.UnlockDataBuffer();
                    }
                }

                if (log.IsTraceEnabled())
                {
                    log.TraceFormat("Save - image data stored in file {0}", fileName);
                }
            }
        }

        /// <summary>
        /// Loads from file.
        /// </summary>
        public unsafe void Load(string fileName, out BinaryData fileInfo)
        {
            // fileInfo is always assigned, even when loading fails.
            fileInfo = new BinaryData();

            if (log.IsTraceEnabled())
            {
                log.TraceFormat("Load - reading image data from file {0}", fileName);
            }

            if (System.IO.File.Exists(fileName) == false)
            {
                // Only a missing file throws to the caller. Errors inside the try block are logged
                // and swallowed.
                throw new Exception("Image File Error");
            }

            bool locked = false;

            try
            {
                System.IO.FileStream stream = System.IO.File.OpenRead(fileName);
                System.IO.BinaryReader fileReader = new System.IO.BinaryReader(stream);
                string header = fileReader.ReadString();
                if (header != "ZI2D")
                {
                    throw new Exception("Image Header Error");
                }

                int dwHeaderStd = 16; // 4 int Variablen
                int dwHeaderSize = fileReader.ReadInt32();
                // Sizes below 16 are rejected. Any excess is read as the fileInfo block that Save
                // appends.
                if (dwHeaderSize < dwHeaderStd)
                {
                    throw new Exception("Image Header Size Error");
                }

                int width = fileReader.ReadInt32();
                int height = fileReader.ReadInt32();
                int stride = fileReader.ReadInt32();
                PixelType pixelType = (PixelType)fileReader.ReadInt32();

                if (dwHeaderSize > dwHeaderStd)
                {
                    fileInfo.ReadFromStream(stream, dwHeaderSize - dwHeaderStd);
                }

                // The loaded image has no border. Its stride may be smaller than the saved one
                // when the saved image had a border.
                this.Initialize(width, height, pixelType);

                this.EnsureDataBuffer();
                this.LockDataBuffer();

                // The saved stride must hold at least one full row of this image. Example: a saved
                // stride of 104 with width 100 Gray8 passes, while 96 fails.
                if (width < 1 || height < 1 || stride < this.Stride)
                {
                    throw new Exception("Image Stride Error");
                }

                locked = true;

                long nBufferSize = (long)height * stride;
                // The size is computed in long so that a damaged header cannot overflow. It must
                // fit an array and must not exceed the bytes left in the stream.
                if (nBufferSize > Int32.MaxValue || nBufferSize > stream.Length - stream.Position)
                {
                    throw new Exception("Image Size Error");
                }

                byte[] srcArray = new byte[nBufferSize];
                int totalRead = 0;
                // Read may return fewer bytes than requested, so it loops. A zero return means the
                // file is truncated.
                while (totalRead < srcArray.Length)
                {
                    int bytesRead = fileReader.Read(srcArray, totalRead, srcArray.Length - totalRead);
                    if (bytesRead <= 0)
                    {
                        throw new Exception("Image Size Error");
                    }

                    totalRead += bytesRead;
                }

                fileReader.Close();

                fixed (byte* pSrcBuffer = (srcArray))
                {
                    byte* pSrcLine = pSrcBuffer;
                    IntPtr pDestLine = this.dataBuffer;
                    for (int y = 0; y < height; y++)
                    {
                        // Copies this image's stride from each row and advances the source by the
                        // saved stride, dropping the saved padding.
                        NativeMethods.memcpy(pDestLine, (IntPtr)pSrcLine, this.Stride);
                        pDestLine += this.Stride;
                        pSrcLine += stride;
                    }
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Load(): Exception caught and ignored: {0}", ex);
            }
            finally
            {
                if (locked)
                {
                    this.UnlockDataBuffer();
                }
            }

            if (log.IsTraceEnabled())
            {
                log.TraceFormat("Load - image data read from file {0}", fileName);
            }
        }

        /// <summary>
        /// copiedRectangle is the area placed in the buffer and validRectangle the area holding
        /// real pixels, in the same coordinates. borderOrg is the border the caller wants to keep.
        /// </summary>
        protected unsafe void InternalFillBorders(Image2dBorder borderOrg, Int32Rect copiedRectangle, Int32Rect validRectangle)
        {
            // An image without a border has nothing to fill.
            if (this.border.IsEmpty)
            {
                return;
            }

            // Does the border rectangle extend over the source rectangle
            int left = validRectangle.X - copiedRectangle.X;
            // Each value is how far the copied area reaches past the valid area on that side.
            // Example: copied (-2,-2,104,84) and valid (0,0,100,80) give 2 on every side.
            int top = validRectangle.Y - copiedRectangle.Y;
            int right = (copiedRectangle.X + copiedRectangle.Width) - (validRectangle.X + validRectangle.Width);
            int bottom = (copiedRectangle.Y + copiedRectangle.Height) - (validRectangle.Y + validRectangle.Height);
            // When no side reaches past, every copied pixel is real and nothing needs
            // synthesising.
            if (left <= 0 && top <= 0 && right <= 0 && bottom <= 0)
            {
                return;
            }

            try
            {
                this.BeginAccess();
                FillBorders.Execute(this.Data, copiedRectangle, validRectangle);
            }
            finally
            {
                this.EndAccess();
            }

            // A border enlarged earlier by GetModifiedBorder is cropped back to borderOrg by
            // copying into new memory. Width and height stay the same; only the border shrinks.
            if (this.border != borderOrg)
            {
                // The buffer was adapted due to the availability of larger border information.
                // now reduce it to the requested border again.
                // This modification of border could lead to problems in other dataflow elements.

                if (!this.isDataOwner)
                {
                    // Attached memory cannot be replaced, so the crop is refused.
                    throw new InvalidOperationException("Operation not supported if instance is not the data owner");
                }

                // Captured before the border changes. oldLeft is in bytes and oldTop in rows.
                // Example: Gray8 with left 5 against an original 2 gives oldLeft 3.
                var oldStride = this.Stride;
                var oldLeft = (this.border.left - borderOrg.left) * PixelHelper.GetBytesPerPixel(this.PixelType);
                var oldTop = this.border.top - borderOrg.top;
                // From here on Stride, TotalHeight and BufferSize describe the smaller target
                // geometry.
                this.border = borderOrg;

                ISupportsUnsafeAccess replacementMemory = this.AllocatePrivateMemory(this.BufferSize);

                unsafe
                {
                    byte* pDestinationBuffer = null;
                    try
                    {
                        this.BeginAccess();

                        // The first source byte and the last byte of the last copied row must both
                        // lie inside the old memory.
                        if (oldTop * oldStride + oldLeft < 0 ||
                            (this.TotalHeight - 1 + oldTop) * oldStride + oldLeft + this.Stride - 1 >= (int)this.dataBufferMemory.ByteLength)
                        {
                            throw new InvalidOperationException("prevent accessing memory outside buffer");
                        }

                        IntPtr sourceBuffer = this.dataBuffer;
                        replacementMemory.AcquirePointer(ref pDestinationBuffer);
                        if ((nint)pDestinationBuffer == 0)
                        {
                            throw new InvalidOperationException("Cannot get pointer for copy operation");
                        }

                        for (int i = 0; i < this.TotalHeight; i++)
                        {
                            // Target row i is old row i + oldTop shifted right by oldLeft bytes,
                            // copying one new stride.
                            CopyPrimitives.Copy(sourceBuffer + (i + oldTop) * oldStride + oldLeft, (IntPtr)pDestinationBuffer + i * this.Stride, this.Stride);
                        }
                    }
                    finally
                    {
                        // Ends the access, which drops the old pixel pointer at the outermost
                        // level. The destination pointer is released separately, and only if it
                        // was acquired.
                        this.EndAccess();
                        if ((nint)pDestinationBuffer != 0)
                        {
                            replacementMemory.ReleasePointer();
                        }
                    }

                    // The old memory is freed and the new one installed. Zeroing dataBuffer makes
                    // the next lock acquire the new address, and the row table is rebuilt.
                    this.DisposeDataBuffer();
                    this.dataBufferMemory = replacementMemory;
                    this.dataBuffer = IntPtr.Zero;
                    this.InvalidateDataLines();
                }
            }
        }

        /// <summary>
        /// Releases the proxy sub-block first, then resolves any unbalanced access.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                if (this.proxySubblock != null)
                {
                    this.proxySubblock.Data.PreventSwapOut = false;
                    this.proxySubblock.Unlock();
                    this.proxySubblock = null;
                }

                // A non-zero counter throws when ThrowOnAccessInconsistency is set. Otherwise the
                // counter is wound down through EndAccess.
                if (this.accessCounter != 0)
                {
                    if (ThrowOnAccessInconsistency)
                    {
                        throw new InvalidOperationException("BeginAccess/EndAccess not in sync");
                    }

                    while (Interlocked.Decrement(ref this.accessCounter) > 0)
                    {
                        this.EndAccess();
                    }
                }

                // Only with disposing true are the row table and the pixel memory freed.
                // isDisposed is set in both cases.
                if (disposing)
                {
                    this.DisposeDataLines();
                    this.DisposeDataBuffer();
                }

                this.isDisposed = true;
            }
        }

        #region ConvertByXX

        /// <summary>
        /// Fills four prepared images from a colour source: three single planes and their mean. The
        /// source and all targets are held by ImageDataLock while this runs.
        /// </summary>
        private static unsafe void SplitComponents(ref Image2d[] imagesDst, Image2d imageSrc)
        {
            // A scalar source is placed at index 0 itself, not copied.
            if (PixelHelper.IsScalar(imageSrc.PixelType))
            {
                imagesDst[0] = imageSrc;
                return;
            }

            using (new ImageDataLock(imagesDst))
            {
                using (new ImageDataLock(imageSrc))
                {
                    if (PixelHelper.GetIsColor(imageSrc.PixelType))
                    {
                        int x0 = 0;
                        int y0 = 0;
                        int x1 = x0 + imageSrc.Width;
                        int y1 = y0 + imageSrc.Height;

                        // The targets are resized to the source extent with its border, as Gray8
                        // for 8-bit sources.
                        if (imageSrc.PixelType == PixelType.Bgr24)
                        {
                            for (int index = 0; index < 4; index++)
                            {
                                imagesDst[index].Initialize(imageSrc.Width, imageSrc.Height, PixelType.Gray8, imageSrc.Border);
                            }

                            byte** pSrcLines = (byte**)imageSrc.GetDataLines();
                            byte** pDstLines0 = (byte**)imagesDst[0].GetDataLines();
                            byte** pDstLines1 = (byte**)imagesDst[1].GetDataLines();
                            byte** pDstLines2 = (byte**)imagesDst[2].GetDataLines();
                            byte** pDstLines3 = (byte**)imagesDst[3].GetDataLines();

                            // Only inner rows and columns are written. The targets' border pixels
                            // are left as they were.
                            for (int y = y0; y < y1; y++)
                            {
                                byte* pSrcLine = *(pSrcLines + y);
                                byte* pDstLineB = *(pDstLines0 + y);
                                byte* pDstLineG = *(pDstLines1 + y);
                                byte* pDstLineR = *(pDstLines2 + y);
                                byte* pDstLineI = *(pDstLines3 + y);

                                int col = 0;

                                for (int x = x0; x < x1; x++)
                                {
                                    // The first element of each pixel goes to imagesDst[2], the
                                    // second to [1] and the third to [0]. Example: bytes
                                    // (30,60,90) give 30, 60, 90 and a mean of 60 in [3].
                                    pDstLineR[x] = pSrcLine[col++];
                                    pDstLineG[x] = pSrcLine[col++];
                                    pDstLineB[x] = pSrcLine[col++];
                                    // Integer division truncates. Example: (10,11,11) gives 32/3 =
                                    // 10.
                                    pDstLineI[x] = (byte)((pDstLineB[x] + pDstLineG[x] + pDstLineR[x]) / 3);
                                }
                            }
                        }
                        else if (imageSrc.PixelType == PixelType.Bgr48)
                        {
                            for (int index = 0; index < 4; index++)
                            {
                                // 16-bit sources give Gray16 targets.
                                imagesDst[index].Initialize(imageSrc.Width, imageSrc.Height, PixelType.Gray16, imageSrc.Border);
                            }

                            ushort** pSrcLines = (ushort**)imageSrc.GetDataLines();
                            ushort** pDstLines0 = (ushort**)imagesDst[0].GetDataLines();
                            ushort** pDstLines1 = (ushort**)imagesDst[1].GetDataLines();
                            ushort** pDstLines2 = (ushort**)imagesDst[2].GetDataLines();
                            ushort** pDstLines3 = (ushort**)imagesDst[3].GetDataLines();

                            for (int y = y0; y < y1; y++)
                            {
                                ushort* pSrcLine = *(pSrcLines + y);
                                ushort* pDstLineB = *(pDstLines0 + y);
                                ushort* pDstLineG = *(pDstLines1 + y);
                                ushort* pDstLineR = *(pDstLines2 + y);
                                ushort* pDstLineI = *(pDstLines3 + y);

                                int col = 0;

                                for (int x = x0; x < x1; x++)
                                {
                                    pDstLineR[x] = pSrcLine[col++];
                                    pDstLineG[x] = pSrcLine[col++];
                                    pDstLineB[x] = pSrcLine[col++];
                                    // The ushort values are added as int, so even 3 * 65535 cannot
                                    // overflow before the division.
                                    pDstLineI[x] = (ushort)((pDstLineB[x] + pDstLineG[x] + pDstLineR[x]) / 3);
                                }
                            }
                        }
                        else if (imageSrc.PixelType == PixelType.Bgra32)
                        {
                            for (int index = 0; index < 4; index++)
                            {
                                imagesDst[index].Initialize(imageSrc.Width, imageSrc.Height, PixelType.Gray8, imageSrc.Border);
                            }

                            byte** pSrcLines = (byte**)imageSrc.GetDataLines();
                            byte** pDstLines0 = (byte**)imagesDst[0].GetDataLines();
                            byte** pDstLines1 = (byte**)imagesDst[1].GetDataLines();
                            byte** pDstLines2 = (byte**)imagesDst[2].GetDataLines();
                            byte** pDstLines3 = (byte**)imagesDst[3].GetDataLines();

                            for (int y = y0; y < y1; y++)
                            {
                                byte* pSrcLine = *(pSrcLines + y);
                                byte* pDstLineB = *(pDstLines0 + y);
                                byte* pDstLineG = *(pDstLines1 + y);
                                byte* pDstLineR = *(pDstLines2 + y);
                                byte* pDstLineI = *(pDstLines3 + y);

                                int col = 0;

                                for (int x = x0; x < x1; x++)
                                {
                                    pDstLineR[x] = pSrcLine[col++];
                                    pDstLineG[x] = pSrcLine[col++];
                                    pDstLineB[x] = pSrcLine[col++];
                                    pDstLineI[x] = (byte)((pDstLineB[x] + pDstLineG[x] + pDstLineR[x]) / 3);
                                    // The fourth byte is skipped, so no target receives it.
                                    col++; // alpha
                                }
                            }
                        }
                        else if (imageSrc.PixelType == PixelType.Bgr96Float)
                        {
                            for (int index = 0; index < 4; index++)
                            {
                                // Float sources give Gray32Float targets. The mean below is not
                                // truncated.
                                imagesDst[index].Initialize(imageSrc.Width, imageSrc.Height, PixelType.Gray32Float, imageSrc.Border);
                            }

                            float** pSrcLines = (float**)imageSrc.GetDataLines();
                            float** pDstLines0 = (float**)imagesDst[0].GetDataLines();
                            float** pDstLines1 = (float**)imagesDst[1].GetDataLines();
                            float** pDstLines2 = (float**)imagesDst[2].GetDataLines();
                            float** pDstLines3 = (float**)imagesDst[3].GetDataLines();

                            for (int y = y0; y < y1; y++)
                            {
                                float* pSrcLine = *(pSrcLines + y);
                                float* pDstLineB = *(pDstLines0 + y);
                                float* pDstLineG = *(pDstLines1 + y);
                                float* pDstLineR = *(pDstLines2 + y);
                                float* pDstLineI = *(pDstLines3 + y);

                                int col = 0;

                                for (int x = x0; x < x1; x++)
                                {
                                    pDstLineR[x] = pSrcLine[col++];
                                    pDstLineG[x] = pSrcLine[col++];
                                    pDstLineB[x] = pSrcLine[col++];
                                    pDstLineI[x] = (float)((pDstLineB[x] + pDstLineG[x] + pDstLineR[x]) / 3);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Extracts one plane or the mean into imagesDst[0]. Only Bgr24 and Bgr48 sources are
        /// handled; other colour types leave the target untouched.
        /// </summary>
        private static unsafe void GetComponent(ref Image2d[] imagesDst, Image2d imageSrc, int pixelComponentIndex)
        {
            // A scalar source is placed at index 0 itself, not copied.
            if (PixelHelper.IsScalar(imageSrc.PixelType))
            {
                imagesDst[0] = imageSrc;
                return;
            }

            if (PixelHelper.GetIsColor(imageSrc.PixelType))
            {
                using (new ImageDataLock(imageSrc))
                {
                    using (new ImageDataLock(imagesDst))
                    {
                        int x0 = 0;
                        int y0 = 0;
                        int x1 = x0 + imageSrc.Width;
                        int y1 = y0 + imageSrc.Height;

                        if (imageSrc.PixelType == PixelType.Bgr24)
                        {
                            // The target is resized to the source extent and border as Gray8. Only
                            // inner pixels are written.
                            imagesDst[0].Initialize(imageSrc.Width, imageSrc.Height, PixelType.Gray8, imageSrc.Border);

                            byte** pSrcLines = (byte**)imageSrc.GetDataLines();
                            byte** pDstLines = (byte**)imagesDst[0].GetDataLines();

                            for (int y = y0; y < y1; y++)
                            {
                                byte* pSrcLine = *(pSrcLines + y);
                                byte* pDstLine = *(pDstLines + y);

                                // Starting at the component index and stepping 3 elements picks
                                // one component of each 3-component pixel. For example, index 1
                                // reads elements 1, 4, 7, and so on. Index 3 gives the mean of the
                                // three components, as in SplitComponents.
                                int col = pixelComponentIndex == 3 ? 0 : pixelComponentIndex;

                                for (int x = x0; x < x1; x++)
                                {
                                    pDstLine[x] = pixelComponentIndex == 3 ? (byte)((pSrcLine[col] + pSrcLine[col + 1] + pSrcLine[col + 2]) / 3) : pSrcLine[col];
                                    col += 3;
                                }
                            }
                        }
                        else if (imageSrc.PixelType == PixelType.Bgr48)
                        {
                            // Same walk over 16-bit elements. Example: index 2 reads elements 2,
                            // 5, 8 and so on.
                            imagesDst[0].Initialize(imageSrc.Width, imageSrc.Height, PixelType.Gray16, imageSrc.Border);

                            ushort** pSrcLines = (ushort**)imageSrc.GetDataLines();
                            ushort** pDstLines = (ushort**)imagesDst[0].GetDataLines();

                            for (int y = y0; y < y1; y++)
                            {
                                ushort* pSrcLine = *(pSrcLines + y);
                                ushort* pDstLine = *(pDstLines + y);

                                int col = pixelComponentIndex == 3 ? 0 : pixelComponentIndex;

                                for (int x = x0; x < x1; x++)
                                {
                                    // The int sum of three ushorts cannot overflow before the
                                    // division.
                                    pDstLine[x] = pixelComponentIndex == 3 ? (ushort)((pSrcLine[col] + pSrcLine[col + 1] + pSrcLine[col + 2]) / 3) : pSrcLine[col];
                                    col += 3;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both rectangles start at the border offset and use the inner size. Example: border left
        /// 2, top 2 with 100x80 inner gives (2,2,100,80). The empty copiedRectangle is passed for
        /// both sides.
        /// </summary>
        private static void ChangePixelType(Image2dData inputData, Image2dData outputData)
        {
            Int32Rect copiedRectangle = Int32Rect.Empty;
            var totalRectOut = new Int32Rect(outputData.border.left, outputData.border.top, outputData.width, outputData.height); // Include all border pixels.
            var totalRectIn = new Int32Rect(inputData.border.left, inputData.border.top, inputData.width, inputData.height);      // Include all border pixels.
            PixelConverter.CopyPixels(inputData.GetDataBuffer(), inputData.GetStride(), totalRectIn, inputData.PixelType, copiedRectangle, outputData.GetDataBuffer(), outputData.GetStride(), totalRectOut, outputData.PixelType, copiedRectangle, null);
        }
        #endregion

        #region Convenience_Stuff
        /// <summary>
        /// Example: (10,10,100,80) with a border of 2 on every side gives (8,8,104,84).
        /// </summary>
        private static Int32Rect AddBorders(Int32Rect sourceRect, Image2dBorder border)
        {
            return new Int32Rect(sourceRect.X - border.Left, sourceRect.Y - border.Top, sourceRect.Width + border.TotalWidth, sourceRect.Height + border.TotalHeight);
        }

        private void Initialize(Int32Rect initRect, PixelType pixelType, Image2dBorder border)
        {
            // Computed in long before anything changes. Example: 50000 x 50000 Gray8 is 2.5e9
            // bytes, which exceeds Int32.MaxValue and throws. Negative sizes give negative values
            // and also throw.
            var bufferSize = ((long)initRect.Width + border.TotalWidth) * ((long)initRect.Height + border.TotalHeight) * PixelHelper.GetBytesPerPixel(pixelType);
            if (bufferSize < 0 || bufferSize > Int32.MaxValue)
            {
                string reason = string.Format("An Image2d cannot be larger than ({1:N0}) bytes (you tried to create an Image2d with {0:N0} bytes).", bufferSize, Int32.MaxValue);
                throw new ArgumentOutOfRangeException("initRect", reason);
            }

            // The buffer is kept when the total size and type match, even if the split between
            // inner area and border changed.
            if (this.TotalWidth != initRect.Width + border.TotalWidth || this.TotalHeight != initRect.Height + border.TotalHeight || this.PixelType != pixelType)
            {
                this.InvalidateDataBuffer();
            }

            this.width = initRect.Width;
            this.height = initRect.Height;
            this.pixelType = pixelType;
            this.border = border;
            // The row table is always invalidated, because the border offset may have moved.
            this.InvalidateDataLines();

            // The source metadata is reset to describe this rectangle. The InitializeFrom
            // overloads overwrite it afterwards where needed.
            this.pixelTypeOrg = pixelType;
            this.LeftOrg = initRect.X;
            this.TopOrg = initRect.Y;
            this.pixelPlane = -1;
            this.WidthOrg = this.Width;
            this.HeightOrg = this.Height;
        }

        private void InvalidateDataBuffer()
        {
            // Also invalidates the row table, which points into the buffer. Attached memory stays
            // valid.
            this.dataLinesValid = false;
            if (this.isDataOwner)
            {
                this.dataBufferValid = false;
            }
        }

        private void InvalidateDataLines()
        {
            this.dataLinesValid = false;
        }

        private void EnsureDataLines()
        {
            if (!this.dataLinesValid)
            {
                // The flag is set before the rebuild. A pointer acquisition inside
                // AllocateDataLines can clear it again through LockDataBuffer.
                this.dataLinesValid = true;
                this.AllocateDataLines();
            }
        }

        /// <summary>
        /// Re-allocates the dataBuffer memory if not anymore valid.
        /// </summary>
        private void EnsureDataBuffer()
        {
            if (!this.dataBufferValid)
            {
                // Setting the flag before allocating keeps the nested Clear(initPixel) →
                // BeginAccess → EnsureDataBuffer path from allocating again.
                this.dataBufferValid = true;
                this.AllocateDataBuffer();
            }
            else if (this.isDisposed)
            {
                // Only an already valid buffer triggers this check. An invalid one is reallocated,
                // and AllocateDataBuffer resets isDisposed.
                throw new ObjectDisposedException("Image2d");
            }
        }

        private void AllocateDataBuffer()
        {
            // Attached memory is never replaced here. The call only logs and returns.
            if (!this.isDataOwner)
            {
                log.ErrorFormat("Image2d #{0} - AllocateDataBuffer - can't (re)allocate if not owner, call AttachExternalMemory again", this.localId);
                return;
            }

            this.DisposeDataBuffer();

            // Sized from the current geometry, so callers must set width, height, border and type
            // first.
            this.dataBufferMemory = this.AllocatePrivateMemory(this.BufferSize);

            this.isDataOwner = true;
            this.isDisposed = false;

            // Uses a nested BeginAccess through Clear, which acquires the pointer for the new
            // memory.
            if (this.initPixel != null)
            {
                this.Clear(this.initPixel);
            }
        }

        /// <summary>
        /// Disposes dataBuffer memory.
        /// </summary>
        private void DisposeDataBuffer()
        {
            // The pointer is always released. The memory itself is disposed only when it is owned.
            if (this.dataBufferMemory != null)
            {
                this.UnlockDataBuffer();

                if (this.isDataOwner)
                {
                    this.DisposePrivateMemory(ref this.dataBufferMemory);
                }
            }
        }

        private unsafe void AllocateDataLines()
        {
            // The old table is freed first. The new one has one pointer per total row. Example: 84
            // rows with 8-byte pointers need 672 bytes.
            this.DisposeDataLines();

            int dataLineSize = this.TotalHeight * IntPtr.Size;

            this.dataLinesWithBorderMemory = this.AllocatePrivateMemory(dataLineSize);

            // Locks the table and the pixel buffer so that both addresses are known before the
            // pointers are written.
            this.LockDataLines();
            this.EnsureDataBuffer();

            this.LockDataBuffer();

            var stride = this.Stride;

            // Each entry skips the left border. Example: Bgr24 with left 2 starts 6 bytes into its
            // row.
            byte* pSrcLine = (byte*)this.dataBuffer + PixelHelper.GetBytesPerPixel(this.PixelType) * this.border.Left;
            byte** pDstLines = (byte**)this.dataLinesWithBorder;
            for (int i = 0; i < this.TotalHeight; i++)
            {
                pDstLines[i] = pSrcLine;
                pSrcLine += stride;
            }

            // Advancing by border.Top entries makes dataLines[0] the first inner row.
            this.dataLines = new IntPtr(this.dataLinesWithBorder.ToInt64() + this.border.Top * IntPtr.Size);
        }

        private void DisposeDataLines()
        {
            if (this.dataLinesWithBorderMemory != null)
            {
                this.UnlockDataLines();
                this.DisposePrivateMemory(ref this.dataLinesWithBorderMemory);
            }
        }

        /// <summary>
        /// Reads UseManagedMemory at the moment of allocation, so changing it affects only later
        /// allocations, including row tables.
        /// </summary>
        private ISupportsUnsafeAccess AllocatePrivateMemory(int size)
        {
            ISupportsUnsafeAccess result;
            if (this.UseManagedMemory)
            {
                result = new ArrayAccessor(size);
            }
            else
            {
                result = new GlobalUnmanagedMemory(size);
            }

            return result;
        }

        private void DisposePrivateMemory(ref ISupportsUnsafeAccess memory)
        {
            // Disposes the memory when it supports IDisposable and nulls the caller's field
            // through ref, all under syncObject.
            lock (this.syncObject)
            {
                if (memory is IDisposable)
                {
                    (memory as IDisposable).Dispose();
                }

                memory = null;
            }
        }

        private unsafe void LockDataBuffer()
        {
            // Acquires only once per lock cycle. The row table is invalidated because it stores
            // absolute addresses inside this buffer.
            if (this.dataBufferMemory != null && this.dataBuffer == IntPtr.Zero)
            {
                byte* pDestinationBuffer = null;
                this.dataBufferMemory.AcquirePointer(ref pDestinationBuffer);
                this.dataBuffer = (nint)pDestinationBuffer;
                this.InvalidateDataLines();
            }
        }

        private void UnlockDataBuffer()
        {
            // Releases only a pointer that is actually held, so repeated calls do nothing.
            if (this.dataBufferMemory != null && this.dataBuffer != IntPtr.Zero)
            {
                this.dataBufferMemory.ReleasePointer();
                this.dataBuffer = IntPtr.Zero;
            }
        }

        private unsafe void LockDataLines()
        {
            // Acquires the table's address once per lock cycle, like LockDataBuffer does for the
            // pixels.
            if (this.dataLinesWithBorderMemory != null && this.dataLinesWithBorder == IntPtr.Zero)
            {
                byte* pDestinationBuffer = null;
                this.dataLinesWithBorderMemory.AcquirePointer(ref pDestinationBuffer);
                this.dataLinesWithBorder = (nint)pDestinationBuffer;
            }
        }

        private void UnlockDataLines()
        {
            if (this.dataLinesWithBorderMemory != null && this.dataLinesWithBorder != IntPtr.Zero)
            {
                this.dataLinesWithBorderMemory.ReleasePointer();
                this.dataLinesWithBorder = IntPtr.Zero;
            }
        }
        #endregion

        #region Arithmetics
        public static Image2d operator +(Image2d a, Image2d b)
        {
            return Image2d.Arithmetic(Operation.Addition, a, b) as Image2d;
        }

        public static Image2d operator +(Image2d a, double b)
        {
            // The scalar goes in the inputs ahead of the image, for either operand order.
            return Image2d.Arithmetic(Operation.Addition, b, a) as Image2d;
        }

        public static Image2d operator +(double a, Image2d b)
        {
            return Image2d.Arithmetic(Operation.Addition, a, b) as Image2d;
        }

        public static Image2d operator -(Image2d a, Image2d b)
        {
            return Image2d.Arithmetic(Operation.Subtraction, a, b) as Image2d;
        }

        public static Image2d operator -(Image2d a, double b)
        {
            // Subtracting a scalar is sent as Addition of its negation. Example: img - 5 becomes
            // Addition with -5.
            return Image2d.Arithmetic(Operation.Addition, -b, a) as Image2d;
        }

        public static Image2d operator -(double a, Image2d b)
        {
            // Scalar minus image keeps Subtraction, with the scalar first.
            return Image2d.Arithmetic(Operation.Subtraction, a, b) as Image2d;
        }

        public static Image2d operator *(Image2d a, Image2d b)
        {
            return Image2d.Arithmetic(Operation.Multiplication, a, b) as Image2d;
        }

        public static Image2d operator *(Image2d a, double b)
        {
            return Image2d.Arithmetic(Operation.Multiplication, b, a) as Image2d;
        }

        public static Image2d operator *(double a, Image2d b)
        {
            return Image2d.Arithmetic(Operation.Multiplication, a, b) as Image2d;
        }

        public static Image2d operator /(Image2d a, Image2d b)
        {
            return Image2d.Arithmetic(Operation.Division, a, b) as Image2d;
        }

        public static Image2d operator /(Image2d a, double b)
        {
            // Division by a scalar is sent as Multiplication by 1.0 / b. A b of 0 gives an
            // infinite factor in double arithmetic.
            return Image2d.Arithmetic(Operation.Multiplication, 1.0 / b, a) as Image2d;
        }

        public static Image2d operator /(double a, Image2d b)
        {
            return Image2d.Arithmetic(Operation.Division, a, b) as Image2d;
        }

        private static object Arithmetic(Operation operation, params object[] inputs)
        {
            // The operators always pass an operand of 0.0. Scalars travel inside the inputs array.
            return Image2d.Arithmetic(operation, 0.0, inputs);
        }

        private static object Arithmetic(Operation operation, double operand, params object[] inputs)
        {
            // Loads the processing assembly by name and invokes its static Execute with
            // (operation, operand, inputs). A result that is not an Image2d becomes null through
            // the as casts above.
            Assembly asm = Assembly.Load("Zenlelio.Micro.Processing");
            System.Type type = asm.GetType("Zenlelio.Micro.Processing.ScalarArithmetic");
            object result = type.InvokeMember("Execute", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static, null, null, new object[] { operation, operand, inputs }, CultureInfo.InvariantCulture);
            return result;
        }

        #endregion Arithmetics

        public unsafe void SetArray(float[,] array)
        {
            // The array is indexed [row, column]. A size mismatch returns without writing
            // anything.
            int height = array.GetLength(0);
            int width = array.GetLength(1);
            if ((width != Width) || (height != Height))
                return;
            Image2d Image = this;
            if (Image == null)
                return;

            Image.BeginAccess();
            // Only Gray8, Gray16 and Gray32Float are written. Other pixel types are left
            // unchanged, and only inner pixels are written through the row pointers.
            switch (pixelType)
            {
                case PixelType.Gray8:
                    {
                        byte** pDstLines8 = (byte**)Image.GetDataLines();
                        for (int nRow = 0; nRow < height; nRow++)
                        {
                            byte* pDstLine = *(pDstLines8 + nRow);
                            for (int nCol = 0; nCol < width; nCol++)
                                *pDstLine++ = (byte)array[nRow, nCol];
                        }
                    }
                    break;
                case PixelType.Gray16:
                    {
                        ushort** pDstLines16 = (ushort**)Image.GetDataLines();
                        for (int nRow = 0; nRow < height; nRow++)
                        {
                            ushort* pDstLine = *(pDstLines16 + nRow);
                            for (int nCol = 0; nCol < width; nCol++)
                                *pDstLine++ = (ushort)array[nRow, nCol];
                        }
                    }
                    break;
                case PixelType.Gray32Float:
                    {
                        float** pDstLines32 = (float**)Image.GetDataLines();
                        for (int nRow = 0; nRow < height; nRow++)
                        {
                            float* pDstLine = *(pDstLines32 + nRow);
                            for (int nCol = 0; nCol < width; nCol++)
                                *pDstLine++ = (float)array[nRow, nCol];
                        }
                    }
                    break;
            }
            Image.EndAccess();
        }

        #region IImage2dExtension
        /// <summary>
        /// Copied by InitializeFrom(Image2d, modes, pixelType) and set by SetImage and SetImages.
        /// Buffer layout never uses it.
        /// </summary>
        private int borderSizeOrg;

        /// <summary>
        /// Assigns only the name, so images built this way keep ImageId at long.MaxValue.
        /// </summary>
        public Image2d(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Raised only by the BorderSize setter.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// The explicit interface property shares the same name field.
        /// </summary>
        string IImage2dExtensions.Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
            }
        }

        public Int32Rect SourceRect
        {
            get
            {
                return this.sourceRect;
            }

            internal set
            {
                this.sourceRect = value;
            }
        }

        public ImageComponent ImageComponent
        {
            get
            {
                return this.imageComponent;
            }

            internal set
            {
                this.imageComponent = value;
            }
        }

        public int BorderSize
        {
            get
            {
                // Reports only the left border width.
                return this.border.Left;
            }

            internal set
            {
                // Replaces the border with a uniform one of this size on every side and notifies
                // listeners. The buffer and row table are left as they are.
                this.border = new Image2dBorder(value);
                this.OnPropertyChanged("BorderSize");
            }
        }

        /// <summary>
        /// the original Border Size of the image.
        /// </summary>
        public int BorderSizeOrg
        {
            get
            {
                return this.borderSizeOrg;
            }

            internal set
            {
                this.borderSizeOrg = value;
            }
        }
        #endregion

        #region Set_Image2d
        public static void SetImages(Image2d[] images, ImageAccessor imageAccessor, Int32Rect sourceRect, PixelType pixelType, int borderSize)
        {
            // A null accessor leaves the images untouched.
            if (imageAccessor == null)
                return;

            SubsetBounds correctBounds = GetCorrectBounds(imageAccessor, true, false);

            // for computing images use the same pixeltype
            for (int i = 0; i < images.Length; i++)
            {
                // Each image records the border size and source rectangle. Because of the
                // reinitialisation below, the pixel border is finally set by DeflateSize.
                images[i].BorderSizeOrg = borderSize;
                images[i].BorderSize = borderSize;
                images[i].SourceRect = sourceRect;
            }

            var componentPixelType = PixelHelper.GetComponentPixelType(imageAccessor.PixelType);

            // expand size with border to get correct pixels for boarders
            var innerBounds = imageAccessor.Bounds.Clone();
            // The accessor bounds are grown by borderSize on each side so that real neighbour
            // pixels are read. Example: 100x80 at (10,10) with 2 becomes 104x84 at (8,8).
            innerBounds.StartX -= borderSize;
            innerBounds.StartY -= borderSize;
            innerBounds.SizeX += 2 * borderSize;
            innerBounds.SizeY += 2 * borderSize;
            var imageAccessorInnerBorded = new ImageAccessor(imageAccessor.Container, innerBounds, BoundsOrigin.Absolute);
            var sourceRectBorded = new Int32Rect(0, 0, innerBounds.SizeX, innerBounds.SizeY);

            // copy the data multichannel-optimized
            var initModes = Image2dInitializeModes.CopyContent | Image2dInitializeModes.DataInit;
            // This passes through the three-image static InitializeFrom with no border, so the
            // guards there apply: three images and a colour accessor.
            Image2d.InitializeFrom(images, imageAccessorInnerBorded, sourceRectBorded, Image2dBorder.Empty, initModes, componentPixelType);

            // after borders are not needed we can clip them again
            for (int i = 0; i < images.Length; i++)
            {
                // Turns the outer ring of borderSize pixels into border again, restoring the
                // accessor's inner size.
                images[i].DeflateSize(borderSize);
            }
        }

        public void SetImage(ImageAccessor imageAccessor, Int32Rect sourceRect, ImageComponent imageComponentSrc, PixelType pixelType, int borderSize)
        {
            if (imageAccessor == null)
                return;

            SubsetBounds correctBounds = GetCorrectBounds(imageAccessor, true, false);

            // Same outline as SetImages for one image. The chosen component decides what is
            // copied.
            this.ImageComponent = imageComponentSrc;
            this.BorderSizeOrg = borderSize;
            this.BorderSize = borderSize;
            this.SourceRect = sourceRect;
            var componentPixelType = PixelHelper.GetComponentPixelType(imageAccessor.PixelType);
            var pixelComponentType = PixelHelper.GetComponentPixelType(pixelType);

            // expand size with border to get correct pixels for boarders
            int border = this.BorderSize;
            // The bounds are grown by the border on every side, as in SetImages.
            var innerBounds = imageAccessor.Bounds.Clone();
            innerBounds.StartX -= border;
            innerBounds.StartY -= border;
            innerBounds.SizeX += 2 * border;
            innerBounds.SizeY += 2 * border;
            var imageAccessorInnerBorded = new ImageAccessor(imageAccessor.Container, innerBounds, BoundsOrigin.Absolute);
            var sourceRectBorded = new Int32Rect(0, 0, innerBounds.SizeX, innerBounds.SizeY);

            // copy the data
            var initModes = Image2dInitializeModes.CopyContent | Image2dInitializeModes.DataInit;
            // Scalar sources are copied whole in their component type. The ImageComponent value is
            // ignored for them.
            if (PixelHelper.IsScalar(imageAccessor.PixelType))
            {
                this.InitializeFrom(imageAccessorInnerBorded, sourceRectBorded, Image2dBorder.Empty, initModes, pixelComponentType);
                this.DeflateSize(border);
                return;
            }

            switch (this.ImageComponent)
            {
                //Split colors and convert the color into gray.
                case ImageComponent.Red:
                // The enum's integer value is passed as pixelComponentIndex, so one component per
                // pixel is copied.
                case ImageComponent.Green:
                case ImageComponent.Blue:
                    this.InitializeFrom(imageAccessorInnerBorded, sourceRectBorded, Image2dBorder.Empty, initModes, pixelComponentType, (int)this.ImageComponent);
                    this.DeflateSize(borderSize);
                    break;

                //Gray
                case ImageComponent.Gray:
                    // No component index is given, so whole pixels are copied and converted to the
                    // component pixel type.
                    this.InitializeFrom(imageAccessorInnerBorded, sourceRectBorded, Image2dBorder.Empty, initModes, pixelComponentType);
                    this.DeflateSize(borderSize);
                    break;

                //Pseudo color
                case ImageComponent.Firered: // need full data, so don't convert pixeltype
                    // Keeps the requested pixel type rather than a component type. Other
                    // ImageComponent values copy nothing.
                    this.InitializeFrom(imageAccessorInnerBorded, sourceRectBorded, Image2dBorder.Empty, initModes, pixelType);
                    this.DeflateSize(borderSize);
                    break;

                default:
                    break;
            }
        }

        public void SetImage(ImageAccessor imageAccessor, ImageComponent imageComponent, PixelType pixelType, int borderSize)
        {
            SetImage(imageAccessor, Int32Rect.Empty, imageComponent, pixelType, borderSize);
        }

        public void SetImage(ImageAccessor imageAccessor, ImageComponent imageComponent)
        {
            SetImage(imageAccessor, Int32Rect.Empty, imageComponent, (imageAccessor == null ? PixelType.Gray8 : imageAccessor.PixelType), 0);
        }

        public void SetImage(ImageAccessor imageAccessor)
        {
            SetImage(imageAccessor, Int32Rect.Empty, ImageComponent.Gray, (imageAccessor == null ? PixelType.Gray8 : imageAccessor.PixelType), 0);
        }


        /// <summary>
        /// Reads the event once per check. Only BorderSize raises it.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        #region Helper Functions
        /// <summary>
        /// Starts from the accessor's bounds. When the sub-blocks found inside them span different
        /// bounds, the start and size of each contained dimension are taken from the sub-blocks
        /// instead.
        /// </summary>
        private static SubsetBounds GetCorrectBounds(ImageAccessor thisImageAccessor, bool includeXY, bool includeM)
        {
            SubsetBounds bounds = thisImageAccessor.Bounds.Clone();
            ImageSubBlockCollection iSubBlocks = thisImageAccessor.GetSubBlocks(thisImageAccessor.Bounds, 1.0, 1e-05);
            SubsetBounds subBlockBounds = iSubBlocks.GetBounds();
            if (!subBlockBounds.Matches(thisImageAccessor.Bounds))
            {
                foreach (ImageDimension dim in subBlockBounds.GetContainedDimensions(includeXY, includeM))
                {
                    bounds.SetStart(dim, subBlockBounds.GetStart(dim));
                    bounds.SetSize(dim, subBlockBounds.GetSize(dim));
                }
            }
            return bounds;
        }
        #endregion
    }
}
