using System;
using calnera.analysis.core;

namespace calnera.analysis.imageProcessing.utils
{
    /// <summary>
    /// A region splitter with a fixed tile size for the inner tiles and variable sizes for the tiles at the border.
    /// </summary>
    public class FixedRegionSplitter : IRegionSplitter
    {

        #region Members

        /// <summary>
        /// The number of tiles per axis, indexed as 0 = x, 1 = y, 2 = z. Each axis has its own
        /// first, middle and last tile size.
        /// </summary>
        private readonly int[] m_splits;
        private readonly int[] m_leftSplitSizes;
        private readonly int[] m_rightSplitSizes;
        private readonly int[] m_centerSplitSizes;

        /// <inheritdoc />
        public ImageRegion Region { get; }
        /// <inheritdoc />
        public int SplitCount => m_splits[0] * m_splits[1] * m_splits[2];

        /// <summary>
        /// Gets the splits in the selected dimension.
        /// </summary>
        /// <param name="dim">0 = x, 1 = y, 2 = z</param>
        /// <returns>The size of the dimension.</returns>
        public int Splits(int dim)
        {
            return m_splits[dim];
        }

        /// <inheritdoc />
        public int MaximumParallelProcessorCount { get; set; } = 1;

        /// <inheritdoc />
        public ImageRegion GetSplit(int i)
        {
            if (i < 0 || i >= SplitCount)
            {
                throw new ArgumentOutOfRangeException(nameof(i));
            }
            // The linear index runs over x fastest, then y, then z. With splits {3,2,2}, i = 7
            // gives x 1, y 0, z 1.
            var xi = i % m_splits[0];
            var yi = (i / m_splits[0]) % m_splits[1];
            var zi = i / (m_splits[0] * m_splits[1]);
            return GetSplit(xi, yi, zi);
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Creates a tiling of the provided region 
        /// </summary>
        /// <param name="fullRegion">The IPR fullRegion</param>
        /// <param name="region">The current IPR region.</param>
        /// <param name="sizeX">The tile size in x.</param>
        /// <param name="sizeY">The tile size in y.</param>
        /// <param name="sizeZ">The tile size in z.</param>
        /// <param name="borderX">The overlap or border in x.</param>
        /// <param name="borderY">The overlap or border in y.</param>
        /// <param name="borderZ">The overlap or border in z.</param>
        public FixedRegionSplitter(ImageRegion fullRegion, ImageRegion region, int sizeX, int sizeY, int sizeZ, int borderX = 0, int borderY = 0, int borderZ = 0)
        {
            Region = region;

            // Offsets are relative to the full region. Tiles are laid out on the full data, and
            // the sub-region then picks out the tiles it overlaps.
            GetSplitCount(fullRegion.Width, region.Left - fullRegion.Left, region.Width, sizeX, borderX, out var sx, out var slx, out var scx, out var srx);
            GetSplitCount(fullRegion.Height, region.Top - fullRegion.Top, region.Height, sizeY, borderY, out var sy, out var sly, out var scy, out var sry);
            GetSplitCount(fullRegion.Depth, region.Front - fullRegion.Front, region.Depth, sizeZ, borderZ, out var sz, out var slz, out var scz, out var srz);

            m_splits = new[] { sx, sy, sz };
            m_leftSplitSizes = new[] { slx, sly, slz };
            m_centerSplitSizes = new[] { scx, scy, scz };
            m_rightSplitSizes = new[] { srx, sry, srz };
        }
        #endregion

        #region Methods

        /// <summary>
        /// The first tile starts at min, and the last tile ends at max. Middle tiles follow on from
        /// the first tile with a step of centerSize. max is inclusive.
        /// </summary>
        private static void GetSplit(int i, int splitCount, int leftSize, int centerSize, int rightSize, int min, int max, out int splitPos, out int splitSize)
        {
            if (i == 0)
            {
                splitPos = min;
                // Clamped so that a single tile never runs past the region.
                splitSize = Math.Min(leftSize, max - min + 1);
            }
            else if (i == splitCount - 1)
            {
                splitPos = max + 1 - rightSize;
                splitSize = rightSize;
            }
            else
            {
                splitPos = min + leftSize + (i - 1) * centerSize;
                splitSize = centerSize;
            }
        }

        /// <summary>
        /// Gets a single region split.
        /// </summary>
        /// <param name="xi">index x</param>
        /// <param name="yi">index y</param>
        /// <param name="zi">index z</param>
        /// <returns>The tile</returns>
        public ImageRegion GetSplit(int xi, int yi, int zi)
        {
            GetSplit(xi, m_splits[0], m_leftSplitSizes[0], m_centerSplitSizes[0], m_rightSplitSizes[0], Region.Left, Region.Right, out var x0, out var w);
            GetSplit(yi, m_splits[1], m_leftSplitSizes[1], m_centerSplitSizes[1], m_rightSplitSizes[1], Region.Top, Region.Bottom, out var y0, out var h);
            GetSplit(zi, m_splits[2], m_leftSplitSizes[2], m_centerSplitSizes[2], m_rightSplitSizes[2], Region.Front, Region.Back, out var z0, out var d);

            return new ImageRegion(x0, y0, z0, w, h, d);
        }

        /// <summary>
        ///  Gets the parameters for a row (or column or slice) from an (more or less) equally spaced tiling of a dimension.
        /// </summary>
        /// <param name="fullSize">the size of the dimension of the whole data that should be split</param>
        /// <param name="start">the start of the full size where this tiling should begin</param>
        /// <param name="size">the size where this tiling should run</param>
        /// <param name="maxTileSize">the requested tile size</param>
        /// <param name="border">the overlap of two tiles</param>
        /// <param name="count">The number of resulting tiles in this dimension.</param>
        /// <param name="leftSize">the size of the first tile</param>
        /// <param name="centerSize">the size of a tile in the middle</param>
        /// <param name="rightSize">the size of the last tile</param>
        private static void GetSplitCount(int fullSize, int start, int size, int maxTileSize, int border, out int count, out int leftSize, out int centerSize, out int rightSize)
        {
            // Each tile must keep at least one pixel after an overlap is taken from both sides.
            if (maxTileSize - 2 * border <= 0)
            {
                throw new ArgumentException("Failed to tile the data. The overlap should be smaller than half tileSize. Adjust the tile size or overlap settings of your model.");
            }

            // The data fits in one tile, so the only tile covers the whole requested size.
            if (fullSize <= maxTileSize)
            {
                count = 1;
                leftSize = centerSize = rightSize = size;
                return;
            }

            if (fullSize <= 2 * (maxTileSize - border))
            {
                count = 2;
                // Two halves, rounded up. For example, a full size of 101 gives two tiles of 51.
                leftSize = centerSize = rightSize = (int)Math.Ceiling(fullSize * 0.5);
            }
            else
            {
                // The number of middle tiles needed after two edge tiles of (tile - border) each.
                // For example, fullSize 1000, tile 256 and border 16 give ceil(488 / 224) = 3.
                var splitWidth = (int)Math.Ceiling((float)(fullSize - 2 * (maxTileSize - border)) / (maxTileSize - 2 * border));
                // The surplus pixels when every tile has full size. In the same example, 2*256 +
                // 3*256 - 1000 = 280.
                var remainder = 2 * maxTileSize + splitWidth * maxTileSize - fullSize;
                // The surplus is spread over both sides of each middle tile and over the edge
                // tiles. For example, floor(280 / 8) = 35, so middle tiles are 186 wide.
                var cs = (int)Math.Floor(remainder / (2d + 2 * splitWidth));
                // The rest is split between the first and last tiles. For example, floor((280 -
                // 210) / 2) = 35, so the first tile is 221.
                var cr = (int)Math.Floor((remainder - 2 * splitWidth * cs) * 0.5);

                count = 2 + splitWidth;
                leftSize = maxTileSize - cr;
                centerSize = maxTileSize - 2 * cs;
                // The last tile takes whatever is left, so the sizes always add up to fullSize.
                // For example, 1000 - 221 - 3*186 = 221.
                rightSize = fullSize - leftSize - splitWidth * centerSize;
            }

            // When the region covers the full data, the full tiling is used unchanged.
            if (fullSize == size)
            {
                return;
            }

            var cFull = fullSize - rightSize;
            var iFull = start + size - 1; // Full region is assumed to include region

            // The region lies entirely inside the first tile or the last tile. It then gets a
            // single tile of its own size.
            if (start >= cFull || iFull < leftSize)
            {
                count = 1;
                leftSize = centerSize = rightSize = size;
                return;
            }

            int start2;

            // The region ends inside the last full tile. That tile is trimmed to end at the
            // region's last pixel.
            if (iFull >= cFull)
            {
                start2 = count - 1;
                rightSize = iFull - cFull + 1;
            }
            else
            {
                // Otherwise, find the middle tile holding the region's last pixel and trim it so
                // it ends there.
                start2 = 1 + (int)Math.Floor((double)(iFull - leftSize) / centerSize);
                rightSize = iFull - (leftSize + (start2 - 1) * centerSize) + 1;
            }

            int start1;
            if (start < leftSize)
            {
                start1 = 0;
                // The first tile is shortened by the offset, so it begins exactly at the region
                // start.
                leftSize = leftSize - start;
            }
            else
            {
                start1 = 1 + (int)Math.Floor((double)(start - leftSize) / centerSize);
                leftSize = leftSize + start1 * centerSize - start;
            }

            // Only the tiles from start1 to start2 are kept. Trimmed first and last sizes line up
            // with Region.Left and Region.Right in GetSplit.
            count = start2 - start1 + 1;
        }
        #endregion
    }
}
