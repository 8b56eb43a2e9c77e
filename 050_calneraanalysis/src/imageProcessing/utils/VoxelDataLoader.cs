/*
 * Allocates and fills the pixel buffers that block processing reads and writes. InitInputBlock
 * grows a block's region by the kernel radius and optionally crops it. It then enforces minimum
 * dimension sizes and allocates a buffer of the requested pixel type. InitOutputBlock and
 * InitPreviewBlock allocate buffers for the exact block region without that margin. The ReadBlock
 * overloads chain from convenience forms down to per-slice loops that fill the buffer plane by
 * plane from storage. Those loops clamp slice indices into the cropping range and return null when
 * the monitor is cancelled.
 */
using System.Drawing;

using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.utils;
using calnera.processing.data;
using calnera.processing.execution;
using calnera.ImageAbstraction;

namespace calnera.analysis.imageProcessing.utils;

public static class VoxelDataLoader
{
    /// <summary>
    /// Uses the storage's own pixel type for the buffer.
    /// </summary>
    public static ProcessingBlock InitInputBlock(VoxelStorage storage,
                                                 Bounds4D? croppingBounds,
                                                 Block block,
                                                 ChannelIdentifier channel,
                                                 ProcessingProperties properties)
        => InitInputBlock(storage, croppingBounds, block, channel, storage.Extent.PixelType, properties);
    
    public static ProcessingBlock InitInputBlock(VoxelStorage storage,
                                                 Bounds4D? croppingBounds,
                                                 Block block,
                                                 ChannelIdentifier channel,
                                                 PixelType pixelType,
                                                 ProcessingProperties properties)
    {
        // The margin in Z is dropped for plane-wise blocks, because those are processed one slice
        // at a time.
        var region = ImageRegion.Expand(block.Region,
                                        properties.Kernel.RadiusX,
                                        properties.Kernel.RadiusY,
                                        block.PerformPlaneWise ? 0 : properties.Kernel.RadiusZ);
        if (croppingBounds != null)
        {
            // Cropping the grown region keeps the margin inside the given bounds. The bool result
            // is not used; region takes the intersection written to the out parameter.
            region.Intersects(croppingBounds.Value.ToImageRegion(), out region);
        }

        // This runs after cropping, so the final region is the one held to the minimum sizes.
        region = RegionUtils.MaintainMinimumDimensionSize(region, properties.MinimumResolutionForDimension);
        // One element per voxel of the final region, in the pixel type passed in. For a compound
        // read, that can be the component type.
        var buffer = pixelType.Info().CreateArray(region.Volume);

        var result = new ProcessingBlock
                     {
                         Bounds = region.GetBounds(block.Frame, channel, storage),
                         Type = pixelType,
                         Buffer = buffer
                     };
        
        return result;
    }

    public static ProcessingBlock InitOutputBlock(VoxelStorage outputStorage, Block block, ChannelIdentifier channel)
    {
        // The output buffer covers exactly the block region with no kernel margin and uses the
        // output storage's pixel type.
        var buffer = outputStorage.Extent.PixelType.Info().CreateArray(block.Region.Volume);
        var result = new ProcessingBlock
                     {
                         Bounds = block.Region.GetBounds(block.Frame, channel, outputStorage),
                         Type = outputStorage.Extent.PixelType,
                         Buffer = buffer
                     };
        return result;
    }

    public static IntermediateBlock InitPreviewBlock(VoxelStorage storage,
                                                     Block block,
                                                     ChannelIdentifier channel,
                                                     int previewLayerCount)
    {
        var result = new IntermediateBlock()
                     {
                         Bounds = block.Region.GetBounds(block.Frame, channel, storage),
                         Buffers = new float[previewLayerCount, block.Region.Volume]
                     };
        return result;
    }
    
    public static ProcessingBlock? ReadBlock(VoxelStorage storage,
                                             Block block,
                                             ChannelIdentifier channel,
                                             ProcessingProperties properties,
                                             IProgressMonitor monitor)
        => ReadBlock(storage, storage.GetUsableDataBoundsForChannel(channel), block, channel, properties, monitor);
    
    public static ProcessingBlock? ReadBlock(VoxelStorage storage,
                                           Bounds4D? croppingBounds,
                                           Block block,
                                           ChannelIdentifier channel,
                                           ProcessingProperties properties,
                                           IProgressMonitor monitor)
    {
        var result = InitInputBlock(storage, croppingBounds, block, channel, properties);
        ReadBlock(storage, croppingBounds, result, channel, monitor);
        // The buffer may be only partly filled after cancellation, so null is returned instead.
        return monitor.IsCanceled ? null : result;
    }

    public static void ReadBlock(VoxelStorage storage,
                                 Bounds4D? croppingBounds,
                                 ProcessingBlock inputBlock,
                                 ChannelIdentifier channel,
                                 IProgressMonitor monitor)
    {
        // Only X/Y go into the rectangle; Z is walked slice by slice below, and T is taken from
        // the block bounds.
        var region = new Rectangle(inputBlock.Bounds.X1,
                                   inputBlock.Bounds.Y1,
                                   inputBlock.Bounds.SizeX,
                                   inputBlock.Bounds.SizeY);

        // Number of pixels in one plane, which is also the step between consecutive slices in the
        // buffer.
        var volume = inputBlock.Bounds.SizeX * inputBlock.Bounds.SizeY;

        // The null fallback matters only for direct callers, since the overloads above pass
        // explicit bounds.
        var cropping = croppingBounds ?? storage.GetUsableDataBoundsForChannel(channel);

        var offset = 0;
        monitor.BeginTask("Loading block", inputBlock.Bounds.SizeZ);
        // Z2 is inclusive, so SizeZ slices are read, matching the task size given to the monitor.
        for (var z = inputBlock.Bounds.Z1; z <= inputBlock.Bounds.Z2; ++z)
        {
            // Slices outside the cropping range repeat the nearest edge slice. With cropping Z
            // 0..9, bounds Z −2..11 read slices 0, 0, 0, 1, … 9, 9, 9.
            var zc = Math.Max(cropping.Z1, Math.Min(cropping.Z2, z));
            storage.ReadChannel(region, 
                                inputBlock.Buffer, 
                                offset, 
                                inputBlock.Bounds.T, 
                                zc,
                                channel,
                                BorderHandlingMode.None);
            offset += volume;

            if (monitor.IsCanceled)
            {
                // Returns without calling Worked, leaving the remaining planes of the buffer
                // unread.
                return;
            }
            monitor.Worked();
        }
    }
    
    public static ProcessingBlock? ReadBlock(VoxelStorage storage,
                                             Block block,
                                             ChannelIdentifierWithComponent channel,
                                             ProcessingProperties properties,
                                             IProgressMonitor monitor)
        => ReadBlock(storage, block, channel.Channel, channel.Component, properties, monitor);
    
    public static ProcessingBlock? ReadBlock(VoxelStorage storage,
                                             Block block,
                                             ChannelIdentifier channel,
                                             IPixelTypeComponent component,
                                             ProcessingProperties properties,
                                             IProgressMonitor monitor)
        => ReadBlock(storage, storage.GetUsableDataBoundsForChannel(channel), block, channel, component, properties, monitor);

    public static ProcessingBlock? ReadBlock(VoxelStorage storage,
                                             Bounds4D? croppingBounds,
                                             Block block,
                                             ChannelIdentifier channel,
                                             IPixelTypeComponent component,
                                             ProcessingProperties properties,
                                             IProgressMonitor monitor)
    {
        ProcessingBlock result;
        // Compound storage gets a buffer in the component type, holding just the chosen component
        // for each voxel. Scalar storage reads the channel directly, and the component is not
        // used.
        if (storage.Extent.PixelType.Info().IsCompound)
        {
            result = InitInputBlock(storage,
                                    croppingBounds, 
                                    block, 
                                    channel,
                                    (storage.Extent.PixelType.Info().ComponentType),
                                    properties);
            
            ReadBlock(storage, croppingBounds, result, channel, component, monitor);
        }
        else
        {
            result = InitInputBlock(storage, croppingBounds, block, channel, properties);
            ReadBlock(storage, croppingBounds, result, channel, monitor);
        }

        return monitor.IsCanceled ? null : result;
    }

    public static void ReadBlock(VoxelStorage storage,
                                 Bounds4D? croppingBounds,
                                 ProcessingBlock inputBlock,
                                 ChannelIdentifier channel,
                                 IPixelTypeComponent component,
                                 IProgressMonitor monitor)
    {
        var region = new Rectangle(inputBlock.Bounds.X1,
                                   inputBlock.Bounds.Y1,
                                   inputBlock.Bounds.SizeX,
                                   inputBlock.Bounds.SizeY);
        var volume = inputBlock.Bounds.SizeX * inputBlock.Bounds.SizeY;
        var pixelTypeInfo = (storage.Extent.PixelType.Info()) as ICompoundPixelTypeInformation;
        // A scratch buffer of compound pixels for one plane, reused for every slice.
        var pixelBuffer = pixelTypeInfo.CreateArray(volume);

        var cropping = croppingBounds ?? storage.GetUsableDataBoundsForChannel(channel);

        var offset = 0;
        monitor.BeginTask("Loading block", inputBlock.Bounds.SizeZ);
        for (var z = inputBlock.Bounds.Z1; z <= inputBlock.Bounds.Z2; ++z)
        {
            var zc = Math.Max(cropping.Z1, Math.Min(cropping.Z2, z));
            // Each slice lands at offset 0 of the scratch buffer; only the extracted component
            // goes into the block buffer at the running offset.
            storage.ReadChannel(region, 
                                pixelBuffer, 
                                0, 
                                inputBlock.Bounds.T, 
                                zc,
                                channel,
                                BorderHandlingMode.None);
            // The component for one plane is copied into the block buffer starting at offset, so
            // the planes end up stacked in Z order.
            pixelTypeInfo.ExtractComponent(pixelBuffer, inputBlock.Buffer, component, offset);
            offset += volume;

            if (monitor.IsCanceled)
            {
                // Returns early as in the scalar loop; the caller then gives back null.
                return;
            }
            monitor.Worked();
        }
    }
}
