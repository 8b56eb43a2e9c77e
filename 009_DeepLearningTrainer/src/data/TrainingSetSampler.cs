/*
 * Copies sampled regions of source images into a float image stack scaled to [0, 1], and draws
 * object annotations into a matching stack of class-label tiles, one tile per region. SampleImages
 * groups regions by image and makes two passes over them. The first pass gathers per-channel
 * statistics over every region and channel; the second rereads the same pixels, scales them by the
 * pixel type's range and writes them tile by tile. SampleLabels groups regions by scope, fills
 * each tile with the ignore label and paints each class's object masks with that class's index.
 * Both methods write tiles at an index that counts up across groups in grouping order.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.execution;
using calnera.processing.settings;
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace DeepLearningTrainer.data;

internal class TrainingSetSampler
{
  #region Public methods

  /// <summary>
  /// Writes float pixels at one tile index per region. tileStatistics is the first Statistics in
  /// the aggregate over all tiles and channels of all images, or null when the aggregate yields
  /// none.
  /// </summary>
  public static void SampleImages(Document document, SamplingRegion[] regions, int[] channels, IImage5D images, out Statistics tileStatistics, IProgressMonitor monitor)
  {
    // The statistics pass reports one unit per region and channel through SubProgressMonitor, and
    // the writing pass calls Worked once per region.
    monitor.BeginTask("Copy training images", regions.Length * channels.Length * 2);

    var outputBounds = images.Bounds.Bounds2D;
    var bufferWriter = images.GetWriter2D();

    // Grouping by ImageId means each source image is opened and its buffers allocated once,
    // however many regions it contributes.
    var regionsPerImage = regions.GroupBy(x => x.ImageId);
    var tileIndex = 0;
    var tileStatisticsAggregator = new StatisticsAggregator();

    foreach (var regionsPerImageset in regionsPerImage)
    {
      var imageset = document.ImageContainer.GetImage(regionsPerImageset.Key);
      var inputBounds = new Rectangle(imageset.Bounds.X, imageset.Bounds.Y, imageset.Bounds.SizeX, imageset.Bounds.SizeY);
      var imageReader = imageset.Get2D();

      // The read buffer has the source pixel type but the output's 2D size, so each region is read
      // into a tile of exactly the output dimensions.
      using var inputBuffer = ImageBuffer.CreateManaged(imageset.PixelType, outputBounds.Width, outputBounds.Height);
      inputBuffer.Allocate();

      // Wraps the read buffer as a processing block with inclusive bounds, so a 256-pixel-wide
      // output gives X2 = 255. The block shares inputBuffer.Data, so every ReadImage changes what
      // the evaluator sees.
      var dummyProcessingBlock = new ProcessingBlock()
      {
        Buffer = inputBuffer.Data,
        Bounds = new BlockBounds()
        {
          X2 = outputBounds.Width - 1,
          Y2 = outputBounds.Height - 1,
          PixelSizeX = 1,
          PixelSizeY = 1,
          PixelSizeZ = 1
        },
        Type = imageset.PixelType
      };

      var threadLimit = ThreadLimit.None;
      var statisticsDescriptor = ProcessingRegistry.Registry().GetProcessingObjectDescriptor(ImageEvaluationIdentifiers.StatisticsEvaluatorID);

      try
      {
        // Limits the evaluator to one thread while in use; the finally block hands the returned
        // limit back even when cancellation throws.
        threadLimit = statisticsDescriptor.LimitNumberOfThreads(1);

        var statisticsEvaluator = statisticsDescriptor.CreateInstance(new IProcessingSettings[] { ProcessingSettings.Empty }) as ImageEvaluationFilter;

        foreach (var regionsPerTile in regionsPerImageset)
        {
          // Yield, to allow cancellation
          monitor.Token.ThrowIfCancellationRequested();

          // Data (image)
          for (int i = 0; i < channels.Length; i++)
          {
            // Yield, to allow cancellation
            if (monitor.IsCanceled)
              break;

            imageReader.ReadImage(inputBounds, regionsPerTile.Bounds, inputBuffer, regionsPerTile.TimePoint, regionsPerTile.Plane, channels[i]);

            // When ProcessBlock returns null, the null-conditional chain passes null statistics to
            // the aggregator for that channel.
            var statisticsPerChannel = statisticsEvaluator.ProcessBlock(
              dummyProcessingBlock,
              dummyProcessingBlock.Bounds,
              new SubProgressMonitor(monitor, 1))?
              .OfType<Statistics>()
              .ToArray();

            // Every tile and channel of every image feeds the one aggregator, together with the
            // block volume.
            tileStatisticsAggregator.Aggregate(statisticsPerChannel, dummyProcessingBlock.Volume);
          }
        }
      }
      finally
      {
        statisticsDescriptor.ReleaseNumberOfThreadsLimit(threadLimit);
      }
      // Calculate range of data type
      var min = 0d;
      // Unsigned integer types map their full range onto [0, 1], so UInt16 gives a diff of 65535.
      // Float32 and any other type keep max 1, so their pixels are only clamped, not rescaled.
      var max = 1d;
      switch (imageset.PixelType)
      {
        case PixelType.UInt8:
          max = byte.MaxValue;
          break;
        case PixelType.UInt16:
          max = ushort.MaxValue;
          break;
        case PixelType.UInt32:
          max = uint.MaxValue;
          break;
      }
      var diff = max - min;

      // One float tile is reused for every region and channel of this image; each handled pixel
      // type overwrites all its elements before the write.
      var outputBuffer = new float[inputBuffer.Data.Length];

      foreach (var regionsPerTile in regionsPerImageset)
      {
        // Yield, to allow cancellation
        monitor.Token.ThrowIfCancellationRequested();

        // Data (image)
        for (int i = 0; i < channels.Length; i++)
        {
          // Yield, to allow cancellation
          if (monitor.IsCanceled)
            break;

          // Second read of the same region and channel, because after the statistics pass the
          // buffer holds only the last tile read.
          imageReader.ReadImage(inputBounds, regionsPerTile.Bounds, inputBuffer, regionsPerTile.TimePoint, regionsPerTile.Plane, channels[i]);

          // Normalization: (X-min)/(max-min)
          switch (imageset.PixelType)
          {
            case PixelType.UInt8:
              {
                var data = inputBuffer.Data as byte[];

                for (int a = 0; a < inputBuffer.Data.Length; a++)
                  outputBuffer[a] = Normalize(data[a], min, diff);
                break;
              }
            case PixelType.UInt16:
              {
                var data = inputBuffer.Data as ushort[];

                for (int a = 0; a < inputBuffer.Data.Length; a++)
                  outputBuffer[a] = Normalize(data[a], min, diff);
                break;
              }
            case PixelType.UInt32:
              {
                var data = inputBuffer.Data as uint[];

                for (int a = 0; a < inputBuffer.Data.Length; a++)
                  outputBuffer[a] = Normalize(data[a], min, diff);
                break;
              }
            case PixelType.Float32:
              {
                var data = inputBuffer.Data as float[];

                for (int a = 0; a < inputBuffer.Data.Length; a++)
                  outputBuffer[a] = Normalize(data[a], min, diff);
                break;
              }
          }

          // Writes channel i of tile tileIndex. tileIndex is never reset between images, so tiles
          // of later images follow those of earlier ones.
          bufferWriter.Write<float>(outputBounds, outputBuffer, 0, tileIndex, c: i);
        }
        // Progress and the tile index advance once per region, after all of its channels.
        monitor.Worked();
        tileIndex++;
      }
    }

    var combinedStatistics = tileStatisticsAggregator.GetEvaluation();

    tileStatistics = combinedStatistics?.FirstOrDefault();

    monitor.Done();
  }

  /// <summary>
  /// Produces one single-channel label tile per region. The fill below casts to uint[], so labels
  /// must use UInt32 pixels. ignoreLabel marks pixels covered by no annotation, and
  /// pixelCountAccumulator, when given, receives every pixel of every tile.
  /// </summary>
  public static void SampleLabels(Document sourceDocument, SamplingRegion[] regions, string[] classTags, IImage5D labels, int ignoreLabel, ClassPixelCountAccumulator? pixelCountAccumulator, IProgressMonitor monitor)
  {
    monitor.BeginTask("Create training label images", regions.Length);

    // Contours and region masks are requested because the masks are drawn into the label tile.
    var objectParts = ObjectParts.Contour | ObjectParts.RegionMask;
    var outputBounds = labels.Bounds.Bounds2D;
    var documentObjectStore = DocumentObjectStore.GetStore(sourceDocument, calnera.browser.image.DocumentStorageType.Analysis);
    var bufferWriter = labels.GetWriter2D();

    using var outputBuffer = ImageBuffer.CreateManaged(labels.PixelType, outputBounds.Width, outputBounds.Height);
    // One object store serves every region and is disposed when the method ends.
    using var objectStore = documentObjectStore.CreateStore();

    outputBuffer.Allocate();

    // Annotations
    var regionsPerScope = regions.GroupBy(x => x.ScopeID);
    var tileIndex = 0;

    foreach (var regionsPerScopeGrouping in regionsPerScope)
    {
      foreach (var regionsPerTile in regionsPerScopeGrouping)
      {
        // Yield, to allow cancellation
        var ct = monitor.Token;

        ct.ThrowIfCancellationRequested();

        // Rectangle Right and Bottom are exclusive while these bounds are inclusive, so a region
        // at Left 0 with width 256 gives X1 0 and X2 255. Z and T are pinned to the region's
        // single plane and time point.
        var bounds = new SelectionBounds()
        {
          X1 = regionsPerTile.Bounds.Left,
          X2 = regionsPerTile.Bounds.Right - 1,
          Y1 = regionsPerTile.Bounds.Top,
          Y2 = regionsPerTile.Bounds.Bottom - 1,
          Z1 = regionsPerTile.Plane,
          Z2 = regionsPerTile.Plane,
          T1 = regionsPerTile.TimePoint,
          T2 = regionsPerTile.TimePoint,
        };

        // The same extent without a time range, used to place each mask in the tile buffer.
        var geometryBounds = new GeometryBounds
        {
          X1 = regionsPerTile.Bounds.Left,
          X2 = regionsPerTile.Bounds.Right - 1,
          Y1 = regionsPerTile.Bounds.Top,
          Y2 = regionsPerTile.Bounds.Bottom - 1,
          Z1 = regionsPerTile.Plane,
          Z2 = regionsPerTile.Plane,
        };

        // Initialize with ignore label
        new Span<uint>((uint[])outputBuffer.Data).Fill((uint)ignoreLabel);

        // Each class writes its own index i, so the first tag in classTags becomes label 0 and
        // pixels outside every mask keep ignoreLabel.
        for (int i = 0; i < classTags.Length; i++)
        {
          // Fetches objects of this class in the region's scope that fall within the selection
          // bounds.
          var objects = ObjectsHelper.GetObjectsForClass(objectStore, regionsPerTile.ScopeID, classTags[i], objectParts, bounds);

          foreach (var annotation in objects)
          {
            var mask = annotation.GetRegionMask(regionsPerTile.Plane, regionsPerTile.Plane);

            // Writes class index i into the buffer pixels covered by the mask on this plane,
            // placed relative to geometryBounds.
            RegionMaskOperations3D.FillInBuffer(mask, geometryBounds, outputBuffer.Data, 0, i, monitor.Token);
          }
        }

        // Counts every pixel of the tile, including those left at ignoreLabel, through
        // Parallel.For.
        if(pixelCountAccumulator is not null && outputBuffer.PixelType == PixelType.UInt32)
        {
          var labelBufferData = outputBuffer.Data as int[]; ;

          Parallel.For(0, labelBufferData!.Length, i =>
          {
            pixelCountAccumulator.AddPixel(labelBufferData[i]);
          });
        }

        // Labels go to channel 0 at the running tileIndex, which follows ScopeID grouping order
        // rather than the order of regions.
        bufferWriter.WriteImage(outputBounds, outputBuffer, 0, tileIndex, 0);

        monitor.Worked();
        tileIndex++;
      }
    }
  
    
    monitor.Done();
  }

  #endregion

  #region Private methods

  /// <summary>
  /// Scales the value to (value - min) / diff and clamps it to [0, 1]. With UInt8, 51 gives 0.2; a
  /// Float32 value of 1.7 gives 1, because diff is 1.
  /// </summary>
  private static float Normalize(double value, double min, double diff)
  {
    value = (((float)((value - min) / diff)) < 0) ? 0 : ((float)((value - min) / diff));
    value = ((value) > 1) ? 1 : value;
    return (float)value;
  }

  #endregion
}
