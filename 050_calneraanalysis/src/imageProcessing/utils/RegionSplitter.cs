using calnera.analysis.core;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.processing.execution;
using System;
using System.Collections.Generic;

namespace calnera.analysis.imageProcessing.utils
{

  /// <summary>
  /// The purpose of a RegionSplitter is to divide an <see cref="ImageRegion"/> into several sub-regions. 
  /// Where necessary, these regions may overlap one another, in order to avoid edge artefacts when
  /// transposing sub-regions to create a resulting <see cref="VoxelDataMap"/>.
  /// </summary>
  public class RegionSplitter : IRegionSplitter
  {
    /// <summary>
    /// Returns the prime factors of number in ascending order, repeated by multiplicity, e.g. 12
    /// gives {2, 2, 3}. Values below 2 give an empty array, so a processor count of 0 or 1 adds no
    /// factor-driven splits.
    /// </summary>
    public static int[] CalculatePrimFactors(int number)
    {
      if (number < 2) { return new int[0]; }
      var result = new List<int>();
      int divisor = 2; // 2 is the smallest prim
      // Trial division without a square-root bound; a large prime input is divided by every
      // integer up to itself, which is slow but still terminates.
      while (number > 1)
      {
        if (number % divisor == 0)
        {
          result.Add(divisor);
          number = number / divisor;
        }
        else
        {
          ++divisor;
        }
      }

      return result.ToArray();
    }

    #region public static methods 
    /// <summary>
    /// Thresholds in voxels: a candidate block count is accepted only while the average block stays
    /// larger than this, otherwise the parallel processor count is halved.
    /// </summary>
    public static int Min2DBlockSize = 16777216; //4096 x 4096 (Pixel3D)
    public static int Min3DBlockSize = 1048576;

    /// <summary>
    /// Compares two block count estimations and determines, if the second one would be <paramref name="nextEstimation"/> better 
    /// to use than the first one, <paramref name="currentEstimation"/>. Better in this context means less memory for block buffers 
    /// but still the same processing performance.
    /// </summary>
    /// <param name="currentEstimation">The current or reference estimation.</param>
    /// <param name="nextEstimation">The alternative estimation.</param>
    /// <returns>
    /// <c>true</c>, if the second estimation would be better; otherwise <c>false</c>.
    /// </returns>
    //===============================================
    private static bool IsBetterEstimation(BlockCount currentEstimation, BlockCount nextEstimation)
    {
      // Compares block counts per processor after rescaling the alternative by the ratio of
      // processor counts, e.g. current 8 processors and 16 blocks (2 per processor) vs. next 4
      // processors and 8 blocks: 8/4 * 2 = 4, not below 2, so not better.
      double counterFactor = (double)currentEstimation.MaxParallelProcessorCount / (double)nextEstimation.MaxParallelProcessorCount;
      double currentBlockCountPerProcessor = (double)currentEstimation.MinimumBlockCount / (double)currentEstimation.MaxParallelProcessorCount;
      double nextBlockCountPerProcessor = (double)nextEstimation.MinimumBlockCount / (double)nextEstimation.MaxParallelProcessorCount;

      return nextBlockCountPerProcessor * counterFactor < currentBlockCountPerProcessor;
    }

    #region 2D
    //===============================================
    public static BlockCount EstimateBlockCount(int width, int height, ProcessingProperties props,
        int processorCount, int minimumProcessorCount = 1)
    {
      var result = EstimateBlockCountCore(width, height, props, processorCount, minimumProcessorCount);

      // Repeatedly halves the processor count while that lowers the normalized block load; stops
      // at the first estimate that does not improve, or at one processor.
      bool searchForBetter = result.MaxParallelProcessorCount > 1;
      while (searchForBetter)
      {
        var reducedProcessorCount = Math.Max(1, result.MaxParallelProcessorCount / 2);
        var reducedResult = EstimateBlockCountCore(width, height, props, reducedProcessorCount, minimumProcessorCount);

        if (IsBetterEstimation(result, reducedResult))
        {
          result = reducedResult;
          searchForBetter = reducedProcessorCount > 1;
        }
        else
        {
          searchForBetter = false;
        }
      }

      return result;
    }

    //===============================================
    private static BlockCount EstimateBlockCountCore(int width, int height, ProcessingProperties props,
        int processorCount, int minimumProcessorCount)
    {
      var minBlockSize = Min2DBlockSize;

      // max memory available for one block
      double maxBlockBufferMemSize = (double)Memory.MaxInternalBlockSize() / props.MaximumVoxelSizeDuringProcessing;

      // overall memory available for all blocks (not yet a block per processor!)
      double maxOverallBufferMemSize = (double)Memory.AvailableMemory() / props.OverallVoxelSizeDuringProcessing;

      //get minimum of  CPU vs. GPU Memory
      if (props.GPUisUsed)
      {
        maxBlockBufferMemSize = Math.Min(maxBlockBufferMemSize, (double)props.GPUMemoryAvailable / props.GPUMaximumVoxelSizeDuringProcessing);
        maxOverallBufferMemSize = Math.Min(maxOverallBufferMemSize, (double)props.GPUMemoryAvailable / props.GPUOverallVoxelSizeDuringProcessing);
      }


      // number of blocks according to the given block size
      double areaSize = (double)width * height;
      // Blocks needed so that no single block exceeds the per-block buffer limit, at least 1. The
      // int cast can overflow if the area is huge compared with that limit.
      int blockOptionCountTmp = Math.Max(1, (int)Math.Ceiling(areaSize / maxBlockBufferMemSize));

      // adjust # blocks to the number of processors
      long blockOptionCount = blockOptionCountTmp;
      bool withParBlocks = false;
      while (!withParBlocks)
      {
        // Restarts from the memory-based count on each pass because processorCount may have been
        // halved on the previous pass.
        blockOptionCount = blockOptionCountTmp;
        // max to # processors
        blockOptionCount = Math.Max(blockOptionCount, processorCount);
        // Every processor holds one block at once, so processorCount blocks together must fit the
        // overall memory: e.g. area 100M, 4 processors, overall 200M gives at least 2 blocks.
        blockOptionCount = Math.Max(blockOptionCount, (long)Math.Ceiling(areaSize * processorCount / maxOverallBufferMemSize));

        // add more blocks for redundant blocks in case of filtering
        if (blockOptionCount > 1)
        {
          // With a filter kernel each block needs a margin of the kernel size on both sides, which
          // shrinks the useful block and so raises the block count.
          if (props.Kernel.SizeX > 0 || props.Kernel.SizeY > 0)
          {
            var areaEdgeSize = Math.Sqrt(areaSize);
            // Edge length of the largest square block that fits both the per-processor share of
            // overall memory and the per-block limit; the region's aspect ratio is kept by scaling
            // width and height by scaleFactor / sqrt(area).
            double scaleFactor = Math.Sqrt(Math.Min(maxOverallBufferMemSize / processorCount, maxBlockBufferMemSize));

            double newWidth = Math.Max(1, (int)Math.Floor(width * scaleFactor / areaEdgeSize) - 2 * props.Kernel.SizeX);
            double newHeight = Math.Max(1, (int)Math.Floor(height * scaleFactor / areaEdgeSize) - 2 * props.Kernel.SizeY);

            blockOptionCount = Math.Max(blockOptionCount, (long)Math.Ceiling(areaSize / (newWidth * newHeight)));
          }
        }

        // reduce parallel blocks to increase available memory per block
        if (processorCount == minimumProcessorCount || areaSize / blockOptionCount > minBlockSize)
        {
          withParBlocks = true;
        }
        else
        {
          // If processorCount starts below minimumProcessorCount it never equals it, and the loop
          // only exits through the block-size condition.
          processorCount = Math.Max(minimumProcessorCount, processorCount / 2);
        }
      }

      return new BlockCount { MaxParallelProcessorCount = processorCount, MinimumBlockCount = blockOptionCount };
    }
    #endregion 2D

    #region 3D
    //===============================================
    public static BlockCount EstimateBlockCount(int width, int height, int depth,
        ProcessingProperties props, int processorCount, int minimumProcessorCount = 1)
    {
      var result = EstimateBlockCountCore(width, height, depth, props, processorCount, minimumProcessorCount);

      bool searchForBetter = result.MaxParallelProcessorCount > 1;
      while (searchForBetter)
      {
        var reducedProcessorCount = Math.Max(1, result.MaxParallelProcessorCount / 2);
        var reducedResult = EstimateBlockCountCore(width, height, depth, props, reducedProcessorCount, minimumProcessorCount);

        if (IsBetterEstimation(result, reducedResult))
        {
          result = reducedResult;
          searchForBetter = reducedProcessorCount > 1;
        }
        else
        {
          searchForBetter = false;
        }
      }

      return result;
    }

    //===============================================
    private static BlockCount EstimateBlockCountCore(int width, int height, int depth,
        ProcessingProperties props, int processorCount, int minimumProcessorCount)
    {
      var minBlockSize = Min3DBlockSize;

      // max memory available for one block
      double maxBlockBufferMemSize = (double)Memory.MaxInternalBlockSize() / props.MaximumVoxelSizeDuringProcessing;

      // overall memory available for all blocks (not yet a block per processor!)
      double maxOverallBufferMemSize = (double)Memory.AvailableMemory() / props.OverallVoxelSizeDuringProcessing;

      //get minimum of  CPU vs. GPU Memory
      if (props.GPUisUsed)
      {
        maxBlockBufferMemSize = Math.Min(maxBlockBufferMemSize, (double)props.GPUMemoryAvailable / props.GPUMaximumVoxelSizeDuringProcessing);
        maxOverallBufferMemSize = Math.Min(maxOverallBufferMemSize, (double)props.GPUMemoryAvailable / props.GPUOverallVoxelSizeDuringProcessing);
      }

      // number of blocks according to the given block size
      double volumeSizeTmp = (double)width * height * depth;
      int blockOptionCountTmp = Math.Max(1, (int)Math.Ceiling(volumeSizeTmp / maxBlockBufferMemSize));

      // adjust # blocks to the number of processors
      long blockOptionCount = blockOptionCountTmp;
      bool withParBlocks = false;
      while (!withParBlocks)
      {
        blockOptionCount = blockOptionCountTmp;
        // max to # processors
        blockOptionCount = Math.Max(blockOptionCount, processorCount);
        blockOptionCount = Math.Max(blockOptionCount, (long)Math.Ceiling(volumeSizeTmp * processorCount / maxOverallBufferMemSize));

        // add more blocks for redundant blocks in case of filtering
        if (blockOptionCount > 1)
        {
          // Unlike the 2D variant, the kernel size is subtracted once per axis here, not twice.
          if (props.Kernel.SizeX > 0 || props.Kernel.SizeY > 0 || props.Kernel.SizeZ > 0)
          {
            // Cube-root counterpart of the 2D square scaling: the block keeps the volume's
            // proportions with a volume of blockLengthTmp cubed.
            var volumeEdgeSize = Math.Pow(volumeSizeTmp, 1.0 / 3.0);
            double blockLengthTmp = Math.Pow(Math.Min(maxOverallBufferMemSize / processorCount, maxBlockBufferMemSize), 1.0 / 3.0);

            double newWidth = Math.Max(1, (int)Math.Floor(width * blockLengthTmp / volumeEdgeSize - props.Kernel.SizeX));
            double newHeight = Math.Max(1, (int)Math.Floor(height * blockLengthTmp / volumeEdgeSize - props.Kernel.SizeY));
            double newDepth = Math.Max(1, (int)Math.Floor(depth * blockLengthTmp / volumeEdgeSize - props.Kernel.SizeZ));

            blockOptionCount = Math.Max(blockOptionCount, (long)Math.Ceiling(volumeSizeTmp / (newWidth * newHeight * newDepth)));
          }
        }

        // reduce parallel blocks to increase available memory per block
        if (processorCount == minimumProcessorCount || volumeSizeTmp / blockOptionCount > minBlockSize)
        {
          withParBlocks = true;
        }
        else
        {
          processorCount = Math.Max(minimumProcessorCount, processorCount / 2);
        }
      }

      return new BlockCount { MaxParallelProcessorCount = processorCount, MinimumBlockCount = blockOptionCount };
    }
    #endregion 3D
    #endregion public static methods





    #region private members 

    private int[] m_splits;

    #endregion private members 






    // properties --------------------------------- 
    #region IRegionSplitter Member
    public ImageRegion Region { get; }
    public int SplitCount
    {
      get
      {
        // Total number of sub-regions; m_splits always holds three entries (x, y, z).
        return m_splits[0] * m_splits[1] * m_splits[2];
      }
    }

    public int Splits(int dim)
    {
      return m_splits[dim];
    }
    public ImageRegion GetSplit(int i)
    {
      if (i < 0 || i >= SplitCount)
      {
        throw new ArgumentOutOfRangeException("i");
      }

      // Linear index order is x fastest, then y, then z, matching GetSplits enumeration; e.g.
      // splits {3,2,4}, i = 10 gives x 1, y 1, z 1.
      int xi = i % m_splits[0];
      int yi = (i / m_splits[0]) % m_splits[1];
      int zi = i / (m_splits[0] * m_splits[1]);

      return GetSplit(xi, yi, zi);
    }

    public ImageRegion GetSplit(int xi, int yi, int zi)
    {
      // base length of of each block in x
      double xblock = (double)Region.Width / (double)m_splits[0];
      double yblock = (double)Region.Height / (double)m_splits[1];
      double zblock = (double)Region.Depth / (double)m_splits[2];

      // block start coordinates based on block length.
      // that will short block last in x.
      int left = (int)(xi * xblock);
      int top = (int)(yi * yblock);
      int front = (int)(zi * zblock);

      // but use itself the width
      int w = ((xi < m_splits[0] - 1) ? ((int)((xi + 1) * xblock)) : Region.Width) - left;
      int h = ((yi < m_splits[1] - 1) ? ((int)((yi + 1) * yblock)) : Region.Height) - top;
      int d = ((zi < m_splits[2] - 1) ? ((int)((zi + 1) * zblock)) : Region.Depth) - front;

      return new ImageRegion(Region.Left + left, Region.Top + top, Region.Front + front, w, h, d);
    }

    public int MaximumParallelProcessorCount { get; }
    #endregion

    #region constructors 
    public RegionSplitter(ImageRegion region, ProcessingProperties props, int processorCount, bool handlePlanesIndividually,
      int maximumTileWidth = int.MaxValue, int minimumProcessorCount = 1)
    {
      this.Region = region;

      // In plane mode z is split into one plane per split, and only x and y are divided by the 2D
      // estimate.
      if (handlePlanesIndividually)
      {
        var count = EstimateBlockCount(region.Width, region.Height, props, processorCount, minimumProcessorCount);
        this.MaximumParallelProcessorCount = count.MaxParallelProcessorCount;
        m_splits = Compute2DSplits(count.MaxParallelProcessorCount, count.MinimumBlockCount, maximumTileWidth);
      }
      else
      {
        var count = EstimateBlockCount(region.Width, region.Height, region.Depth, props, processorCount, minimumProcessorCount);
        this.MaximumParallelProcessorCount = count.MaxParallelProcessorCount;
        m_splits = Compute3DSplits(count.MaxParallelProcessorCount, count.MinimumBlockCount, maximumTileWidth);
      }
    }

    public RegionSplitter(ImageRegion region, int tileSizeX, 
                          int tileSizeY, int tileSizeZ)
    {
      this.Region = region;
      this.MaximumParallelProcessorCount = 1;
      // Tile count per axis is rounded up, so edge tiles may be smaller than the requested tile
      // size. A tile size of 0 causes a division by zero in float, giving infinity before the int
      // cast.
      m_splits = new int[] {
                            (int)Math.Ceiling((float)region.Width / (float)tileSizeX), 
                            (int)Math.Ceiling((float)region.Height / (float)tileSizeY),
                            (int)Math.Ceiling((float)region.Depth / (float)tileSizeZ)
                           };
    }

    public RegionSplitter(ImageRegion region, int processorCount, int requestedNumberOfSplits, bool handlePlanesIndividually,
      int maximumTileWidth = int.MaxValue)
    {
      this.Region = region;
      this.MaximumParallelProcessorCount = processorCount;
      if (handlePlanesIndividually)
      {
        m_splits = Compute2DSplits(processorCount, requestedNumberOfSplits, maximumTileWidth);
      }
      else
      {
        m_splits = Compute3DSplits(processorCount, requestedNumberOfSplits, maximumTileWidth);
      }
    }

    #endregion

    #region private methods 
    private int[] Compute2DSplits(int processorCount, long requestedNumberOfSplits, int maximumTileWidth)
    {
      // One split per plane in z; only x and y are subdivided.
      int[] splits = new int[] { 1, 1, Region.Depth };
      int[] tileSize = new int[] { Region.Width, Region.Height };
      int[] fs = RegionSplitter.CalculatePrimFactors(processorCount);
      int primId = fs.Length - 1;
      // Splits the longer axis each pass: first by the prime factors of processorCount from the
      // largest down, so splits become multiples of the processor count, then by doubling until
      // enough splits exist and no tile exceeds maximumTileWidth.
      while ((splits[0] * (long)splits[1] < requestedNumberOfSplits) || (tileSize[0] > maximumTileWidth) || (tileSize[1] > maximumTileWidth))
      { // compute # splits

        // Ties go to x.
        int i = tileSize[0] < tileSize[1] ? 1 : 0;

        if (primId >= 0)
        {
          splits[i] = splits[i] * fs[primId];
          primId--;
        }
        else
        {
          splits[i] = 2 * splits[i];
        }
        // Tile sizes use integer division, so they are the lower bound of the actual sizes
        // GetSplit produces.
        tileSize[0] = Region.Width / splits[0];
        tileSize[1] = Region.Height / splits[1];
      }

      return splits;
    }
    private int[] Compute3DSplits(int processorCount, long requestedNumberOfSplits, int maximumTileWidth)
    {
      int[] splits = new int[] { 1, 1, 1 };
      int[] tileSize = new int[] { Region.Width, Region.Height, Region.Depth };
      int[] fs = RegionSplitter.CalculatePrimFactors(processorCount);
      int primId = fs.Length - 1;
      while (((splits[0] * (long)splits[1] * splits[2] < requestedNumberOfSplits)) || (tileSize[0] > maximumTileWidth) || (tileSize[1] > maximumTileWidth) || (tileSize[2] > maximumTileWidth))
      { // compute # splits
        // Picks the axis with the largest current tile size; ties keep the lower axis index.
        int i = 0;
        for (int k = 1; k < 3; k++)
        {
          if (tileSize[i] < tileSize[k])
          {
            i = k;
          }
        }

        if (primId >= 0)
        {
          splits[i] = splits[i] * fs[primId];
          primId--;
        }
        else
        {
          splits[i] = 2 * splits[i];
        }
        tileSize[0] = Region.Width / splits[0];
        tileSize[1] = Region.Height / splits[1];
        tileSize[2] = Region.Depth / splits[2];
      }

      return splits;
    }
    #endregion
  }

  public static class RegionSplitterExtensions
  {
    /// <summary>
    ///   Determines the image sub-regions for the specified <see cref="RegionSplitter"/>.
    /// </summary>
    /// <param name="splitter"></param>
    /// <returns>
    ///   An <see cref="IEnumerable{ImageRegion}"/>
    /// </returns>
    public static IEnumerable<ImageRegion> GetSplits(this IRegionSplitter splitter)
    {
      for (int z = 0; z < splitter.Splits(2); z++)
      {
        for (int y = 0; y < splitter.Splits(1); y++)
        {
          for (int x = 0; x < splitter.Splits(0); x++)
          {
            yield return splitter.GetSplit(x, y, z);
          }
        }
      }
    }

    /// <summary>
    /// Gets the split by i with an offset given by offsetX and offsetY. Offsets are typically -1, 0 and 1.
    /// The z offset is always 0.
    /// 
    /// If the new, offset index is on the other side of the area after index adjustment, NULL is returned.
    /// </summary>
    /// <param name="splitter">The splitter.</param>
    /// <param name="i">The initial index.</param>
    /// <param name="offsetX">Offset to the initial index x-position.</param>
    /// <param name="offsetY">Offset to the initial index y-position.</param>
    /// <returns></returns>
    public static ImageRegion? GetSplitWithOffset(this IRegionSplitter splitter, int i, int offsetX, int offsetY)
    {
      // Out-of-range indices return null instead of throwing, unlike GetSplit.
      if (i < 0 || i >= splitter.SplitCount)
      {
        return null;
      }

      int xi = i % splitter.Splits(0) + offsetX;
      int yi = (i / splitter.Splits(0)) % splitter.Splits(1) + offsetY;
      int zi = i / (splitter.Splits(0) * splitter.Splits(1));

      // An offset that crosses an x or y border returns null rather than wrapping into the
      // neighbouring row or plane.
      if(xi < 0 || xi >= splitter.Splits(0))
      {
        return null;
      }

      if (yi < 0 || yi >= splitter.Splits(1))
      {
        return null;
      }

      return splitter.GetSplit(xi, yi, zi);
    }

  }
}
