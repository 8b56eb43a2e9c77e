using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using Microsoft.Extensions.Logging;

namespace calnera.ImageExport;

/// <summary>
/// Runs one export of a region of a document's image set. Intensity export writes each selected
/// channel as its own plane; RGB export writes one combined plane per Z and T.
/// </summary>
public class ExportJob : DocumentJob
{
    private ExportSettings m_settings;
    private IErrorHandler? m_errorHandler;

    public ExportJob(ExportSettings settings) : base(settings.Document, false)
    {
        m_settings = settings;
    }

    public IErrorHandler ErrorHandler
    {
        // Resolved lazily and cached: a handler set explicitly wins, then the browser's handler,
        // and a logging handler is the fallback.
        get => m_errorHandler ??= Browser.ErrorHandler ?? new LogErrorHandler(LogManager.GetLogger(typeof(ExportJob)));
        set => m_errorHandler = value;
    }

    public override JobResult run(IProgressMonitor monitor)
    {
        // Checked before any writer is created, so a missing name fails without touching the file
        // system.
        if (string.IsNullOrEmpty(m_settings.TargetFileName))
        {
            ErrorHandler.HandleError(new ErrorDescription("Target file name not specified."));
            return JobResult.FAILURE;
        }

        var imageGuid = m_settings.ImageId;
        var sourceImage = m_settings.Document.ImageContainer.GetImage(imageGuid);
        if (sourceImage == null)
        {
            ErrorHandler.HandleError(new ErrorDescription($"Source image set with ID '{imageGuid}' does not exist."));
            return JobResult.FAILURE;
        }

        // Apply default values for settings:
        if (m_settings.Channels == null)
        {
            // Null channels means all channels of the source, in order, for example 0, 1, 2 for
            // three channels.
            m_settings.Channels = Enumerable.Range(0, sourceImage.Bounds.SizeC).ToArray();
        }

        // The writer is disposed on every return path, including failure and cancel.
        using var writer = m_settings.FileFormat.CreateWriter();

        // Determine the bounds and other meta data of the target file.
        var scopeInfo = GetTargetDescription(sourceImage, writer.KeepOriginalCZT);

        // Setup the target file name.
        writer.FileName = m_settings.TargetFileName;
        // Set before Setup, since Setup may be where the target file is first created.
        writer.OverwriteCallback = m_settings.OverwriteCallback;

        try
        {
            // Save the file metadata in XML form to the target file.
            writer.Setup(sourceImage, m_settings.SourceRegion, scopeInfo, m_settings.Mappings);
        }
        catch (ArgumentException exception)
        {
            var error = new ErrorDescription("The export could not be completed due to: " + exception.Message);
            error.MainInstruction = "Export Error.";
            ErrorHandler.HandleError(error);
            return JobResult.FAILURE;
        }

        return m_settings.AsRgb
            ? ExportRgb(monitor, sourceImage, scopeInfo, writer)
            : ExportIntensity(monitor, sourceImage, scopeInfo, writer);
    }

    /// <summary>
    /// Compacts 4-byte pixels into 3-byte pixels in place by dropping the first byte of each group.
    /// Writing never overtakes reading, so the same buffer can serve as source and target. For 2
    /// pixels, bytes 1,2,3 and 5,6,7 end up at positions 0 to 5. The tail beyond pixelCount * 3 is
    /// left as it was.
    /// </summary>
    private static void ConvertArgbToRgb(byte[] buffer, int pixelCount)
    {
        var startOfWrite = 0;
        // Copy the image from the source to the target buffer, omitting the alpha channel.
        for (int i = 0, size = pixelCount * 4; i < size; ++i)
        {
            // The loop's own ++i plus the three pre-increments here step i by exactly 4 for each
            // pixel.
            buffer[startOfWrite++] = buffer[++i]; // R
            buffer[startOfWrite++] = buffer[++i]; // G
            buffer[startOfWrite++] = buffer[++i]; // B
        }
    }

    private JobResult ExportRgb(IProgressMonitor monitor, IImage5D sourceImage, TargetDescription targetDescription, IExportTarget writer)
    {
        const int bytesPerPixel = 3;
        bool ignoreFurtherErrors = false;

        // Save all planes one after another.
        var totalPlanes = targetDescription.SizeZ * targetDescription.SizeT;
        // Progress counts one unit per Z and T plane. Skipped planes still report their unit so
        // the total is always reached.
        monitor.BeginTask(string.Empty, totalPlanes);

        byte[]? transferBuffer = null;

        // Get the pixel readers for all channels.
        var rgbAccessor = PixelAccessor.GetRGB(sourceImage);

        // RGB output always targets channel 0, so the mappings are used without a channel
        // expansion.
        foreach (var currentMapping in GetExportMappings(writer.KeepOriginalCZT))
        {
            var sourceLocation = currentMapping.Source;
            var targetLocation = currentMapping.Target;
            var offset = new Point(targetLocation.XY.X1 - sourceLocation.XY.X1, targetLocation.XY.Y1 - sourceLocation.XY.Y1);
            var planeHasData = HasData(sourceImage, sourceLocation.T, sourceLocation.Z);
            if (!planeHasData && !writer.FillEmptyPlanes)
            {
                // Since this plane doesn't have any data and there is no need to store an empty plane, skip it.
                monitor.Worked();
                continue;
            }

            // Set the task name to get better progress messages.
            monitor.Task = $"Processing time point {sourceLocation.T + 1}, plane {sourceLocation.Z + 1}";

            // The RGB path asks for tiles with 3 bytes per pixel, while the buffer itself holds 4
            // bytes per pixel until it is converted.
            var tileRects = GetSourcePlaneTiles(bytesPerPixel, sourceLocation.XY).ToArray();
            var tilesProgress = new SubProgressMonitor(monitor, 1);
            tilesProgress.BeginTask(tileRects.Length);

            foreach (var tileRect in tileRects)
            {
                if (tilesProgress.IsCanceled)
                {
                    return JobResult.CANCELED;
                }

                try
                {
                    // Ensures that the buffer length is always correct, even for tiles at the region's edge,
                    // and that the buffer is cleared to provide a proper content even in tiles in which no data can be read.
                    ResizeTileBuffer(ref transferBuffer, tileRect, true);

                    if (planeHasData)
                    {
                        const float gamma = 1f;
                        // Read the RGB values into a buffer as a Span of bytes
                        Span<byte> colorBytes = transferBuffer;
                        rgbAccessor.ReadRGB(
                            sourceImage.Bounds.Bounds2D,    // The plane the rect lies in
                            tileRect,                       // The rectangle that is to be read. Must be within plane
                            colorBytes,                     // The buffer, with GetLength(3) >= width of the rectangle and GetLength(4) >= height of the rectangle
                            sourceLocation.T,                     // The frame to read from
                            sourceLocation.Z,                     // The Z-plane to read from
                            RgbMode.Xyz,                    // This setting defines how to map channels to RGB. See documentation for calnera.ImageAbstraction.RgbMode
                            Interpolation.None,             // Whether to use nearest neighbor or interpolation
                            gamma,                          // Gamma correction
                            null                            // Array that contains the order in which to read the channels
                        );
                        // The null-forgiving operator is safe here because ResizeTileBuffer always
                        // leaves a non-null array.
                        ConvertArgbToRgb(transferBuffer!, tileRect.Width * tileRect.Height);
                    }
                    else
                    {
                        Array.Clear(transferBuffer!, 0, transferBuffer!.Length);
                    }

                    // If the mapping contains an offset, modify the rectangle.
                    Rectangle targetTileRect = tileRect;
                    // Shifts the tile from source coordinates into target coordinates, keeping the
                    // same size.
                    targetTileRect.Offset(offset);

                    // Write the plane to the file.
                    writer.WriteChannelData(transferBuffer!, targetLocation.T, targetLocation.Z, 0, targetTileRect);
                }
                catch (Exception exception)
                {
                    // Once errors are ignored, or after cancelling, a failing tile silently ends
                    // the current plane and export moves on to the next one.
                    if (ignoreFurtherErrors || monitor.IsCanceled)
                    {
                        break;
                    }

                    var error = new ErrorDescription("Error while exporting: " + exception.Message,
                        ErrorSolution.Abort, ErrorSolution.Ignore);
                    // Lets the user suppress further prompts. The choice only takes effect when
                    // Ignore is picked.
                    error.DontShowAgain = true;
                    var solution = ErrorHandler.HandleError(error);
                    if (solution == ErrorSolution.Ignore)
                    {
                        if (error.DontShowAgainChecked)
                        {
                            ignoreFurtherErrors = true;
                        }

                        // Ignore drops the remaining tiles of this plane only; it does not skip
                        // the rest of the export.
                        break;
                    }

                    // Abort, or any answer other than Ignore, stops the whole export.
                    return JobResult.FAILURE;
                }

                tilesProgress.Worked();
            }

            tilesProgress.Done();
        }

        monitor.Done();

        return JobResult.SUCCESS;
    }

    /// <summary>
    /// Picks the element type matching the pixel type, so that ReadArray fills a typed buffer.
    /// Exceptions thrown before the per-tile handlers, such as an oversized plane, end up as a
    /// single failure here.
    /// </summary>
    private JobResult ExportIntensity(IProgressMonitor monitor, IImage5D image, TargetDescription scopeInfo, IExportTarget writer)
    {
        try
        {
            switch (image.PixelType)
            {
                case PixelType.Gray8:
                    return ExportIntensityImpl<byte>(monitor, image, scopeInfo, writer);
                case PixelType.Gray16:
                    return ExportIntensityImpl<ushort>(monitor, image, scopeInfo, writer);
                case PixelType.Gray32:
                    return ExportIntensityImpl<uint>(monitor, image, scopeInfo, writer);
                case PixelType.Gray32Float:
                    return ExportIntensityImpl<float>(monitor, image, scopeInfo, writer);
                default:
                    ErrorHandler.HandleError(new ErrorDescription("Unsupported pixel type."));
                    return JobResult.FAILURE;
            }
        }
        catch (Exception ex)
        {
            ErrorHandler.HandleError(new ErrorDescription($"Cannot export to {m_settings.FileFormat}. {ex.Message}"));
            return JobResult.FAILURE;
        }
    }

    private record MappingWithChannel : ExportMapping
    {
        /// <summary>
        /// The SourceC used for finding the values during reading.
        /// </summary>
        public required int SourceC { get; init; }

        /// <summary>
        /// The TargetC in the export file: the source channel if the original CZT is kept,
        /// otherwise the next free number.
        /// </summary>
        public required int TargetC { get; init; }
    }

    /// <summary>
    /// Expands plane mappings into one entry per plane and channel, in the order the writer needs.
    /// Channel numbers are renumbered 0, 1, ... unless the original CZT is kept. For example,
    /// channels {2, 5} become target channels 0 and 1, or stay 2 and 5.
    /// </summary>
    private static IEnumerable<MappingWithChannel> IterateDimensions(ExportDimensionOrder dimOrder, IEnumerable<int> channels, IEnumerable<ExportMapping> mappings, bool keepOriginalCZT)
    {
        switch (dimOrder)
        {
            // For each (T, Z) plane, all channels are emitted before moving to the next plane.
            case ExportDimensionOrder.None: // the order does not matter to the writer (one file per plane): any will do
            case ExportDimensionOrder.XYZTC:
                // XYZTC: OME-TIFF, CZI - vary C fastest, then T
                var mappedPlanesOrderedByYZ = from m in mappings
                                              orderby m.Target.T, m.Target.Z
                                              select m;
                foreach (var mapping in mappedPlanesOrderedByYZ)
                {
                    var targetC = -1;
                    foreach (int c in channels)
                    {
                        targetC = keepOriginalCZT
                            ? c
                            : targetC + 1;
                        yield return new MappingWithChannel
                        {
                            SourceC = c,
                            TargetC = targetC,
                            Target = mapping.Target,
                            Source = mapping.Source
                        };
                    }
                }
                break;
            // Within each T, every Z plane of one channel is emitted before the next channel
            // starts.
            case ExportDimensionOrder.XYZCT:
                // XYZCT: MultipleTiff, ICS V1 - vary T fastest, then C
                var mappingsOrderedByT = from m in mappings
                                         group m by m.Target.T into g
                                         orderby g.Key
                                         select g;
                foreach (var groupByT in mappingsOrderedByT)
                {
                    var orderedMappings = groupByT.OrderBy(m => m.Target.Z).ToArray();
                    var targetC = -1;
                    foreach (int c in channels)
                    {
                        targetC = keepOriginalCZT
                            ? c
                            : targetC + 1;
                        foreach (var mapping in orderedMappings)
                        {
                            yield return new MappingWithChannel
                            {
                                SourceC = c,
                                TargetC = targetC,
                                Target = mapping.Target,
                                Source = mapping.Source
                            };
                        }
                    }
                }
                break;
            default:
                // Thrown lazily, on the first enumeration rather than when the method is called.
                throw new NotSupportedException();
        }
    }

    private JobResult ExportIntensityImpl<T>(IProgressMonitor monitor, IImage5D sourceImage, TargetDescription targetDescription, IExportTarget writer)
    {
        int bytesPerPixel = sourceImage.PixelType.Info().SizeInBytes;
        bool ignoreFurtherErrors = false;

        // Save all planes one after another.
        var totalPlanes = targetDescription.SizeZ * targetDescription.SizeT * targetDescription.SizeC;
        monitor.BeginTask(string.Empty, totalPlanes);

        T[]? transferBuffer = null;

        // Get the pixel readers for all channels.
        var reader = PixelAccessor.Get2D(sourceImage, null);

        var dimOrder = writer.RequiredDimensionOrder;

        IEnumerable<ExportMapping> mappingsNotNull = GetExportMappings(writer.KeepOriginalCZT);

        foreach (var current in IterateDimensions(dimOrder, m_settings.Channels!, mappingsNotNull, writer.KeepOriginalCZT))
        {
            var mapping = current;
            var sourceLocation = mapping.Source;
            var targetLocation = mapping.Target;
            var offset = new Point(targetLocation.XY.X1 - sourceLocation.XY.X1, targetLocation.XY.Y1 - sourceLocation.XY.Y1);
            var planeHasData = HasData(sourceImage, sourceLocation.T, sourceLocation.Z);
            if (!planeHasData && !writer.FillEmptyPlanes)
            {
                // Since this plane doesn't have any data and there is no need to store an empty plane, skip it.
                monitor.Worked();
                continue;
            }

            // Set the task name to get better progress messages.
            monitor.Task = $"Processing time point {sourceLocation.T + 1}, plane {sourceLocation.Z + 1}, channel {mapping.SourceC + 1}";

            var tileRects = GetSourcePlaneTiles(bytesPerPixel, sourceLocation.XY).ToArray();
            var tilesProgress = new SubProgressMonitor(monitor, 1);
            tilesProgress.BeginTask(tileRects.Length);

            foreach (var tileRect in tileRects)
            {
                if (tilesProgress.IsCanceled)
                {
                    return JobResult.CANCELED;
                }

                try
                {
                    // Ensures that the buffer length is always correct, even for tiles at the region's edge,
                    // and that the buffer is cleared to provide a proper content even in tiles in which no data can be read.
                    ResizeTileBuffer(ref transferBuffer, tileRect, false);

                    if (planeHasData)
                    {
                        reader.ReadArray(sourceImage.Bounds.Bounds2D, tileRect, transferBuffer!, sourceLocation.T, sourceLocation.Z, mapping.SourceC, Interpolation.None);
                    }
                    else
                    {
                        Array.Clear(transferBuffer!, 0, transferBuffer!.Length);
                    }

                    // If the mapping contains an offset, modify the rectangle.
                    Rectangle targetTileRect = tileRect;
                    targetTileRect.Offset(offset);

                    // Write the plane to the file.
                    writer.WriteChannelData(transferBuffer!, targetLocation.T, targetLocation.Z, mapping.TargetC, targetTileRect);
                }
                catch (Exception exception)
                {
                    if (ignoreFurtherErrors || monitor.IsCanceled)
                    {
                        break;
                    }

                    var error = new ErrorDescription("Error while exporting: " + exception.Message,
                        ErrorSolution.Abort, ErrorSolution.Ignore);
                    error.DontShowAgain = true;
                    var solution = ErrorHandler.HandleError(error);
                    if (solution == ErrorSolution.Ignore)
                    {
                        if (error.DontShowAgainChecked)
                        {
                            ignoreFurtherErrors = true;
                        }

                        break;
                    }

                    return JobResult.FAILURE;
                }

                tilesProgress.Worked();
            }

            tilesProgress.Done();
        }

        monitor.Done();

        return JobResult.SUCCESS;
    }

    /// <summary>
    /// Grows the buffer but never shrinks it, then zeroes the whole array. Smaller edge tiles
    /// therefore reuse a longer buffer, and only its leading Width * Height elements (times 4 for
    /// RGB) are meaningful.
    /// </summary>
    private static void ResizeTileBuffer<T>(ref T[]? buffer, System.Drawing.Rectangle tileRect, bool isRgbBuffer)
    {
        int bufferLength = tileRect.Width * tileRect.Height * (isRgbBuffer ? 4 : 1);
        if (buffer == null)
        {
            buffer = new T[bufferLength];
        }
        else if (buffer.Length < bufferLength)
        {
            Array.Resize(ref buffer, bufferLength);
        }

        Array.Clear(buffer, 0, buffer.Length);
    }

    /// <summary>
    /// With a format tile size, splits the plane into a grid and clips the last row and column.
    /// Without one, splits the plane into full-width horizontal strips whose pixel count stays at
    /// most 0x1FFFFFFF / bytesPerPixel. Here xSize holds the strip height and ySize holds the strip
    /// count.
    /// </summary>
    private IEnumerable<Rectangle> GetSourcePlaneTiles(int bytesPerPixel, Bounds2D sourcePlane)
    {
        if (m_settings.FileFormat.TileSize.HasValue)
        { // Write to tiles.
            var rectHeight = m_settings.FileFormat.TileSize.Value.Height;
            var rectWidth = m_settings.FileFormat.TileSize.Value.Width;

            for (int yStart = sourcePlane.Y1; yStart <= sourcePlane.Y2; yStart += rectHeight)
            {
                // Handle edge tiles gracefully.
                if ((yStart + rectHeight) > (sourcePlane.Y2 + 1))
                {
                    // Only the last row can be shorter, so shrinking rectHeight for good does not
                    // affect earlier rows.
                    rectHeight = sourcePlane.Y2 - yStart + 1;
                }

                for (int xStart = sourcePlane.X1; xStart <= sourcePlane.X2; xStart += rectWidth)
                {
                    if ((xStart + rectWidth) > (sourcePlane.X2 + 1))
                    {
                        yield return new Rectangle(xStart, yStart, sourcePlane.X2 - xStart + 1, rectHeight);
                    }
                    else
                    {
                        yield return new Rectangle(xStart, yStart, rectWidth, rectHeight);
                    }
                }
            }
        }
        else
        { // Write entire plane without tiling.
            // For example, with 2 bytes per pixel and a width of 100000, each strip can hold 2684
            // rows.
            long targetHeight = 0x1FFFFFFF / bytesPerPixel;

            var xSize = sourcePlane.SizeY;
            int ySize = 1;

            if ((long)sourcePlane.SizeX * sourcePlane.SizeY > targetHeight)
            { // Target plane size will be bigger than allowed.
                xSize = (int)(targetHeight / sourcePlane.SizeX);
                if (xSize < 1)
                    throw new ArgumentException("target width is too big");

                ySize = sourcePlane.SizeY / xSize;
                // Rounds the strip count up so the final, shorter strip covers the remaining rows.
                if (sourcePlane.SizeY % xSize > 0)
                {
                    ySize++;
                }
            }

            for (int i = 0; i < ySize; i++)
            {
                var start = i * xSize;
                var currTargetHeight = sourcePlane.SizeY - start;

                var tileRect = new Rectangle(sourcePlane.X1, sourcePlane.Y1 + start, sourcePlane.SizeX, Math.Min(xSize, currTargetHeight));
                yield return tileRect;
            }
        }
    }

    /// <summary>
    /// A plane has data only when T lies in the image and Z lies within that frame's own Z size,
    /// because the Z count can differ per frame.
    /// </summary>
    private static bool HasData(IImage5D image, int frame, int plane)
    {
        if (frame < 0 || frame >= image.Bounds.SizeT)
        {
            return false;
        }
        if (plane < 0 || plane >= image.GetSizeZ(frame))
        {
            return false;
        }
        return true;
    }

    private TargetDescription GetTargetDescription(IImage5D image, bool keepOriginalCZT)
    {
        // Requires Channels to be non-null already; run sets the default before calling this.
        var channelSettings = m_settings.Channels!.Select(image.GetChannelSettings).ToArray();

        int sizeZ, sizeT, startZ, startT;
        Rectangle bounds;
        // Without explicit mappings, the target XY always starts at 0, and Z and T start at 0
        // unless the original CZT is kept.
        if (m_settings.Mappings == null)
        { // Just take the bounds of the region.
            var region = m_settings.SourceRegion;
            startZ = keepOriginalCZT ? region.Z1 : 0;
            startT = keepOriginalCZT ? region.T1 : 0;
            sizeZ = region.SizeZ;
            sizeT = region.SizeT;
            bounds = new Rectangle { X = 0, Y = 0, Width = region.SizeX, Height = region.SizeY };
        }
        else
        { // Determine bounds from output mappings.
            bool isFirst = true;
            var unitedBounds = default(Bounds2D);
            var minZ = 0;
            var minT = 0;
            var maxZ = 0;
            var maxT = 0;
            // An empty mapping list leaves every value at its default, which yields size 1 in Z
            // and T and an empty rectangle.
            foreach (var mapping in m_settings.Mappings)
            {
                if (isFirst)
                {
                    unitedBounds = mapping.Target.XY;
                    minZ = mapping.Target.Z;
                    maxZ = mapping.Target.Z;
                    minT = mapping.Target.T;
                    maxT = mapping.Target.T;
                    isFirst = false;
                }
                else
                {
                    var z = mapping.Target.Z;
                    if (z < minZ)
                    {
                        minZ = z;
                    }

                    if (z > maxZ)
                    {
                        maxZ = z;
                    }

                    var t = mapping.Target.T;
                    if (t < minT)
                    {
                        minT = t;
                    }

                    if (t > maxT)
                    {
                        maxT = t;
                    }

                    unitedBounds = Bounds2D.Union(unitedBounds, mapping.Target.XY);
                }
            }

            bounds = new Rectangle(unitedBounds.X1, unitedBounds.Y1, unitedBounds.SizeX, unitedBounds.SizeY);
            startZ = minZ;
            startT = minT;
            // Sizes span the whole range from min to max, including gaps. Target Z values 3 and 7
            // give StartZ 3 and SizeZ 5.
            sizeZ = maxZ - minZ + 1;
            sizeT = maxT - minT + 1;
        }

        return new TargetDescription
        {
            Bounds = bounds,
            SizeC = m_settings.Channels.Length,
            StartZ = startZ,
            StartT = startT,
            SizeT = sizeT,
            SizeZ = sizeZ,
            PixelType = m_settings.AsRgb ? ExportPixelType.RGB24 : (ExportPixelType)image.PixelType,
            Name = image.Name,
            PixelSize = image.PixelSize,
            ChannelSettings = channelSettings,
        };
    }

    /// <summary>
    /// Explicit mappings are returned unchanged. Otherwise one mapping is made per Z and T of the
    /// region: the source XY is the region, and the target is the same size but moved to the
    /// origin.
    /// </summary>
    private IEnumerable<ExportMapping> GetExportMappings(bool keepOriginalCZT)
    {
        var region = m_settings.SourceRegion;
        var sourceBounds = new Bounds2D(region.X1, region.Y1, region.X2, region.Y2);
        var targetBounds = new Bounds2D(0, 0, region.SizeX - 1, region.SizeY - 1);
        var targetZOffset = keepOriginalCZT ? region.Z1 : 0;
        var targetTOffset = keepOriginalCZT ? region.T1 : 0;

        // If no mappings were specified, create mappings for all planes in the region.
        var mappings = m_settings.Mappings
            ?? Enumerable.Range(region.T1, region.SizeT) // T from T1 to T2
                .SelectMany((sourceT, targetT) => Enumerable.Range(region.Z1, region.SizeZ) // Z from Z1 to Z2
                    .Select((sourceZ, targetZ) => new ExportMapping
                    {
                        Source = new ExportPlane { Z = sourceZ, T = sourceT, XY = sourceBounds },
                        Target = new ExportPlane { Z = targetZ + targetZOffset, T = targetT + targetTOffset, XY = targetBounds }
                    }));
        return mappings;
    }
}
