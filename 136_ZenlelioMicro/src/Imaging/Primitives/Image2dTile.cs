using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections;
using System.Windows;

namespace Zenlelio.Micro.Imaging.Primitives
{
    /// <summary>Structure to define the size and user parameters of a single image2dNative tile</summary>
    /// <remarks>IndexX = 0, IndexY = 0, CountX = 1, CountY = 1 for an image2dNative which is not divided into tiles</remarks>
    /// <remarks>CountX and CountY are identical for all tiles of one image2dNative</remarks>
    public sealed class Image2dTile
    {
        /// <summary>
        /// Public struct field, so assigning Rect elsewhere copies it.
        /// </summary>
        public System.Windows.Int32Rect Rect;

        private int indexX, indexY;
        private int countX, countY;

        /// <summary>Initializes a single tile covering the given rectangle</summary>
        public Image2dTile(int left, int top, int width, int height)
        {
            Rect.X = left;
            Rect.Y = top;
            Rect.Width = width;
            Rect.Height = height;
            indexX = 0;
            indexY = 0;
            countX = 1;
            countY = 1;
        }

        /// <summary>Initializes all parameters</summary>
        public Image2dTile(int left, int top, int width, int height, int indexX, int indexY, int countX, int countY)
        {
            Rect.X = left;
            Rect.Y = top;
            Rect.Width = width;
            Rect.Height = height;
            this.indexX = indexX;
            this.indexY = indexY;
            this.countX = countX;
            this.countY = countY;
        }

        /// <summary>Initializes the rectangle with the rectangle of an existing instance</summary>
        public Image2dTile(Image2dTile src)
        {
            // Copies only the rectangle. Indices and counts stay 0, unlike the four-argument
            // constructor, which sets the counts to 1. Tiles built by SubDivide therefore report
            // CountX and CountY as 0.
            Rect = src.Rect;
        }

        /// <summary>Initializes the rectangle with the given rectangle</summary>
        public Image2dTile(Int32Rect src)
        {
            Rect = src;
        }

        /// <summary>Index of the tile in x-direction</summary>
        public int IndexX { get { return this.indexX; } }
        /// <summary>Index of the tile in y-direction</summary>
        public int IndexY { get { return this.indexY; } }
        /// <summary>Count if tiles in x-direction</summary>
        public int CountX { get { return this.countX; } }
        /// <summary>Count if tiles in y-direction</summary>
        public int CountY { get { return this.countY; } }

        public override string ToString()
        {
            return String.Format("{{Tile2d {0} @({1};{2})}}", this.Rect, this.indexX, this.indexY);
        }

    }

    /// <summary>
    /// Provides information about a single tile/ scanline. Start is always the first pixel
    /// of the resulting image2dNative. The tile size may be smaler than the initial
    /// specification if the tiling can be aligned horizonal or vertical
    /// </summary>
    [DebuggerDisplay("{GetDebugText()}")]
    public class TileSizeInfo
    {
        /// <summary>starting position</summary>
        public int Start;
        /// <summary>total number of pixels</summary>
        public int Size;

        /// <summary>
        /// Inits the instance
        /// </summary>
        /// <param name="start">starting position</param>
        /// <param name="size">total number of pixels</param>
        public void Set(int start, int size)
        {
            Start = start;
            Size = size;
        }

        /// <summary>
        /// get a text for the debugger
        /// </summary>
        /// <returns>text</returns>
        private string GetDebugText()
        {
            return string.Format("TileSizeInfo: Start={0}, Size={1}", Start, Size);
        }
    }

    /// <summary>
    /// Collection of tiles holding all parameters, which will be passed to the processing core
    /// </summary>
    public class Image2dTileCollection : IEnumerable<Image2dTile>
    {
        private List<Image2dTile> accessTiles = new List<Image2dTile>();
        /// <summary>initialize a new instance</summary>
        /// <param name="type">how the image2dNative should be subdivided</param>
        /// <param name="left">xOffset</param>
        /// <param name="top">yOffset</param>
        /// <param name="width">image2dNative width</param>
        /// <param name="height">image2dNative height</param>
        /// <param name="maximumPixelCount">processor dependent maximum count of pixels/tile</param>
        public Image2dTileCollection(Image2dTileMode type, int left, int top, int width, int height, int maximumPixelCount)
        {
            Init(type, left, top, width, height, maximumPixelCount);
        }

        /// <summary>
        /// create a copy, which is a partial view onto the original. E.g. 8 tiles, need to be
        /// subdivided by 3 - the new collection will contain 3(first 2 croups), 3(second group) and 2(remainig part)
        /// </summary>
        /// <param name="tilesSrc">source for the copy</param>
        /// <param name="ofs">start of the part</param>
        /// <param name="size">size of the new one</param>
        private Image2dTileCollection(Image2dTileCollection tilesSrc, int ofs, int size)
        {
            // Each entry is a new tile holding only the rectangle of tilesSrc[ofs] through
            // tilesSrc[ofs + size - 1]. An index past the source end throws from the list indexer.
            accessTiles.Clear();
            for (int i = ofs; i < (ofs + size); i++)
            {
                Image2dTile tile = new Image2dTile(tilesSrc[i]);
                accessTiles.Add(tile);
            }
        }

        /// <summary>Returns the number of tiles, for which internal memory will be allocated</summary>
        public int Count { get { return accessTiles.Count; } }
        /// <summary>Accesses inner collection</summary>
        /// <param name="index">Index to be read</param>
        /// <returns>value at position</returns>
        public Image2dTile this[int index] { get { return accessTiles[index]; } }

        /// <summary>
        /// creates distinct tiles for distribution over processors
        /// </summary>
        /// <param name="processorCount">number of typically available hardware processing threads</param>
        /// <returns>an array of references, where the length of the array equals the processor count</returns>
        public Image2dTileCollection[] SubDivide(int processorCount)
        {
            int count = this.Count; // manipulating a loop index is never a good pattern
            // Integer division, so processorCount 0 throws DivideByZeroException. Every slice
            // except the last gets this many tiles, and the last gets the rest. For example, 8
            // tiles over 3 processors give 2, 2 and 4, and 2 tiles over 4 give 0, 0, 0 and 2.
            int perProcessorTilecount = count / processorCount;
            int currentOfs = 0;
            int currentLength = perProcessorTilecount;
            Image2dTileCollection[] ret = new Image2dTileCollection[processorCount]; // makes now sense, since the length of tile array is just the number of processors
            //and not the number of tiles
            for (int i = 0; i < processorCount; i++)
            {
                // correcting currentLength of the loop>
                if (i == processorCount - 1)
                {
                    currentLength = count - currentOfs;
                }

                //create a range of tiles from the original ones, try to avoid the internal allocation memory.
                ret[i] = new Image2dTileCollection(this, currentOfs, currentLength); //ret.Length = processor count
                currentOfs += perProcessorTilecount;
            }
            return ret;
        }

        #region IEnumerable<Image2dTile> Members

        /// <summary>Returns an enumerator that iterates through the collection.</summary>
        public IEnumerator<Image2dTile> GetEnumerator()
        {
            // Returns the boxed list enumerator, so changing accessTiles during enumeration throws
            // as it does with List<T>.
            return (IEnumerator<Image2dTile>)accessTiles.GetEnumerator();
        }

        /// <summary>Removes all items from the inner tile collection</summary>
        public void Clear()
        {
            accessTiles.Clear();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return accessTiles.GetEnumerator();
        }
        #endregion

        /// <summary>
        /// does the calculations for tile subdivision
        /// </summary>
        /// <param name="tiles">calculation results</param>
        /// <param name="start">starting position</param>
        /// <param name="size">total number of pixels</param>
        /// <param name="tileSize">number of pixels for 1 tile</param>
        /// <returns></returns>
        internal static int GetTileSizes(out List<TileSizeInfo> tiles, int start, int size, int tileSize)
        {
            // Splits [start, start + size) into runs of tileSize with a shorter last run. For
            // example, start 10, size 25 and tileSize 10 give (10,10), (20,10), (30,5). At least
            // one entry is always produced, with size 0 when size is 0. tileSize must be positive.
            tiles = new List<TileSizeInfo>(size / tileSize + 1);
            int end = start + size - 1;
            do
            {
                int curEnd = (start + tileSize - 1);
                if (end < curEnd)
                    curEnd = end;

                var ti = new TileSizeInfo();
                ti.Set(start, curEnd - start + 1);
                tiles.Add(ti);
                start += tileSize;
            } while (end >= start);

            return tiles.Count;
        }

        /// <summary>
        /// does the calculations for tile subdivision
        /// </summary>
        /// <param name="type">subdivision mode of the tiles</param>
        /// <param name="left">left position of the ROI</param>
        /// <param name="top">top position of the ROI</param>
        /// <param name="width">width of the tile for rectangular ROI</param>
        /// <param name="height">height of the tile for rectangular ROI</param>
        /// <param name="maximumPixelCount">maximum number of pixels, which can be computed in one chunk</param>
        private void Init(Image2dTileMode type, int left, int top, int width, int height, int maximumPixelCount)
        {
            this.accessTiles.Clear();
            // Single ignores maximumPixelCount and yields one tile with indices 0 and counts 1.
            if (type == Image2dTileMode.Single)
            {
                Image2dTile tile = new Image2dTile(left, top, width, height);
                this.accessTiles.Add(tile);
            }
            else
            {
                int tileWidth, tileHeight;
                List<TileSizeInfo> xpositions, ypositions;
                switch (type)
                {
                    case Image2dTileMode.Horizontal:
                        tileWidth = width;
                        // Full-width strips with as many rows as fit in maximumPixelCount. Width
                        // 1000, height 500 and maximum 100000 give 100-row strips, five tiles in
                        // all. Width 0 throws DivideByZeroException.
                        tileHeight = maximumPixelCount / width;
                        break;
                    case Image2dTileMode.Vertical:
                    // VerticalRows is subdivided exactly like Vertical.
                    case Image2dTileMode.VerticalRows:
                        tileWidth = maximumPixelCount / height;
                        tileHeight = height;
                        break;
                    case Image2dTileMode.Square:
                        // The side is the truncated square root, e.g. 1000000 gives 1000 by 1000
                        // tiles.
                        int maxLen = (int)Math.Sqrt(maximumPixelCount);
                        tileWidth = maxLen;
                        tileHeight = maxLen;
                        break;
                    default:
                        tileWidth = width;
                        tileHeight = height;
                        break;
                }

                // A budget smaller than one row or column gives 0. Clamping to 1 keeps
                // GetTileSizes from dividing by zero and lets its loop advance.
                if (tileWidth <= 0)
                    tileWidth = 1;
                if (tileHeight <= 0)
                    tileHeight = 1;

                GetTileSizes(out xpositions, left, width, tileWidth);
                GetTileSizes(out ypositions, top, height, tileHeight);
                // Tiles are added row by row, so the tile at (i, j) sits at index j * CountX + i.
                for (int j = 0; j < ypositions.Count; j++)
                {
                    for (int i = 0; i < xpositions.Count; i++)
                    {
                        Image2dTile tile = new Image2dTile(xpositions[i].Start, ypositions[j].Start, xpositions[i].Size,
                                                           ypositions[j].Size, i, j, xpositions.Count, ypositions.Count);
                        this.accessTiles.Add(tile);
                    }
                }
            }
        }
    }
}
