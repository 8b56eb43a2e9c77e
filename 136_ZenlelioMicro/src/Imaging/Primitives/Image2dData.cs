using System;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Imaging.Primitives
{
    /// <summary>
    /// 2d image2dNative data 
    /// </summary>
    public unsafe struct Image2dData
    {
        #region native compatible image2dNative data structure

        /// <summary>Current width.</summary>
        public int width;
        /// <summary>Current height</summary>
        public int height;
        /// <summary>type of the pixel</summary>
        public int pixelType;
        /// <summary>pointer to the first line</summary>
        public IntPtr dataLines;
        /// <summary>border description</summary>
        public Image2dBorder border;
        /// <summary>x origin in the the unchanged coordinates</summary>
        public int leftOrg;
        /// <summary>y origin in the the unchanged coordinates</summary>
        public int topOrg;
        /// <summary>width of the source</summary>
        public int widthOrg;
        /// <summary>height of the source</summary>
        public int heightOrg;
        /// <summary>Owner of memory.</summary>
        public Image2d Owner;

        #endregion

        /// <summary>
        /// our static empty instance
        /// </summary>
        private static readonly Image2dData empty;

        /// <summary>
        /// Initializes the <see cref="Image2dData"/> struct.
        /// </summary>
        static Image2dData()
        {
            empty = new Image2dData();
        }

        /// <summary>
        /// Gets the empty data instance.
        /// </summary>
        /// <value>The empty.</value>
        public static Image2dData Empty
        {
            get { return empty; }
        }

        /// <summary>
        /// Gets the type of the pixel.
        /// </summary>
        /// <value>The type of the pixel.</value>
        public PixelType PixelType
        {
            get { return (PixelType)this.pixelType; }
        }

        /// <summary>
        /// Gets the width.
        /// </summary>
        /// <value>The width.</value>
        public int Width
        {
            get { return this.width; }
        }

        /// <summary>
        /// Gets the height.
        /// </summary>
        /// <value>The height.</value>
        public int Height
        {
            get { return this.height; }
        }

        #region Valid flags for the borders
        /// <summary>
        /// Gets a value indicating whether [left valid].
        /// </summary>
        /// <value><c>true</c> if [left valid]; otherwise, <c>false</c>.</value>
        public bool LeftValid
        {
            // True when the view starts to the right of source column 0, so source pixels exist on
            // its left. leftOrg 0 gives false.
            get { return this.leftOrg != 0; }
        }

        /// <summary>
        /// Gets a value indicating whether [top valid].
        /// </summary>
        /// <value><c>true</c> if [top valid]; otherwise, <c>false</c>.</value>
        public bool TopValid
        {
            get { return this.topOrg != 0; }
        }

        /// <summary>
        /// Gets a value indicating whether [right valid].
        /// </summary>
        /// <value><c>true</c> if [right valid]; otherwise, <c>false</c>.</value>
        public bool RightValid
        {
            // False when the view ends exactly at the source's right edge, e.g. leftOrg 60, width
            // 40, widthOrg 100.
            get { return this.leftOrg + this.Width != this.widthOrg; }
        }

        /// <summary>
        /// Gets a value indicating whether [bottom valid].
        /// </summary>
        /// <value><c>true</c> if [bottom valid]; otherwise, <c>false</c>.</value>
        public bool BottomValid
        {
            get { return this.topOrg + this.Height != this.heightOrg; }
        }

        #endregion

        #region Properties filled by this class

        /// <summary>
        /// Gets the width of the (including border allocated  buffer area).
        /// </summary>
        /// <value>The width of the total.</value>
        public int TotalWidth
        {
            get { return this.width + this.border.TotalWidth; }
        }

        /// <summary>
        /// Gets the (including border allocated  buffer area) height.
        /// </summary>
        /// <value>The height of the total.</value>
        public int TotalHeight
        {
            get { return this.height + this.border.TotalHeight; }
        }

        /// <summary>
        /// Gets the size of the 
        /// </summary>
        /// <value>The size of the buffer.</value>
        public int BufferSize
        {
            // Includes the border on all sides. Width 100 with border 2+2 and height 50 with
            // border 2+2 at 2 bytes per pixel gives 104 * 54 * 2 = 11232. The product is an int
            // and can overflow for very large buffers.
            get { return this.TotalWidth * this.TotalHeight * PixelHelper.GetBytesPerPixel(this.PixelType); }
        }
        #endregion

        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        /// <value><c>true</c> if this instance is empty; otherwise, <c>false</c>.</value>
        public bool IsEmpty
        {
            get
            {
                // Measured with the border, so a zero-sized image with a non-empty border is not
                // empty.
                return TotalWidth == 0 || TotalHeight == 0;
            }
        }

        /// <summary>
        /// Gets the bump offset (stride).
        /// </summary>
        /// <returns>Stride in bytes</returns>
        public int GetStride()
        {
            // The stride includes the border columns, unlike GetBytesPerLine, which counts only
            // width.
            return TotalWidth * GetBytesPerPixel();
        }

        /// <summary>
        /// Gets the size of the pixel in bytes.
        /// </summary>
        /// <returns>Size of the pixel in bytes.</returns>
        public int GetBytesPerPixel()
        {
            return PixelHelper.GetBytesPerPixel(this.PixelType);
        }

        /// <summary>
        /// Gets the size of the line in bytes.
        /// </summary>
        /// <returns>Number of bytes per line</returns>
        public int GetBytesPerLine()
        {
            return ((PixelHelper.GetBytesPerPixel(this.PixelType) * this.width));
        }

        /// <summary>
        /// Gets the size of the pixel in bits.
        /// </summary>
        /// <returns>Size of the pixel in bits.</returns>
        public int GetBitsPerPixel()
        {
            return PixelHelper.GetBitsPerPixel(PixelType);
        }

        /// <summary>
        /// Returns pointer to the buffer.
        /// </summary>
        /// <returns>Requested pointer</returns>
        public IntPtr GetDataBuffer()
        {
            // left is number of pixel - byte offset needed
            return (IntPtr)(((byte**)dataLines)[-this.border.top] - this.border.left * PixelHelper.GetBytesPerPixel(PixelType));
        }

        /// <summary>
        /// Convert to string
        /// </summary>
        /// <returns>String </returns>
        public override string ToString()
        {
            if (IsEmpty)
                return "Empty";
            else
                return string.Format("{0}*{1} ({2}) / border : {3}", width, height, PixelType, border);
        }

        /// <summary>
        /// Gets a partial view on the image2dNative line data
        /// </summary>
        /// <param name="start">Start of the requested line stratum</param>
        /// <param name="size">Size of the requested line stratum</param>
        /// <returns>Modified copy of the current Image2dData struct that targets
        /// the requested line stratum</returns>
        public Image2dData GetLineStratumData(int start, int size)
        {
            // Returns a modified copy that shares the line-pointer table. An out-of-range request
            // returns the unchanged copy without error. Border and origin fields are not adjusted
            // to the new rows.
            Image2dData ret = this;
            if ((start >= 0) && ((start + size) <= this.height))
            {
                ret.height = size;
                byte** dataLines = (byte**)this.dataLines;
                ret.dataLines = new IntPtr(dataLines + start);
            }
            return ret;

        }

        /// <summary>
        /// Copies source to destination, according the properties of the current Image2dData and their dataLines. 
        /// Size regarding width, height and pixel-type is checked for conformity, border- and orginsize properties 
        /// are ignored.
        /// </summary>
        /// <param name="outputData">Image2dData to be used as a destination</param>
        public void CopyTo(Image2dData outputData)
        {
            // Line length comes from outputData and line count from this instance. Border columns
            // are not copied.
            if (outputData.width != this.width || outputData.height != this.height || outputData.pixelType != this.pixelType)
                throw new ArgumentException("Size or pixel type of the output data does not match.", "outputData");
            int bytesPerLine = outputData.GetBytesPerLine();
            byte** dataLines = (byte**)this.dataLines;
            byte** outputDataLines = (byte**)outputData.dataLines;

            for (int i = 0; i < height; i++)
            {
                // Row i goes from this row pointer to the output's row i, so outputData needs at
                // least height rows.
                CopyPrimitives.Copy(dataLines[i], outputDataLines[i], bytesPerLine);
            }
        }

        /// <summary>
        /// Modifies the current Imgage2dData instance to the item at column start having a width of size
        /// runs the delegate while this view onto the image2dNative is valid, and resets the view afterwards.
        /// </summary>
        /// <param name="start">First column index</param>
        /// <param name="size">number of columns.</param>
        /// <param name="columnAction">Action to be done with the data.</param>
        public void ColumnActionOnStratumData(int start, int size, Action<Image2dData> columnAction)
        {
            // start counts from the left edge of the border, not from image column 0. With
            // border.left 2, start 0 selects the first border column and start 2 the first image
            // column. An out-of-range request skips columnAction entirely.
            Image2dData requestedData = this;
            //Is the requested stratum inside of the allwed range?
            if ((start >= 0) && ((start + size) <= this.width + this.border.TotalWidth))
            {
                requestedData.width = size;
                //n bytes from the 0 position along each line
                int horizOffset = (start - this.border.left) * this.GetBytesPerPixel();
                //Total number of lines that have to be adressed
                int numberOfLines = this.height + this.border.TotalHeight;

                //create the new stride array
                Win32.GlobalUnmanagedMemory tmpMem = new Win32.GlobalUnmanagedMemory(numberOfLines * IntPtr.Size);
                // The pointer to internal memory
                byte* lineReferences = null;
                tmpMem.AcquirePointer(ref lineReferences);

                // The table holds every line, including the top and bottom border rows, with j
                // starting at -border.top. The view's dataLines points at the first image line, so
                // negative indices reach the top border lines.
                for (int i = 0, j = -this.border.top; i < numberOfLines; i++, j++)
                {
                    ((byte**)lineReferences)[i] = &((byte**)this.dataLines)[j][horizOffset];
                }
                requestedData.dataLines = (IntPtr)(((byte**)lineReferences) + this.border.top);
                // The temporary table is released right after this call, so columnAction must not
                // keep the view.
                columnAction(requestedData);
                tmpMem.ReleasePointer();
            }
        }
    }

    /// <summary>Attribute to mark functions as image2dNative processing operators.</summary>
    public sealed class Image2dProcessingPrimitiveAttribute : Attribute
    {
        public string FunctionName;
        public Image2dProcessingPrimitiveAttribute(string name) { FunctionName = name; }
    }
}
