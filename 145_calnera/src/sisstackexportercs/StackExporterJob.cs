/*
 * Runs as a background job that copies one source image into its matching image of a newly created
 * stack. run copies metadata, copies objects when enabled, and carries timing over relative to the
 * first exported tick. It then hands pixel copying to a PlaneExporter, chosen by whether the
 * target is multi-resolution, and unless told to skip, fires acquisition-finished and saves the
 * target. The multi-resolution exporter writes whole tiles across all channels at once and
 * converts non-8-bit sources through an RGB read; the single-resolution one copies each channel in
 * fixed square blocks. Target tick and plane indices are the source ones minus the region's first
 * tick and plane.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Microsoft.Extensions.Logging;

using imagecore.interop;

using calnera.browser;
using calnera.browser.image;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;

using static calnera.Browser;

namespace sisstackexportercs
{
    /// <summary>
    /// Job that copies one image of a source document into a new stack.
    /// </summary>
    public class StackExporterJob : DocumentJob
    {
        /// <summary>
        /// Edge length of the square blocks the single-resolution exporter reads and writes per
        /// step.
        /// </summary>
        public const int EXPORT_TILE_SIZE = 1024; //dim of square

        private IImage5D        m_sourceScope;
        private IImage5D        m_targetScope;

        private StackDataInfo   m_info;
        private Document        m_targetDocument;
        /// <summary>
        /// When true, run skips the acquisition-finished event and the save of the target document.
        /// </summary>
        private bool            m_skipAuditTrail;

        #region Export methods

        /// <summary>
        /// Picks a plane exporter and drives it over every tick and plane of the region, ticks
        /// outermost; it returns false as soon as one plane fails or is canceled, and then leaves
        /// the monitor without calling Done.
        /// </summary>
        private bool doJobTiled(IProgressMonitor monitor)
        {
            double zf = m_info.zoomfactor;

            Rectangle sourceBounds = m_sourceScope.Bounds.Bounds2D;
            // Both rectangles are scaled by the same zoom factor before they are passed to the
            // exporters.
            RectUtil.Zoom(ref sourceBounds, zf);

            Rectangle targetBounds = m_info.region.GetBounds2D();
            RectUtil.Zoom(ref targetBounds, zf);

            // The sorted channel set is flattened into an int array in ascending order, so
            // channels {2, 0} become [0, 2].
            uint[] sourceChannelSet = new uint[m_info.sourceChannelSet.Count];
            m_info.sourceChannelSet.CopyTo(sourceChannelSet);
            int[] destc = new int[sourceChannelSet.Length];
            for (int i = 0; i < destc.Length; ++i)
                destc[i] = (int)sourceChannelSet[i];

            PlaneExporter planeExporter = null;

            // A null target scope falls through to the single-resolution exporter.
            var targetBase = m_targetScope.TryGetScope();
            if (!targetBase.IsNull && MultiResolutionImageSet.IsMultiResolution(targetBase))
            {
                // Argument order matters: targetBounds goes into the srcRect parameter and
                // sourceBounds into dstRect, so an exporter's m_srcRect holds the exported region
                // and its m_dstRect the whole source image.
                planeExporter = new MultiResolutionPlaneExporter(
                    m_info.result_document,
                    m_sourceScope,
                    m_targetScope,
                    (ulong)m_info.region.MinT,
                    (ulong)m_info.region.MinZ,
                    targetBounds,
                    sourceBounds,
                    destc,
                    monitor);
            }
            else
            {
                planeExporter = new SingleResolutionPlaneExporter(
                 m_info.result_document,
                 m_sourceScope,
                 m_targetScope,
                 (ulong)m_info.region.MinT,
                 (ulong)m_info.region.MinZ,
                 targetBounds,
                 sourceBounds,
                 destc,
                 monitor);
            }

            // Must run before the loop, because it stores the tick and plane totals that
            // exportPlane shows in task texts and starts the monitor's task.
            planeExporter.initProgressMonitor((ulong)m_info.ticks, (ulong)m_info.planes);

            // Loop over all tick and planes
            for (int tick = m_info.region.MinT; tick < (m_info.region.MaxT + 1); ++tick)
            {
                // Neither exporter overrides tickChanged, so this call has no effect at present.
                planeExporter.tickChanged((ulong)tick);

                for (int plane = m_info.region.MinZ; plane < (m_info.region.MaxZ + 1); ++plane)
                {
                    if (!planeExporter.exportPlane((ulong)tick, (ulong)plane))
                    {
                        return false;
                    }
                }
            }

            monitor.Done();

            return true;
        }

        #endregion

        /// <summary>
        /// Copies the metadata of the source document into the target document.
        /// </summary>
        private void copyMetaData()
        {
            // Both stores are disposed when the block ends, including when copying stops early
            // inside it.
            using (var source = this.Document.CreateMetadataStore())
            using (var dest = m_info.result_document.CreateMetadataStore())
            {
                var query = new imagecore.metadata.MetadataQuery();
                // The query fetches only basic parts; each entry's full content is loaded just
                // before it is added to the target.
                query.Parts = imagecore.metadata.MetadataEntryParts.Basic;
                try
                {
                    imagecore.metadata.MetadataEntry[] entries = source.Query(query, -1);
                    var sourceId = m_sourceScope.Id;
                    var targetId = m_targetScope.Id;
                    foreach (var entry in entries)
                    {
                        source.LoadParts(entry, imagecore.metadata.MetadataEntryParts.All);
                        // Entries whose region belongs to the exported source image are re-pointed
                        // at the target image; entries without a region or tied to other images
                        // are added unchanged.
                        if (entry.Region != null && entry.Region.ScopeId == sourceId)
                            entry.Region.ScopeId = targetId;
                        dest.AddMetadata(entry);
                    }
                }
                catch
                {
                    // silently drop any metadata that can't be copied
                }
            }
        }


        /// <summary>
        /// Prepare file, copy objects
        /// </summary>
        /// <returns></returns>
        private bool CopyObjects()
        {
            // Copies the source document's objects that lie inside the export region into the
            // target, with a translation whose plane and frame deltas are the negated region
            // starts, for example -3 for MinZ 3, so that indices line up with the target's
            // zero-based planes and frames.
            ExportRegion src = m_info.region;
            SelectionBounds bounds = new SelectionBounds();
            bounds.X1 = src.MinX;
            bounds.X2 = src.MaxX;
            bounds.Y1 = src.MinY;
            bounds.Y2 = src.MaxY;
            bounds.Z1 = src.MinZ;
            bounds.Z2 = src.MaxZ;
            bounds.T1 = src.MinT;
            bounds.T2 = src.MaxT;

            Document targetDocument = m_info.result_document;
            var targetImage = targetDocument.ImageContainer.DefaultImage;
            var sourceImage = m_info.scope_base;

            //we need to remap object into the new region
            //according to changed t and z bounds
            ObjectTranslation trans = new ObjectTranslation();
            trans.PlaneDelta = 0 - src.MinZ;
            trans.FrameDelta = 0 - src.MinT;

            var srcStore = DocumentObjectStore.GetStore(this.Document, false);
            var dstStore = DocumentObjectStore.GetStore(targetDocument, false);
            // Copied objects are assigned to the scope id of the target document's default image.
            trans.ScopeId = dstStore.GetScopeID(targetImage);

            ExportCopyObjectHelper impHelper
                = new ExportCopyObjectHelper(srcStore, dstStore, trans);

            impHelper.CopyRegion(sourceImage, bounds, new NullProgressMonitor());

            // The method returns true on every path; errors can surface only as exceptions, which
            // run catches.
            return true;
        }

        #region IJob impl.

        private static ILogger Log
        {
            get { return LogManager.GetLogger<StackExporterJob>(); }
        }

        /// <summary>
        /// Creates the job that exports the source scope into the target scope.
        /// </summary>
        /// <param name="sourceDocument"></param>
        /// <param name="sourceScope"></param>
        /// <param name="targetScope"></param>
        /// <param name="info"></param>
        /// <param name="skipAuditTrail"></param>
        public StackExporterJob(Document sourceDocument, IImage5D sourceScope, IImage5D targetScope, StackDataInfo info, bool skipAuditTrail = false)
            : base(sourceDocument)
        {
            m_sourceScope = sourceScope;
            m_targetScope = targetScope;
            m_info = info;
            m_targetDocument = info.result_document;
            m_skipAuditTrail = skipAuditTrail;

            Name = @"SIS Stack Export: " + m_info.fileName;

            // run releases every lock taken by the job with ReleaseDocumentLocks after its work,
            // including after a caught exception.
            AcquireDocumentLock(m_info.result_document, false);				// acquire for new created document
        }

        /// <summary>
        /// Workload...
        /// </summary>
        /// <param name="monitor"></param>
        /// <returns></returns> 
        override public JobResult run(IProgressMonitor monitor)
        {
            // Starts as an error so that any path which does not set a result reports failure.
            JobResult result = JobResult.FINISHED_WITH_ERROR;

            // The 20 units split into 1 for metadata and objects and 19 for the pixel export.
            monitor.BeginTask("Exporting", 20);

            try // catch all exceptions!
            {
                // copy metadata from source to target.
                SubProgressMonitor spm = new SubProgressMonitor(monitor, 1, SubProgressMonitorStyles.SetParentSubTask);
                spm.Task = "Copy meta data";
                copyMetaData();

                // copy objects if parameter set
                if (m_info.CopyObjects && !Product.IsSisConverter)
                {
                    spm.Task = "Copy Objects";
                    CopyObjects();
                }

                #region Set target's startTime

                // The target starts at the source start plus the time of the first exported tick,
                // so target tick 0 lines up with source tick MinT.
                TimeSpan ticktime = m_sourceScope.GetTime(m_info.region.MinT);
                m_targetScope.SetStartTime(m_sourceScope.GetStartTime() + ticktime);
                if (m_sourceScope.HasEquidistantTime)
                {
                    m_targetScope.SetEquidistantTime(m_sourceScope.GetEquidistantTime());
                }
                else
                {
                    // Non-equidistant times are copied tick by tick and rebased: with MinT 2 and
                    // MaxT 4, target ticks 0 to 2 receive source times of ticks 2 to 4 minus the
                    // time of tick 2.
                    int dt = m_info.region.MinT;
                    foreach (int tick in Enumerable.Range(0, m_info.region.MaxT - m_info.region.MinT + 1))
                        m_targetScope.SetTime(tick, m_sourceScope.GetTime(tick + dt) - ticktime);
                }

                #endregion

                spm = new SubProgressMonitor(monitor, 19, SubProgressMonitorStyles.SetParentSubTask);
                // When doJobTiled returns false, only the monitor's cancel flag decides between
                // the canceled and the error result.
                if (doJobTiled(spm))
                    result = JobResult.FINISHED_OK;
                else if (!monitor.IsCanceled)
                {
                    // This error is not already handled somewhere else!
                    Log.Error("There was an Error in the export process! (doJob is false)");
                    result = JobResult.FINISHED_WITH_ERROR;
                }
                else // not doJob() && monitor.isCanceled()
                    result = JobResult.CANCELED;

                // Runs after a failed or canceled export too, but is skipped when an exception was
                // thrown.
                if (!m_skipAuditTrail && m_targetDocument != null)
                {
                    // The flag follows the compression chosen for the stack.
                    var flags = (m_info.compression == ImageStackPtr.CompressionJpeg)
                        ? AcquisitionFinishedFlags.JPEG_COMPRESSED
                        : AcquisitionFinishedFlags.NONE
                    ;
                    m_targetDocument.fireAcquisitionFinished(new AcquisitionFinishedEventArgs("Import from file", flags));

                    // save the target document
                    var saveCommand = CommandFactory.getSaveFileCommand(m_info.result_document);
                    calnera.Browser.ExecuteCommand(saveCommand);
                }
            }
            catch (Exception e)
            {
                // Report any errors that could have been foreseen
                Log.Error("There was an Error in the export process!", e);

                result = JobResult.FINISHED_WITH_ERROR;
            }

            // Reached after both normal completion and a caught exception, so the lock taken in
            // the constructor is released on both paths.
            ReleaseDocumentLocks();

            monitor.Done();

            return result;
        }

        #endregion
    }

    #region Subclasses

    /// <summary>
    /// Base for the two ways of copying one source plane into the target; holds the shared
    /// rectangles, index offsets, channel list and monitor. initProgressMonitor must be called
    /// before exportPlane, since it sets the totals used in task texts and starts the monitor's
    /// task.
    /// </summary>
    internal abstract class PlaneExporter
    {
        protected IImage5D m_srcScope;
        protected IImage5D m_dstScope;
        protected Rectangle m_srcRect;
        protected Rectangle m_dstRect;
        /// <summary>
        /// The offsets are subtracted from source indices to get target indices.
        /// </summary>
        protected ulong m_tickOffset;
        protected ulong m_planeOffset;
        protected ulong m_ticksToExport;
        protected ulong m_planesToExport;
        protected int[] m_channelSet;
        protected IProgressMonitor m_monitor;
        protected Document m_targetDoc;

        public abstract bool exportPlane(ulong tick, ulong plane);
        public abstract void initProgressMonitor(ulong ticks, ulong planes);
        public virtual void tickChanged(ulong tick)
        {
        }

        protected PlaneExporter(Document targetDoc, IImage5D srcScope, IImage5D dstScope, ulong tickOffset, ulong planeOffset, Rectangle srcRect, Rectangle dstRect, int[] channelSet, IProgressMonitor monitor)
        {
            m_targetDoc = targetDoc;
            m_srcScope = srcScope;
            m_dstScope = dstScope;
            m_srcRect = srcRect;
            m_dstRect = dstRect;
            m_tickOffset = tickOffset;
            m_planeOffset = planeOffset;
            m_channelSet = channelSet;
            m_monitor = monitor;
        }

        /// <summary>
        /// Checks the upper limits of tick, plane and channel against the source; the plane limit
        /// is queried per tick through GetSizeZ, and negative indices are not tested.
        /// </summary>
        protected bool checkDataAvailable(int tick, int plane, int channel)
        {
            if (m_srcScope == null)
                return false;

            int max_t = m_srcScope.Bounds.SizeT - 1;
            int max_z = m_srcScope.GetSizeZ(tick) - 1;
            int max_ch = m_srcScope.Bounds.SizeC - 1;

            if (max_t < tick) return false;
            if (max_z < plane) return false;
            if (max_ch < channel) return false;

            return true;
        }

        /// <summary>
        /// With a tick offset of 5, source tick 7 maps to target tick 2; a tick below the offset
        /// wraps to a huge ulong, which the Int32.MaxValue checks in
        /// MultiResolutionPlaneExporter.exportPlane reject.
        /// </summary>
        protected ulong getTargetTick(ulong tick)
        {
            return tick - m_tickOffset;
        }
    }

    /// <summary>
    /// Writes a multi-resolution target one tile at a time: for each tile it reads every exported
    /// channel and passes all channel buffers to WriteTile together.
    /// </summary>
    internal class MultiResolutionPlaneExporter : PlaneExporter
    {
        /// <summary>
        /// One buffer per target channel; each starts null and checkBuffers allocates it on first
        /// use.
        /// </summary>
        List<ImageBuffer> m_tileBuffers;
        ImageBuffer m_rgbBuffer;
        /// <summary>
        /// Pixel count the current buffers were allocated for; 0 means nothing has been allocated
        /// yet.
        /// </summary>
        long m_tilePixelNumber;
        MultiResolutionImageSet m_mrScope;


        bool m_useRgb;

        public MultiResolutionPlaneExporter(
            Document targetDoc,
            IImage5D srcScope, IImage5D dstScope,
            ulong tickOffset, ulong planeOffset,
            Rectangle srcRect, Rectangle dstRect,
            int[] channelSet,
            IProgressMonitor monitor)
            : base(targetDoc, srcScope, dstScope, tickOffset, planeOffset, srcRect, dstRect, channelSet, monitor)
        {
            m_tilePixelNumber = 0;
            int channels = dstScope.Bounds.SizeC;
            m_tileBuffers = new List<ImageBuffer>(channels);
            for (int c = 0; c < channels; c++)
                m_tileBuffers.Add(null);

            m_mrScope = MultiResolutionImageSet.FromScope(dstScope.TryGetScope());
            // The RGB path is taken when an 8-bit target receives a source of another pixel type,
            // which is the case StackExporter sets up for JPEG; the source is then read as ARGB
            // and split into three channels.
            m_useRgb = m_dstScope.PixelType == PixelType.UInt8 && m_srcScope.PixelType != PixelType.UInt8;
        }

        public override void initProgressMonitor(ulong ticks, ulong planes)
        {
            m_planesToExport = planes;
            m_ticksToExport = ticks;
            int totalWorkunits = 0;
            // Work units are the tile count summed over every tick and plane of the target;
            // exportPlane reports one unit per tile written.
            for (int tick = 0, tickend = m_dstScope.Bounds.SizeT; tick < tickend; tick++)
            {
                for (int plane = 0, planeend = m_dstScope.GetSizeZ(tick); plane < planeend; plane++)
                {
                    Size tileSet = m_mrScope.GetTileCount(plane, tick);
                    totalWorkunits += tileSet.Width * tileSet.Height;
                }
            }

            m_monitor.BeginTask("SIS export", totalWorkunits);
        }

        unsafe public override bool exportPlane(ulong tick, ulong plane)
        {
            // Copies the tiles of one plane. Tile sizes come from the target's tile grid, and the
            // source offset starts at the exported region's corner, moving by each tile's width
            // along a row and by the row's height between rows.
            m_monitor.Task = $"Stack export time point {tick + 1}/{m_ticksToExport} plane {plane + 1}/{m_planesToExport}";

            // Indices must fit in int, because the reader and writer calls take int arguments.
            if (tick > Int32.MaxValue)
                throw new Exception("Tick param too large.");
            if (plane > Int32.MaxValue)
                throw new Exception("Plane index too large.");

            var dstScope = m_dstScope;
            var srcScope = m_srcScope;

            ulong outputTick = getTargetTick(tick);
            // Same mapping as getTargetTick, for planes: the source plane minus the region's first
            // plane.
            ulong outputPlane = plane - m_planeOffset;
            if (outputTick > Int32.MaxValue)
                throw new Exception("Target tick too large.");
            if (outputPlane > Int32.MaxValue)
                throw new Exception("Target plane index too large.");
            int t = (int)outputTick;
            int z = (int)outputPlane;

            Size tilesPerDim = m_mrScope.GetTileCount(z, t);
            int tileCountX = tilesPerDim.Width;
            int tileCountY = tilesPerDim.Height;

            // BeginWrite is paired with EndWrite in the finally, which also fires one modified
            // event for the whole plane, even after cancellation or an exception.
            m_mrScope.BeginWrite();
            try
            {
                int globalTileTop = m_srcRect.Y;
                int targetImageTop = dstScope.GetPlaneRectangle(t, z).Y;
                IPixelReaderRGB rgbReader = PixelAccessor.GetRGB(srcScope);
                IPixelReader2D reader = PixelAccessor.Get2D(srcScope);
                for (int tileY = 0; tileY < tileCountY; tileY++)
                {
                    int globalTileLeft = m_srcRect.X;
                    int targetImageLeft = dstScope.GetPlaneRectangle(t, z).X;
                    for (int tileX = 0; tileX < tileCountX; tileX++)
                    {
                        // Cancellation returns false; the finally still ends the write.
                        if (m_monitor.IsCanceled)
                            return false;

                        Size tileSize = m_mrScope.GetTileSize(z, t, tileX, tileY);
                        var currentSourceRegion = new Rectangle(globalTileLeft, globalTileTop, tileSize.Width, tileSize.Height);

                        // Get read buffers
                        checkBuffers(tileSize.Width, tileSize.Height);

                        if (m_useRgb)
                        {
                            // The RGB buffer holds 4 bytes per pixel, as the loop below assumes.
                            byte* pred = (byte*)m_rgbBuffer.DataPtr.ToPointer();
                            var bytes = new Span<byte>(pred, (int)m_rgbBuffer.BufferSize);

                            // Reads use the original source tick and plane, while the tile write
                            // below uses the shifted t and z.
                            if (!rgbReader.ReadRGB(m_dstRect, currentSourceRegion, bytes, (int)tick, (int)plane, RgbMode.ARGB, Interpolation.Nearest, 1f, m_channelSet))
                            {
                                throw new Exception("Can not read RGB data frame " + tick.ToString() + " plane " + plane.ToString());
                            }

                            // De-interleave and write to grayscale data channels
                            byte* end = pred + tileSize.Width * tileSize.Height * 4;
                            // Per pixel, byte 0 goes to buffer 2, byte 1 to buffer 1, byte 2 to
                            // buffer 0, and byte 3 is dropped; this needs at least three target
                            // channels.
                            byte* red = (byte*)m_tileBuffers[0].DataPtr.ToPointer();
                            byte* green = (byte*)m_tileBuffers[1].DataPtr.ToPointer();
                            byte* blue = (byte*)m_tileBuffers[2].DataPtr.ToPointer();
                            while (pred < end)
                            {
                                *blue++ = *pred++;
                                *green++ = *pred++;
                                *red++ = *pred++;
                                pred++;
                            }
                        }
                        else
                        {
                            // bufidx advances only for channels present in the source, so
                            // available channels fill buffers 0, 1, 2 and so on in order, and a
                            // skipped channel leaves no gap.
                            int bufidx = 0;
                            foreach (int channel in m_channelSet)
                            {
                                if (checkDataAvailable((int)tick, (int)plane, channel))
                                {
                                    if (!reader.Read64(m_dstRect, currentSourceRegion, m_tileBuffers[bufidx].DataPtr, m_tileBuffers[bufidx].BufferSize, (int)tick, (int)plane, channel, Interpolation.Nearest))
                                    {
                                        throw new Exception("Can not read channel data frame " + tick.ToString() + " plane " + plane.ToString() + " channel " + channel.ToString());
                                    }
                                    bufidx++;
                                }
                            }
                        }

                        // Write tile data
                        try
                        {
                            m_mrScope.WriteTile(z, t, tileX, tileY, m_tileBuffers);
                        }
                        catch (Exception e)
                        {
                            throw new Exception("Can not write data frame " + t + " plane " + z, e);
                        }

                        // The modified region uses target plane coordinates, which advance in step
                        // with the source offsets.
                        var writtenRegion = new Rectangle(targetImageLeft, targetImageTop, tileSize.Width, tileSize.Height);
                        m_targetDoc.fireRegionModified(m_dstScope, t, z, writtenRegion);

                        m_monitor.Worked();
                        globalTileLeft += tileSize.Width;
                        targetImageLeft += tileSize.Width;
                    }
                    // Each row's height is taken from that row's first tile.
                    globalTileTop += m_mrScope.GetTileSize(z, t, 0, tileY).Height;
                    targetImageTop += m_mrScope.GetTileSize(z, t, 0, tileY).Height;
                }
            }
            finally
            {
                m_mrScope.EndWrite();
                var fullPlaneRegion = m_dstScope.GetPlaneRectangle(t, z);
                m_targetDoc.fireRegionModified(m_dstScope, t, z, fullPlaneRegion);
            }

            return true;
        }


        /// <summary>
        /// Reallocates only when a tile has more pixels than any earlier one; every buffer is then
        /// reset to that tile's width and height, and a later smaller tile keeps the dimensions set
        /// before.
        /// </summary>
        void checkBuffers(int tileWidth, int tileHeight)
        {
            long tileSize = tileWidth * tileHeight;
            if (m_tilePixelNumber < tileSize)
            {
                if (m_useRgb)
                {
                    if (m_rgbBuffer == null)
                        m_rgbBuffer = ImageBuffer.CreateNative(PixelType.UInt8, (int)tileSize, 4);
                    m_rgbBuffer.Reset(m_rgbBuffer.PixelType, (int)tileSize, 4, 1, 1);
                    m_rgbBuffer.Allocate();
                }

                for (int c = 0; c < m_tileBuffers.Count; c++)
                {
                    if (m_tileBuffers[c] == null)
                    {
                        // Channel buffers are 8-bit on the RGB path and of the source pixel type
                        // otherwise.
                        m_tileBuffers[c] = ImageBuffer.CreateNative(m_useRgb ? PixelType.UInt8 : m_srcScope.PixelType, tileWidth, tileHeight);
                    }
                    m_tileBuffers[c].Reset(m_tileBuffers[c].PixelType, tileWidth, tileHeight, 1, 1);
                    m_tileBuffers[c].Allocate();
                }

                m_tilePixelNumber = tileSize;
            }
        }

    }

    /// <summary>
    /// Copies a plane channel by channel in EXPORT_TILE_SIZE squares; each block is written to the
    /// target at the same rectangle it was read from.
    /// </summary>
    internal class SingleResolutionPlaneExporter : PlaneExporter
    {
        ulong stepsX;
        ulong stepsY;
        ImageBuffer bufferin;

        public SingleResolutionPlaneExporter(
            Document targetDoc,
            IImage5D srcScope, IImage5D dstScope,
            ulong tickOffset, ulong planeOffset,
            Rectangle srcRect, Rectangle dstRect,
            int[] channelSet,
            IProgressMonitor monitor)
            : base(targetDoc, srcScope, dstScope, tickOffset, planeOffset, srcRect, dstRect, channelSet, monitor)
        {
            // Block counts round up: a width of 2500 gives 3 steps of 1024, with the last one
            // covering 452 pixels after clipping.
            stepsX = (ulong)Math.Ceiling((double)srcRect.Width / StackExporterJob.EXPORT_TILE_SIZE);
            stepsY = (ulong)Math.Ceiling((double)srcRect.Height / StackExporterJob.EXPORT_TILE_SIZE);

            // One square buffer of the source pixel type is reused for every block, channel and
            // plane.
            bufferin = ImageBuffer.CreateNative(srcScope.PixelType, StackExporterJob.EXPORT_TILE_SIZE, StackExporterJob.EXPORT_TILE_SIZE, 1, 1);
            bufferin.Allocate();
        }

        public override void initProgressMonitor(ulong ticks, ulong planes)
        {
            m_planesToExport = planes;
            m_ticksToExport = ticks;

            // Work units are channels times planes times ticks times blocks per plane, using the
            // target's channel count.
            m_monitor.BeginTask("SIS export", (ulong)m_dstScope.Bounds.SizeC * planes * ticks * stepsX * stepsY);
        }


        public override bool exportPlane(ulong tick, ulong plane)
        {
            if (tick > Int32.MaxValue)
                throw new Exception("Tick param too large.");

            if (plane > Int32.MaxValue)
                throw new Exception("Plane index too large.");

            int channelCountTotal = m_channelSet.Length;

            // targetChannel advances only for source channels that exist, so target channels are
            // filled densely in channel-set order.
            int targetChannel = 0;
            var reader = PixelAccessor.Get2D(m_srcScope);
            var targetWriter = PixelAccessor.GetWriter2D(m_dstScope);

            foreach (int srcChannel in m_channelSet)
            {
                if (checkDataAvailable((int)tick, (int)plane, srcChannel))
                {
                    m_monitor.Task = $"Stack export time point {tick + 1}/{m_ticksToExport} plane {plane + 1}/{m_planesToExport} channel {srcChannel + 1}/{channelCountTotal}";

                    for (ulong stepY = 0; stepY < stepsY; stepY++)
                    {
                        for (ulong stepX = 0; stepX < stepsX; stepX++)
                        {
                            if (m_monitor.IsCanceled)
                                return false;

                            // The block is clipped to the export region, so edge blocks are
                            // smaller than the buffer: for a region spanning x 0 to 2499, the
                            // third block covers x 2048 to 2499.
                            Rectangle source = Rectangle.Intersect(new(m_srcRect.X + (int)stepX * StackExporterJob.EXPORT_TILE_SIZE,
                                                                       m_srcRect.Y + (int)stepY * StackExporterJob.EXPORT_TILE_SIZE,
                                                                       bufferin.Width,
                                                                       bufferin.Height),
                                                                   m_srcRect);

                            if (!reader.Read64(m_dstRect, source, bufferin.DataPtr, bufferin.BufferSize, (int)tick, (int)plane, srcChannel, calnera.ImageAbstraction.Interpolation.Nearest))
                                throw new Exception("Can not read channel data frame " + tick.ToString() + " plane " + plane.ToString() + " channel " + srcChannel.ToString());

                            ulong targetTick = getTargetTick(tick);
                            ulong targetPlane = plane - m_planeOffset;
                            // Tick and plane are shifted by the offsets, while the rectangle keeps
                            // the source coordinates it was read with.
                            if (targetWriter.Write64(
                                source,
                                bufferin.DataPtr,
                                bufferin.BufferSize,
                                (int)targetTick,
                                (int)targetPlane,
                                targetChannel))
                            {
                                m_targetDoc.fireRegionModified(m_dstScope, (int)targetTick, (int)targetPlane, source);
                            }
                            else
                            {
                                throw new Exception("Can not write channel data frame " + targetTick.ToString() + " plane " + targetPlane.ToString() + " channel " + targetChannel.ToString());
                            }

                            // One unit per block, matching the total set in initProgressMonitor
                            // when every channel is available.
                            m_monitor.Worked();
                        }
                    }

                    targetChannel++;
                }
            }

            return true;
        }
    }

    #endregion
}
