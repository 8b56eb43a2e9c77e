/*
 * Reads voxel values of one frame and channel of an image, optionally on a downscaled grid, for
 * code that samples at physical positions. DataManagerBase holds a reader lock on the document
 * from construction to Dispose and derives the grid: DataBounds in grid voxels, PixelSize per grid
 * voxel, and factors that map grid z to source slices. DataManager reads from the image on every
 * call, one voxel per sample or one z-slice per block. BufferedDataManager reads aligned 3D blocks
 * once and keeps the most recently used ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using SharpDX;
using calnera.ImageAbstraction;
using calnera.browser;
using calnera.objectstore.geometry;
using Rectangle = System.Drawing.Rectangle;

namespace calnera.objectstore.edit.utils
{
    /// <summary>
    /// Axis-aligned box in grid voxels with inclusive bounds, so X1 == X2 gives SizeX 1.
    /// </summary>
    public class DataBlock
    {
        public int X1, X2, Y1, Y2, Z1, Z2;
        public Array Data;

        public int SizeX => X2 - X1 + 1;
        public int SizeY => Y2 - Y1 + 1;
        public int SizeZ => Z2 - Z1 + 1;

        public bool Contains(int x, int y, int z) {
            if (x < X1 || X2 < x) { return false; }
            if (y < Y1 || Y2 < y) { return false; }
            if (z < Z1 || Z2 < z) { return false; }
            return true;
        }
    }

    /// <summary>
    /// The implementations below turn physical positions into grid voxels by dividing by PixelSize
    /// and rounding.
    /// </summary>
    public interface IDataManager : IDisposable
    {
        public PixelSize PixelSize { get; }
        public PixelType PixelType { get; }
        public GeometryBounds DataBounds { get; }

        public float Sample(Vector3 p);
        public int EstimateBlockCount(BoundingBox box);
        public IEnumerable<DataBlock> GetData(BoundingBox box);
    }

    public abstract class DataManagerBase : IDataManager
    {
        /// <summary>
        /// Held in reader mode from construction until Dispose.
        /// </summary>
        DocumentLock m_documentLock;

        protected IImage5D m_image;
        protected Rectangle m_readingBounds;
        protected Vector3 m_scalingFactors;
        protected int m_frame;
        protected int m_channel;


        /// <summary>
        /// With a null document or image it returns before locking and leaves m_image null, so
        /// Sample and EstimateBlockCount return 0 and PixelType reads -1.
        /// </summary>
        protected DataManagerBase(Document document, IImage5D image, int frame, int channel, double scale) {
            if (document == null) { return; }
            if (image == null) { return; }

            m_documentLock = new DocumentLock(document);
            m_documentLock.ReaderOnly = true;
            m_documentLock.Acquire();

            m_image = image;
            m_frame = frame;
            m_channel = channel;
            PixelSize = (m_image).PixelSize;
            m_readingBounds = (m_image).Bounds.Bounds2D;

            // Scales of 1 or more read at full resolution; there is no upscaling.
            if (scale >= 1) {
                m_readingBounds = m_image.Bounds.Bounds2D;
                DataBounds = new GeometryBounds() { X1 = m_readingBounds.Left, X2 = m_readingBounds.Right - 1, Y1 = m_readingBounds.Top, Y2 = m_readingBounds.Bottom - 1, Z1 = 0, Z2 = m_image.Bounds.SizeZ - 1 };
                m_scalingFactors = Vector3.One;
            } else {
                // The factors map grid index to source index so that the first and last grid
                // voxels fall on the first and last source voxels. Example: SizeZ 100 at scale 0.5
                // gives Z2 = floor(50) - 1 = 49 and a z factor of 99 / 49 ≈ 2.02, so grid slice 49
                // reads source slice round(98.99) = 99. An axis only one voxel wide keeps factor
                // 1.
                var oldBounds = m_image.Bounds.Bounds2D;
                RectUtil.Zoom(ref m_readingBounds, scale);
                DataBounds = new GeometryBounds() { X1 = m_readingBounds.Left, X2 = m_readingBounds.Right - 1, Y1 = m_readingBounds.Top, Y2 = m_readingBounds.Bottom - 1, Z1 = 0, Z2 = Math.Max(0, (int)Math.Floor(m_image.Bounds.SizeZ * scale) - 1) };
                m_scalingFactors = new Vector3(DataBounds.SizeX > 1 ? ((float)oldBounds.Width - 1) / (DataBounds.SizeX - 1) : 1, DataBounds.SizeY > 1 ? ((float)oldBounds.Height - 1) / (DataBounds.SizeY - 1) : 1, DataBounds.Z2 > 0 ? ((float)m_image.Bounds.SizeZ - 1) / DataBounds.Z2 : 1);
                // PixelSize grows by the same factors, so a physical position divided by it lands
                // on grid indices.
                PixelSize = new PixelSize(PixelSize.X * m_scalingFactors.X, PixelSize.Y * m_scalingFactors.Y, PixelSize.Z * m_scalingFactors.Z);
            }
        }
        /// <summary>
        /// Releases the lock at most once; with m_image cleared, later samples and estimates return
        /// 0.
        /// </summary>
        public virtual void Dispose() {
            if (m_documentLock != null) {
                m_documentLock.Release();
            }
            m_documentLock = null;
            m_image = null;
        }
        public PixelSize PixelSize { get; private set; }
        /// <summary>
        /// The -1 cast stands for no image and falls into the default branches below.
        /// </summary>
        public PixelType PixelType => m_image == null ? (PixelType)(-1) : m_image.PixelType;
        public GeometryBounds DataBounds { get; private set; }



        public abstract float Sample(Vector3 p);
        public abstract int EstimateBlockCount(BoundingBox box);
        public abstract IEnumerable<DataBlock> GetData(BoundingBox box);
    }
    public class DataManager : DataManagerBase
    {
        public DataManager(Document document, IImage5D image, int frame, int channel, double scale = 0.5) : base(document, image, frame, channel, scale) {
        }

        /// <summary>
        /// Picks the nearest grid voxel by rounding, and returns 0 outside DataBounds. Example: p.Z
        /// 10 with PixelSize.Z 2 gives iz 5. Every call reads from the image again.
        /// </summary>
        public override float Sample(Vector3 p) {
            if (m_image == null) { return 0; }

            int ix = (int)Math.Round(p.X / PixelSize.X);
            int iy = (int)Math.Round(p.Y / PixelSize.Y);
            int iz = (int)Math.Round(p.Z / PixelSize.Z);

            if (ix < DataBounds.X1 || DataBounds.X2 < ix || iy < DataBounds.Y1 || DataBounds.Y2 < iy || iz < DataBounds.Z1 || DataBounds.Z2 < iz) { return 0; }

            switch (PixelType) {
                case PixelType.Uint8: {
                        return GetDataByte(ix, iy, iz);
                    }
                case PixelType.Uint16: {
                        return GetDataUShort(ix, iy, iz);
                    }
                case PixelType.Uint32: {
                        return GetDataUInt(ix, iy, iz);
                    }
                case PixelType.Float: {
                        return GetDataFloat(ix, iy, iz);
                    }
                default: {
                        return 0;
                    }
            }
        }

        /// <summary>
        /// Reads a 1x1 region at grid x/y within m_readingBounds from the source slice that grid z
        /// maps to; the other three readers differ only in element type.
        /// </summary>
        private float GetDataByte(int x, int y, int z) {
            var region = new Rectangle(x, y, 1, 1);

            var realZ = (int)Math.Round((float)(z * m_scalingFactors.Z));
            var data = new byte[1];
            PixelAccessor.Get2D(m_image).ReadArray(m_readingBounds, region, data, m_frame, realZ, m_channel);
            return data[0];
        }

        private float GetDataUShort(int x, int y, int z) {
            var region = new Rectangle(x, y, 1, 1);

            var realZ = (int)Math.Round((float)(z * m_scalingFactors.Z));
            var data = new ushort[1];
            PixelAccessor.Get2D(m_image).ReadArray(m_readingBounds, region, data, m_frame, realZ, m_channel);
            return data[0];
        }

        private float GetDataUInt(int x, int y, int z) {
            var region = new Rectangle(x, y, 1, 1);

            var realZ = (int)Math.Round((float)(z * m_scalingFactors.Z));
            var data = new uint[1];
            PixelAccessor.Get2D(m_image).ReadArray(m_readingBounds, region, data, m_frame, realZ, m_channel);
            return data[0];
        }

        private float GetDataFloat(int x, int y, int z) {
            var region = new Rectangle(x, y, 1, 1);

            var realZ = (int)Math.Round((float)(z * m_scalingFactors.Z));
            var data = new float[1];
            PixelAccessor.Get2D(m_image).ReadArray(m_readingBounds, region, data, m_frame, realZ, m_channel);
            return data[0];
        }

        /// <summary>
        /// Counts the slices GetData yields, one block per slice; a box wholly above or below the
        /// data gives zero or less.
        /// </summary>
        public override int EstimateBlockCount(BoundingBox box) {
            if (m_image == null) { return 0; }
            int z1 = Math.Max(DataBounds.Z1, (int)Math.Round(box.Minimum.Z / PixelSize.Z));
            int z2 = Math.Min(DataBounds.Z2, (int)Math.Round(box.Maximum.Z / PixelSize.Z));
            return z2 - z1 + 1;
        }

        /// <summary>
        /// Yields the same DataBlock object once per slice, refilled in place with new Z1, Z2 and
        /// Data, so a caller must finish with or copy each block before advancing. The x/y extent
        /// is the box clamped to DataBounds.
        /// </summary>
        public override IEnumerable<DataBlock> GetData(BoundingBox box) {
            int z1 = Math.Max(DataBounds.Z1, (int)Math.Round(box.Minimum.Z / PixelSize.Z));
            int z2 = Math.Min(DataBounds.Z2, (int)Math.Round(box.Maximum.Z / PixelSize.Z));

            var block = new DataBlock() { X1 = Math.Max(DataBounds.X1, (int)Math.Round(box.Minimum.X / PixelSize.X)), Y1 = Math.Max(DataBounds.Y1, (int)Math.Round(box.Minimum.Y / PixelSize.Y)), X2 = Math.Min(DataBounds.X2, (int)Math.Round(box.Maximum.X / PixelSize.X)), Y2 = Math.Min(DataBounds.Y2, (int)Math.Round(box.Maximum.Y / PixelSize.Y)) };

            var region = new Rectangle(block.X1, block.Y1, block.SizeX, block.SizeY);
            long count = (long)block.SizeX * block.SizeY; // One z; no overflow
            // Regions too large for one array yield nothing, and so do the unsupported pixel types
            // below.
            if (count > int.MaxValue) { yield break; }

            switch (PixelType) {
                case PixelType.Uint8: {
                        block.Data = new byte[count];
                        break;
                    }
                case PixelType.Uint16: {
                        block.Data = new ushort[count];
                        break;
                    }
                case PixelType.Uint32: {
                        block.Data = new uint[count];
                        break;
                    }
                case PixelType.Float: {
                        block.Data = new float[count];
                        break;
                    }
                default: {
                        yield break;
                    }
            }

            var reader = PixelAccessor.Get2D(m_image);
            for (int z = z1; z <= z2; z++) {
                block.Z1 = z;
                block.Z2 = z;
                var realZ = (int)Math.Round((float)(z * m_scalingFactors.Z));
                reader.ReadArray(m_readingBounds, region, block.Data, m_frame, realZ, m_channel);
                yield return block;
            }
        }
    }

    /// <summary>
    /// Caches blocks of up to BlockSizeXY x BlockSizeXY x BlockSizeZ grid voxels on a grid anchored
    /// at the lower corner of DataBounds. The list runs from least to most recently used and holds
    /// at most MaxNumberOfBlocks blocks.
    /// </summary>
    public class BufferedDataManager : DataManagerBase
    {
        /// <summary>
        /// At the defaults that is up to 512 blocks of 256 x 256 x 32 = 2,097,152 voxels each.
        /// </summary>
        public int MaxNumberOfBlocks { get; private set; } = 512;
        public int BlockSizeXY { get; private set; } = 256;
        public int BlockSizeZ { get; private set; } = 32;

        List<DataBlock> m_bufferedBlocks = new List<DataBlock>();

        public BufferedDataManager(Document document, IImage5D image, int frame, int channel, double scale = 0.5) : base(document, image, frame, channel, scale) {
        }

        /// <summary>
        /// Uses the same rounding and bounds test as DataManager, but takes the value from the
        /// cached block that holds the voxel.
        /// </summary>
        public override float Sample(Vector3 p) {
            if (m_image == null) { return 0; }

            int ix = (int)Math.Round(p.X / PixelSize.X);
            int iy = (int)Math.Round(p.Y / PixelSize.Y);
            int iz = (int)Math.Round(p.Z / PixelSize.Z);

            if (ix < DataBounds.X1 || DataBounds.X2 < ix || iy < DataBounds.Y1 || DataBounds.Y2 < iy || iz < DataBounds.Z1 || DataBounds.Z2 < iz) { return 0; }

            var block = GetDataBlock(ix, iy, iz);
            switch (m_image.PixelType) {
                case PixelType.Uint8:
                    return GetDataByte(block, ix, iy, iz);
                case PixelType.Uint16:
                    return GetDataUShort(block, ix, iy, iz);
                case PixelType.Uint32:
                    return GetDataUInt(block, ix, iy, iz);
                case PixelType.Float:
                    return GetDataFloat(block, ix, iy, iz);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Finds the block holding the voxel by a linear scan, or builds and fills a new one. It
        /// then moves the block to the end of the list and drops the oldest blocks beyond
        /// MaxNumberOfBlocks. Example: with DataBounds.X1 0 and x 600, the block spans x 512 to
        /// 767, cut at DataBounds.X2.
        /// </summary>
        private DataBlock GetDataBlock(int x, int y, int z) {
            var block = m_bufferedBlocks.Find((DataBlock blk) => { return blk.Contains(x, y, z); });
            if (block == null) {
                block = new DataBlock();
                block.X1 = DataBounds.X1 + ((x - DataBounds.X1) / BlockSizeXY) * BlockSizeXY;
                block.X2 = Math.Min(DataBounds.X2, block.X1 + BlockSizeXY - 1);
                block.Y1 = DataBounds.Y1 + ((y - DataBounds.Y1) / BlockSizeXY) * BlockSizeXY;
                block.Y2 = Math.Min(DataBounds.Y2, block.Y1 + BlockSizeXY - 1);
                block.Z1 = DataBounds.Z1 + ((z - DataBounds.Z1) / BlockSizeZ) * BlockSizeZ;
                block.Z2 = Math.Min(DataBounds.Z2, block.Z1 + BlockSizeZ - 1);

                switch (m_image.PixelType) {
                    case PixelType.Uint8:
                        block.Data = new byte[block.SizeX * block.SizeY * block.SizeZ];
                        break;
                    case PixelType.Uint16:
                        block.Data = new ushort[block.SizeX * block.SizeY * block.SizeZ];
                        break;
                    case PixelType.Uint32:
                        block.Data = new uint[block.SizeX * block.SizeY * block.SizeZ];
                        break;
                    case PixelType.Float:
                        block.Data = new float[block.SizeX * block.SizeY * block.SizeZ];
                        break;
                }

                var region = new Rectangle(block.X1, block.Y1, block.SizeX, block.SizeY);
                var regionSize = region.Width * region.Height;
                int destinationIndex = 0;
                var reader = PixelAccessor.Get2D(m_image);
                // Each slice fills its own SizeX * SizeY span of Data; negative slices are skipped
                // but still advance the offset, so that span keeps zeros.
                for (int z2 = block.Z1; z2 <= block.Z2; z2++) {
                    if (z2 >= 0) {
                        var realZ = (int)Math.Round((float)(z2 * m_scalingFactors.Z));
                        reader.ReadArray(m_readingBounds, region, block.Data, destinationIndex, m_frame, realZ, m_channel);
                    }
                    destinationIndex += regionSize;
                }
            }

            m_bufferedBlocks.Remove(block);
            m_bufferedBlocks.Add(block);
            if (m_bufferedBlocks.Count > MaxNumberOfBlocks) {
                m_bufferedBlocks.RemoveRange(0, m_bufferedBlocks.Count - MaxNumberOfBlocks);
            }
            return block;
        }

        /// <summary>
        /// Data is laid out x fastest, then y, then z. Example: in a 256 x 256 x 32 block at origin
        /// (0, 0, 0), voxel (3, 2, 1) is at (1 * 256 + 2) * 256 + 3 = 66051.
        /// </summary>
        private static float GetDataByte(DataBlock block, int x, int y, int z) {
            var data = block.Data as byte[];
            return data[(((z - block.Z1) * block.SizeY) + (y - block.Y1)) * block.SizeX + (x - block.X1)];
        }

        private static float GetDataUShort(DataBlock block, int x, int y, int z) {
            var data = block.Data as ushort[];
            return data[(((z - block.Z1) * block.SizeY) + (y - block.Y1)) * block.SizeX + (x - block.X1)];
        }

        private static float GetDataUInt(DataBlock block, int x, int y, int z) {
            var data = block.Data as uint[];
            return data[(((z - block.Z1) * block.SizeY) + (y - block.Y1)) * block.SizeX + (x - block.X1)];
        }

        private static float GetDataFloat(DataBlock block, int x, int y, int z) {
            var data = block.Data as float[];
            return data[(((z - block.Z1) * block.SizeY) + (y - block.Y1)) * block.SizeX + (x - block.X1)];
        }

        /// <summary>
        /// Counts the grid cells touched by the clamped box by dividing its corners by the block
        /// size. Example: x from 100 to 600 covers 600/256 - 100/256 + 1 = 3 columns.
        /// </summary>
        public override int EstimateBlockCount(BoundingBox box) {
            if (m_image == null) { return 0; }
            int x1 = Math.Max(DataBounds.X1, (int)Math.Round(box.Minimum.X / PixelSize.X));
            int y1 = Math.Max(DataBounds.Y1, (int)Math.Round(box.Minimum.Y / PixelSize.Y));
            int z1 = Math.Max(DataBounds.Z1, (int)Math.Round(box.Minimum.Z / PixelSize.Z));
            int x2 = Math.Min(DataBounds.X2, (int)Math.Round(box.Maximum.X / PixelSize.X));
            int y2 = Math.Min(DataBounds.Y2, (int)Math.Round(box.Maximum.Y / PixelSize.Y));
            int z2 = Math.Min(DataBounds.Z2, (int)Math.Round(box.Maximum.Z / PixelSize.Z));

            return ((x2 / BlockSizeXY) - (x1 / BlockSizeXY) + 1) * ((y2 / BlockSizeXY) - (y1 / BlockSizeXY) + 1) * ((z2 / BlockSizeZ) - (z1 / BlockSizeZ) + 1);
        }

        /// <summary>
        /// Walks the aligned block origins over the clamped box, z outermost and x innermost, and
        /// yields whole cached blocks that can reach past the box. Each fetch goes through
        /// GetDataBlock, so it refreshes recency and can evict older blocks; an evicted block
        /// object stays valid for a caller still holding it.
        /// </summary>
        public override IEnumerable<DataBlock> GetData(BoundingBox box) {
            if (m_image == null) yield break;

            int x1 = Math.Max(DataBounds.X1, (int)Math.Round(box.Minimum.X / PixelSize.X));
            int y1 = Math.Max(DataBounds.Y1, (int)Math.Round(box.Minimum.Y / PixelSize.Y));
            int z1 = Math.Max(DataBounds.Z1, (int)Math.Round(box.Minimum.Z / PixelSize.Z));
            int x2 = Math.Min(DataBounds.X2, (int)Math.Round(box.Maximum.X / PixelSize.X));
            int y2 = Math.Min(DataBounds.Y2, (int)Math.Round(box.Maximum.Y / PixelSize.Y));
            int z2 = Math.Min(DataBounds.Z2, (int)Math.Round(box.Maximum.Z / PixelSize.Z));

            // Starting at the block that contains the lower corner, not at the corner itself,
            // keeps every origin on the cache's grid.
            int firstBlockZ = DataBounds.Z1 + ((z1 - DataBounds.Z1) / BlockSizeZ) * BlockSizeZ;
            for (int blockZ = firstBlockZ; blockZ <= z2; blockZ += BlockSizeZ) {
                int firstBlockY = DataBounds.Y1 + ((y1 - DataBounds.Y1) / BlockSizeXY) * BlockSizeXY;
                for (int blockY = firstBlockY; blockY <= y2; blockY += BlockSizeXY) {
                    int firstBlockX = DataBounds.X1 + ((x1 - DataBounds.X1) / BlockSizeXY) * BlockSizeXY;
                    for (int blockX = firstBlockX; blockX <= x2; blockX += BlockSizeXY) {
                        yield return GetDataBlock(blockX, blockY, blockZ);
                    }
                }
            }
        }
    }
}
