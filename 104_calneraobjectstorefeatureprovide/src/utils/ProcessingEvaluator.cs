/*
 * Runs a registered image-evaluation filter over the pixels under a region mask and passes its
 * results to an aggregator. The call order is: construct, Initialize, then Evaluate once per mask
 * and plane, then GetEvaluation, then Finish. Evaluate splits large masks into tiles. EvaluateCore
 * reads each tile with a kernel-sized border, builds a 255/0 mask over the block actually read,
 * runs the filter and aggregates the typed results. Compound pixel images are read as Float32 gray
 * values, and the filter is initialized for Float32 to match.
 */
using Microsoft.Extensions.Logging;

using calnera.objectstore.features;
using calnera.objectstore.regionmask;
using calnera.ImageAbstraction;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.execution;
using calnera.processing.settings;

namespace calnera.objectstore.featureprovider.utils;

class ProcessingEvaluator<EvaluationType> where EvaluationType : ImageEvaluation
{
    public ProcessingEvaluator (IImage5D image, Int32 channel, String processingEvaluatorID, IProcessingSettings[] settings, IImageEvaluationAggregator<EvaluationType> aggregator)
    {
        m_image = image;
        m_channel = channel;
        m_processingEvaluatorID = processingEvaluatorID;
        m_settings = settings;
        m_aggregator = aggregator;
    }

    public Boolean Initialize ()
    {
        // The descriptor is looked up by ID; on failure an error is logged and false is returned.
        m_processorHandler = calnera.processing.ProcessingRegistry.Registry ().GetProcessingObjectDescriptor (m_processingEvaluatorID);
        if (m_processorHandler == null)
        {
            FeatureRegistry.Instance.LoggerFactory.CreateLogger<ProcessingEvaluator<EvaluationType>> ().LogError (ObjectStoreEventIds.Features_ProcessorHandlerNotFound, "Necessary processor could not be loaded");
            return false;
        }
        // The thread limit is taken before the instance is created. If the cast below fails, it is
        // still held, so Finish must be called even when Initialize returns false.
        m_threadLimit = m_processorHandler.LimitNumberOfThreads (1);

        m_processor = m_processorHandler.CreateInstance (m_settings) as ImageEvaluationFilter;
        if (m_processor == null)
        {
            FeatureRegistry.Instance.LoggerFactory.CreateLogger<ProcessingEvaluator<EvaluationType>> ().LogError (ObjectStoreEventIds.Features_ProcessorNotFound, "Necessary processor could not be loaded");
            return false;
        }

        // This matches ReadBlock, which supplies compound images as Float32 gray blocks.
        if (m_image.PixelType.Info().IsCompound)
        {
            m_processor.Initialize (m_image.PixelSize, PixelType.Float32);
            m_properties = m_processor.DetermineProperties (m_image.PixelSize, PixelType.Float32);
        }
        else
        {
            m_processor.Initialize (m_image.PixelSize, m_image.PixelType);
            m_properties = m_processor.DetermineProperties (m_image.PixelSize, m_image.PixelType);
        }

        return true;
    }

    /// <summary>
    /// Regions whose size plus the kernel exceeds 4096 in either axis are tiled. For example, SizeX
    /// 10000 with kernel size 5 gives 10005/4096 → 3 tiles of ceil(10000/3) = 3334, and the crop
    /// trims the overshoot.
    /// </summary>
    public void Evaluate (RegionMask regionMask, Int32 z, Int32 t, CancellationToken token)
    {
        Double requestedTileWidth = regionMask.Bounds.SizeX + m_properties.Kernel.SizeX;
        Double requestedTileHeight = regionMask.Bounds.SizeY + m_properties.Kernel.SizeY;

        Double maxTileSize = 4096;

        if (requestedTileWidth <= maxTileSize && requestedTileHeight <= maxTileSize)
        {
            EvaluateCore (regionMask, z, t, token);
            return;
        }

        int numHorTiles = Math.Max (1, (int)Math.Ceiling (requestedTileWidth / maxTileSize));
        int numVerTiles = Math.Max (1, (int)Math.Ceiling (requestedTileHeight / maxTileSize));

        int tileSizeX = (int)Math.Ceiling ((double)regionMask.Bounds.SizeX / numHorTiles);
        int tileSizeY = (int)Math.Ceiling ((double)regionMask.Bounds.SizeY / numVerTiles);

        var currentX = regionMask.Bounds.X1;
        for (var h = 0; h < numHorTiles; h++)
        {
            var currentY = regionMask.Bounds.Y1;
            for (var v = 0; v < numVerTiles; v++)
            {
                // Cancellation is checked per tile. Tiles already evaluated stay in the
                // aggregator.
                if (token.IsCancellationRequested)
                    return;

                var croppedMask = RegionMaskOperations.Crop (regionMask, new calnera.objectstore.geometry.Bounds2D (currentX, currentY, currentX + tileSizeX, currentY + tileSizeY));
                EvaluateCore (croppedMask, z, t, token);

                currentY += tileSizeY;
            }

            currentX += tileSizeX;
        }
    }

    void EvaluateCore (RegionMask regionMask, Int32 z, Int32 t, CancellationToken token)
    {
        // Planes outside the image's z or t range are skipped without any result.
        if (z < m_image.Bounds.Z || z > m_image.Bounds.MaxZ || t < m_image.Bounds.T || t > m_image.Bounds.MaxT)
            return;

        // The border of one kernel radius gives the filter neighbours for pixels at the mask edge.
        var boundsToRead = new calnera.objectstore.geometry.Bounds2D (regionMask.Bounds.X1 - m_properties.Kernel.RadiusX,
                                                                     regionMask.Bounds.Y1 - m_properties.Kernel.RadiusY,
                                                                     regionMask.Bounds.X2 + m_properties.Kernel.RadiusX,
                                                                     regionMask.Bounds.Y2 + m_properties.Kernel.RadiusY);

        var buffer = ReadBlock (boundsToRead, z, t);
        if (buffer == null || token.IsCancellationRequested)
            return;

        // ReadBlock may return bounds that differ from the request, so the mask is built against
        // the bounds actually read.
        boundsToRead = buffer.Bounds.Bounds2D;
        var mask = new MaskProcessingBlock
        {
            Bounds = buffer.Bounds,
            Buffer = new byte [buffer.Volume]
        };

        RegionMaskOperations.FillInBuffer (regionMask, boundsToRead, mask.Buffer.AsSpan (), (Byte)255);

        // The region of interest is the unexpanded mask area on the single plane z.
        var roi = new BlockBounds
        {
            X1 = regionMask.Bounds.X1,
            X2 = regionMask.Bounds.X2,
            Y1 = regionMask.Bounds.Y1,
            Y2 = regionMask.Bounds.Y2,
            Z1 = z,
            Z2 = z,
            T = t,
            PixelSizeX = buffer.Bounds.PixelSizeX,
            PixelSizeY = buffer.Bounds.PixelSizeY,
            PixelSizeZ = buffer.Bounds.PixelSizeZ
        };

        // The estimated processing memory is reported to the GC for the duration of the filter run
        // and removed in finally.
        var size = m_properties.OverallVoxelSizeDuringProcessing * buffer.Volume;

        GC.AddMemoryPressure (size);
        try
        {
            var evaluations = m_processor.ProcessBlock (buffer, roi, mask, new NullProgressMonitor (token));

            EvaluationType [] evaluation = null;
            if (evaluations != null)
            {
                // Only results of EvaluationType are kept. If the filter returns null, the
                // aggregator receives null.
                evaluation = evaluations.OfType<EvaluationType> ().ToArray ();
            }

            // A cancel that arrives during processing discards this tile's results.
            if (token.IsCancellationRequested)
                return;

            m_aggregator.Aggregate (evaluation, regionMask.GetVoxelCount ());
        }
        finally
        {
            // Both blocks are kept reachable until the memory pressure is removed.
            GC.KeepAlive (buffer);
            GC.KeepAlive (mask);
            GC.RemoveMemoryPressure (size);
        }
    }

    ProcessingBlock ReadBlock (calnera.objectstore.geometry.Bounds2D boundsToRead, Int32 z, Int32 t)
    {
        var accessor = m_image.Get2D ();
        if (accessor == null)
            return null;

        // maxZ is the z count for this time point and is used as the upper bound for reading.
        var maxZ = m_image.GetSizeZ (t);

        var boundsInRequestedResolution = new BlockBounds
        {
            X1 = boundsToRead.X1,
            X2 = boundsToRead.X2,
            Y1 = boundsToRead.Y1,
            Y2 = boundsToRead.Y2,
            Z1 = z,
            Z2 = z,
            T = t,
            PixelSizeX = m_image.PixelSize.X,
            PixelSizeY = m_image.PixelSize.Y,
            PixelSizeZ = m_image.PixelSize.Z
        };

        // This may change the bounds to meet the processor's minimum size per dimension.
        var internalReadBounds = boundsInRequestedResolution.MaintainMinimumDimensionSize (new BlockBounds (m_image, 0), m_properties.MinimumResolutionForDimension);

        var info = m_image.PixelType.Info () as ICompoundPixelTypeInformation;
        if (info != null)
        {
            var helper = info.CreateNativeInstance<IGrayScaleReader> (typeof (GrayScaleReader<>));
            var ret = helper.ReadGrayScale (accessor, internalReadBounds, m_channel);
            return ret;
        }
        else
        {
            var result = new ProcessingBlock
            {
                Bounds = internalReadBounds,
                Type = m_image.PixelType,
                Buffer = m_image.PixelType.Info ().CreateArray (internalReadBounds.Volume)
            };

            // When z is outside [0, maxZ), the zero-filled block is returned without a read. A
            // failed read returns null.
            if (z >= 0 && z < maxZ && !accessor.ReadArray (m_image.Bounds.Bounds2D,
                                                            new System.Drawing.Rectangle (internalReadBounds.X1, internalReadBounds.Y1, internalReadBounds.SizeX, internalReadBounds.SizeY),
                                                            result.Buffer, t, z, m_channel, Interpolation.Nearest))
                return null;

            return result;
        }
    }

    /// <summary>
    /// Both fields are nulled, so a repeated call does nothing.
    /// </summary>
    public void Finish ()
    {
        if (m_processor != null)
        {
            m_processor.Finish ();
            m_processor = null;
        }
        if (m_processorHandler != null)
        {
            m_processorHandler.ReleaseNumberOfThreadsLimit (m_threadLimit);
            m_processorHandler = null;
            m_threadLimit = ThreadLimit.None;
        }
    }

    public EvaluationType [] GetEvaluation ()
    {
        return m_aggregator.GetEvaluation ();
    }

    private IImage5D m_image;
    private Int32 m_channel;
    private String m_processingEvaluatorID;
    private IProcessingSettings [] m_settings;
    private IImageEvaluationAggregator<EvaluationType> m_aggregator;
    private ProcessingObjectDescriptor m_processorHandler;
    private ImageEvaluationFilter m_processor;
    private ProcessingProperties m_properties;
    /// <summary>
    /// ThreadLimit.None marks that no limit is held.
    /// </summary>
    private ThreadLimit m_threadLimit = ThreadLimit.None;
}
