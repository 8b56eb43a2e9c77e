/*
 * Converts stored objects into a mask image or a labelled image and writes them to an export
 * target. run checks the source and the license, then opens object loading. GetLoadingBounds
 * computes the region to export, and SetupTarget builds one channel per tag item and describes the
 * target. WriteRegions walks every t, z and row strip, and for each tag item fills a shared buffer
 * through one of two per-object writers before writing it to that item's channel. m_tags is built
 * in SetupTarget and must exist before WriteRegions and GetTargetChannel use it, and
 * FinishLoadingObjects runs in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.ImageExport;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using imagecore.license;

namespace calnera.ObjectLabelImageConversion;

public class ExportJob : Job
{
    private IExportSource m_source;
    private IExportTarget m_target;
    /// <summary>
    /// One entry per output channel, in channel order. When no tag channels are configured it holds
    /// a single entry with no Id.
    /// </summary>
    private List<TagItem> m_tags;

    /// <summary>
    /// Any mode other than Everything also makes GetLoadingBounds narrow the Z and T range to the
    /// planes that contain objects.
    /// </summary>
    public RegionExportMode RegionExportMode { get; set; } = RegionExportMode.SkipEmptyPlanes;

    /// <summary>
    /// Initializes a new instance of the <see cref="ExportJob" /> class.
    /// </summary>
    /// <param name="exportSource">The export source.</param>
    /// <param name="exportTarget">The export target.</param>
    public ExportJob(IExportSource exportSource, IExportTarget exportTarget)
    {
        m_source = exportSource;
        m_target = exportTarget;
        Name = "Exporting objects";

        // The document lock is taken only when a source with a document is supplied.
        if (m_source?.Document != null)
        {
            AcquireDocumentLock(m_source.Document, false);
        }
    }

    public ConversionMode ConversionMode { get; set; }

    /// <summary>
    /// Gets or sets object info ids of a tag used to export objects to separate channels.
    /// </summary>
    public IList<long> TagsAsChannels { get; set; }

    /// <summary>
    /// The name of a channel used for objects without the tag.
    /// </summary>
    /// <remarks>
    /// This parameter is ignored if <c>null</c>. In this case all objects will be used.
    /// </remarks>
    public string TargetChannelForObjectsWithoutTags { get; set; }

    /// <inheritdoc />
    public override JobResult run(IProgressMonitor monitor)
    {
        // An empty source or a missing license ends the job as DONE without loading anything, not
        // as an error.
        if (m_source.IsEmpty)
        {
            // Objects are not set -- no work to do
            return JobResult.DONE;
        }

        if (!LicenseHelper.TryValidateFeature(FeatureCode.ObjectClassification))
        {
            return JobResult.DONE;
        }

        JobResult result = JobResult.DONE;

        // InitLoadingObjects creates the store that GetObjectBounds and the object loaders read
        // from. The finally block releases that store even on an exception or a cancel.
        m_source.InitLoadingObjects();
        try
        {
            ObjectBounds loadingBounds = GetLoadingBounds(monitor);
            if (loadingBounds == null)
            {
                // A null bounds means no objects were found in the region of interest, so the
                // monitor is closed without a task ever being started.
                monitor.Done();
                return JobResult.OK;
            }

            TargetDescription targetDescription = SetupTarget(loadingBounds);

            bool skipEmptyPlanes = RegionExportMode == RegionExportMode.SkipEmptyPlanes;

            // MaskImage fills a byte buffer with 255 and 0 values; any other mode fills a uint
            // buffer with object ids.
            result = ConversionMode == ConversionMode.MaskImage ? WriteRegions<byte>(loadingBounds, targetDescription, skipEmptyPlanes, monitor, WriteMaskImageCore) : WriteRegions<uint>(loadingBounds, targetDescription, skipEmptyPlanes, monitor, WriteLabeledImageCore);
        }
        finally
        {
            m_source.FinishLoadingObjects();
        }

        return result;
    }

    private IList<string> GetTagNames(IEnumerable<long> tagIds)
    {
        // get tag names
        using IObjectStoreCommands cmds = m_source.ObjectStoreFactory.CreateCommands();
        // ToArray forces the lazy Select to run while cmds is still alive, before the using
        // declaration disposes it.
        return tagIds.Select(id => cmds.GetTagName(id)).ToArray();
    }

    private TargetDescription SetupTarget(ObjectBounds bounds)
    {
        Rectangle targetRect = new(bounds.X1, bounds.Y1, bounds.SizeX, bounds.SizeY);


        // get tag name for each tag and create channel identifiers
        m_tags = [];
        // Channel names go to the target only when a tag list exists. An empty list with a name
        // for untagged objects still yields one channel.
        if (TagsAsChannels != null)
        {
            if (TagsAsChannels.Count > 0)
            {
                // Zip pairs each id with its name by position, so channel order follows
                // TagsAsChannels.
                m_tags.AddRange(TagsAsChannels.Zip(GetTagNames(TagsAsChannels), (id, name) => new TagItem() { Id = id, ChannelName = name }));
            }

            if (!string.IsNullOrEmpty(TargetChannelForObjectsWithoutTags))
            {
                // Id -1 marks the untagged-objects channel. It is added last, which is why
                // GetTargetChannel maps it to m_tags.Count - 1.
                m_tags.Add(new TagItem() { Id = -1, ChannelName = TargetChannelForObjectsWithoutTags });
            }

            m_target.ChannelNames = m_tags.Select(t => t.ChannelName).ToArray();
        }

        if (!m_tags.Any())
        {
            // The fallback entry has a null Id, so LoadObjects applies no tag filter and every
            // object goes to channel 0.
            m_tags.Add(new TagItem());
        }

        // SizeC equals the number of tag items, and the pixel type matches the buffer element type
        // chosen in run.
        TargetDescription targetDescription = new()
        {
            Name = "object-export",
            SizeC = m_tags.Count,
            PixelType = ConversionMode == ConversionMode.MaskImage ? ExportPixelType.UInt8 : ExportPixelType.UInt32,
            StartZ = bounds.Z1,
            StartT = bounds.T1,
            SizeT = bounds.SizeT,
            SizeZ = bounds.SizeZ,
            Bounds = targetRect,
            PixelSize = default,
            ChannelSettings = [],
        };

        // Region uses the same inclusive corner coordinates as the bounds.
        calnera.ImageExport.Region region = new()
        {
            X1 = bounds.X1,
            Y1 = bounds.Y1,
            Z1 = bounds.Z1,
            T1 = bounds.T1,
            X2 = bounds.X2,
            Y2 = bounds.Y2,
            Z2 = bounds.Z2,
            T2 = bounds.T2,
        };

        m_target.Setup(null, region, targetDescription, null);
        return targetDescription;
    }

    /// <summary>
    /// Gets an ObjectBounds of the region the algorithm is working in.
    /// </summary>
    /// <returns><c>null</c> if the calculated region is empty.</returns>
    private ObjectBounds GetLoadingBounds(IProgressMonitor monitor)
    {
        // X and Y come from the region of interest unchanged. Z and T starts are clamped to at
        // least 0, and ends are raised to at least the original start, e.g. Z1=3, Z2=1 gives the
        // single plane 3..3.
        ObjectBounds calculatedBounds = new()
        {
            X1 = m_source.RegionOfInterest.X1,
            X2 = m_source.RegionOfInterest.X2,
            Y1 = m_source.RegionOfInterest.Y1,
            Y2 = m_source.RegionOfInterest.Y2,
            Z1 = Math.Max(0, m_source.RegionOfInterest.Z1),
            Z2 = Math.Max(m_source.RegionOfInterest.Z1, m_source.RegionOfInterest.Z2),
            T1 = Math.Max(0, m_source.RegionOfInterest.T1),
            T2 = Math.Max(m_source.RegionOfInterest.T1, m_source.RegionOfInterest.T2),
        };

        if (RegionExportMode == RegionExportMode.Everything)
        {
            // Everything keeps the full region, including planes without objects.
            return calculatedBounds;
        }

        // find bounds of overall bounding box of objects
        ObjectBounds objectBounds = m_source.GetObjectBounds(calculatedBounds.Z1, calculatedBounds.Z2, calculatedBounds.T1, calculatedBounds.T2);
        if (objectBounds == null)
        {
            // no objects found
            return null;
        }

        // Intersects the region's planes with the planes holding objects. X and Y stay at the
        // region of interest, so the image size matches it.
        calculatedBounds.Z1 = Math.Max(calculatedBounds.Z1, objectBounds.Z1);
        calculatedBounds.Z2 = Math.Min(calculatedBounds.Z2, objectBounds.Z2);
        calculatedBounds.T1 = Math.Max(calculatedBounds.T1, objectBounds.T1);
        calculatedBounds.T2 = Math.Min(calculatedBounds.T2, objectBounds.T2);

        return calculatedBounds;
    }

    /// <summary>
    /// Returns 0 when there are no tag channels, the last index for the untagged item, and
    /// otherwise the position in TagsAsChannels. IndexOf yields -1 for an unknown id, and
    /// WriteRegions skips that.
    /// </summary>
    private int GetTargetChannel(TagItem tag)
    {
        if (tag.IsNotSpecified || TagsAsChannels == null || TagsAsChannels.Count == 0)
        {
            return 0;
        }

        if (tag.SelectsObjectsWithoutTag)
        {
            return m_tags.Count - 1;
        }

        return TagsAsChannels.IndexOf(tag.Id.Value);
    }

    private JobResult WriteRegions<T>(ObjectBounds loadingBounds, TargetDescription targetDescription, bool skipEmptyPlanes, IProgressMonitor monitor, Func<StorageObject, T[], int, Bounds2D, bool> regionMaskWriter)
    {
        Rectangle targetRectangle = targetDescription.Bounds;
        // Bounds2D corners are inclusive, hence Right - 1 and Bottom - 1.
        Bounds2D worldBounds = new(targetRectangle.X, targetRectangle.Y, targetRectangle.Right - 1, targetRectangle.Bottom - 1);

        // define buffer
        int height = loadingBounds.SizeY;
        int heightDiv = 1;
        // Caps the buffer at Int32.MaxValue / 4 elements, using a long product so the check itself
        // cannot overflow. Example: SizeX=100000 and SizeY=10000 give 1e9, so height = 5368 and
        // heightDiv = 1 + 1 (remainder 4632), i.e. two strips.
        if (loadingBounds.SizeX * (long)loadingBounds.SizeY > Int32.MaxValue / 4)
        {
            height = (int)(Int32.MaxValue / 4 / loadingBounds.SizeX);
            // The height drops below 1 only when a single row is already wider than the cap.
            if (height < 1)
            {
                throw new ArgumentException("target width is too big");
            }

            heightDiv = loadingBounds.SizeY / height;
            if (loadingBounds.SizeY % height > 0)
            {
                heightDiv++;
            }
        }

        // One work unit per strip of each z/t plane.
        monitor.BeginTask(loadingBounds.SizeZ * loadingBounds.SizeT * heightDiv);

        // A single buffer is reused for every strip and tag. It is sized for a full strip; the
        // last strip may use only part of it.
        T[] buffer = new T[worldBounds.SizeX * height];

        for (int t = loadingBounds.T1; t <= loadingBounds.T2; t++)
        {
            for (int z = loadingBounds.Z1; z <= loadingBounds.Z2; z++)
            {
                for (int h = 0; h < heightDiv; h++)
                {
                    int loadY = h * height;
                    // Strip bounds in source coordinates for loading and in target coordinates for
                    // writing. The Min clips the last strip, e.g. with Y1=0 and height 5368, strip
                    // 1 covers rows 5368..9999.
                    Bounds2D loadingBounds2d = new(loadingBounds.X1, loadingBounds.Y1 + loadY, loadingBounds.X2, (Math.Min(loadingBounds.Y1 + loadY + height, loadingBounds.Y1 + loadingBounds.SizeY) - 1));
                    Bounds2D loadingBounds2dWorldSpace = new(worldBounds.X1, worldBounds.Y1 + loadY, worldBounds.X2, (Math.Min(worldBounds.Y1 + loadY + height, worldBounds.Y1 + worldBounds.SizeY) - 1));

                    // Shared by all tag items of this strip. Once any item draws something, later
                    // items are written even if they are empty.
                    bool planeIsEmpty = true;
                    foreach (TagItem item in m_tags)
                    {
                        // Clearing keeps the previous tag item's pixels out of this channel.
                        Array.Clear(buffer, 0, buffer.Length);
                        foreach (StorageObject obj in item.SelectsObjectsWithoutTag ? m_source.LoadObjectsWithoutTag(t, z, loadingBounds2d) : m_source.LoadObjects(t, z, loadingBounds2d, item.Id))
                        {
                            // Cancelling returns without calling monitor.Done. Loading is still
                            // finished by the finally block in run.
                            if (monitor.IsCanceled)
                            {
                                return JobResult.CANCEL;
                            }

                            // A writer returns true only when the object has a non-empty region in
                            // plane z.
                            if (regionMaskWriter(obj, buffer, z, loadingBounds2dWorldSpace))
                            {
                                planeIsEmpty = false;
                            }
                        }

                        int targetChannel = GetTargetChannel(item);
                        // Negative channels are never written, and an empty plane is dropped only
                        // when skipping is enabled.
                        if (targetChannel >= 0 && !(planeIsEmpty && skipEmptyPlanes))
                        {
                            Rectangle rect = new(loadingBounds2dWorldSpace.X1, loadingBounds2dWorldSpace.Y1, loadingBounds2dWorldSpace.SizeX, loadingBounds2dWorldSpace.SizeY);
                            m_target.WriteChannelData(buffer, t, z, targetChannel, rect);
                        }

                        if (monitor.IsCanceled)
                        {
                            return JobResult.CANCEL;
                        }
                    }

                    monitor.Worked();
                }
            }
        }

        monitor.Done();

        return JobResult.OK;
    }

    /// <summary>
    /// Fills a buffer with label values for regions in a plane.
    /// </summary>
    /// <remarks>
    /// The buffer has a defined size of bounds.SizeX*bounds.SizeY.
    /// </remarks>
    private bool WriteLabeledImageCore(StorageObject obj, uint[] buffer, int z, Bounds2D bounds)
    {
        // Restricts the mask to plane z, then takes that plane's mask.
        RegionMask region = obj.GetRegionMask(z, z).GetRegionMask(z);
        if (region == null || region.IsEmpty)
        {
            return false;
        }

        // The object id is cast to uint to serve as the pixel label.
        RegionMaskOperations.FillInBuffer(region, bounds, buffer, 0, (uint)obj.Id);

        return true;
    }

    /// <summary>
    /// Fills a buffer with values to create a mask image for regions in a plane.
    /// </summary>
    /// <remarks>
    /// Objects may overlap. If region 0 has been generated and region 1 is in drawn afterwards,
    /// the edges of region 0 will be enclosing region 1.
    /// 
    /// The buffer has a defined size of bounds.SizeX*bounds.SizeY.
    /// </remarks>
    private bool WriteMaskImageCore(StorageObject obj, byte[] buffer, int z, Bounds2D bounds)
    {
        RegionMask region = obj.GetRegionMask(z, z).GetRegionMask(z);
        if (region == null || region.IsEmpty)
        {
            return false;
        }

        RegionMaskOperations.FillInBuffer(region, bounds, buffer, 0, (byte)255);

        // draw region edges to value 0
        var erosion = RegionMaskOperations.Difference(RegionMaskOperations.Dilation(region, 1), region);
        RegionMaskOperations.FillInBuffer(erosion, bounds, buffer, 0, (byte)0);

        return true;
    }

    /// <summary>
    /// A null Id selects all objects, -1 selects untagged objects, and any other value is a tag id.
    /// </summary>
    private class TagItem
    {
        public long? Id { get; set; }

        public string ChannelName { get; set; }

        public bool IsNotSpecified => !Id.HasValue;
        public bool SelectsObjectsWithoutTag => Id.HasValue && Id.Value == -1;
    }
}
