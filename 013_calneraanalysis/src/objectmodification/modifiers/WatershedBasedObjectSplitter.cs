/*
 * Splits segment objects into parts with a watershed segmentation filter that is looked up in
 * ProcessingRegistry. Initialize builds that filter and must come before Modify, and BeginFrame
 * sets the time index given to later objects. Modify draws each segment's mask into a byte buffer,
 * labels it, turns the labels back into masks and hands every part to the publisher. Masks too
 * large for the memory budget are scaled down first; their parts are then scaled back, clipped to
 * the original mask and split into connected components. Finish releases the filter and its thread
 * limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using calnera.analysis.core;
using calnera.analysis.objectmodification.publishers;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.execution;
using calnera.processing.settings;
using calnera.analysis.utils;

namespace calnera.analysis.objectmodification.modifiers
{
    public class WatershedBasedObjectSplitter : ObjectModifier
    {
        /// <summary>
        /// Base value passed to SplitSensitivityConverter for every conversion between sensitivity
        /// and level.
        /// </summary>
        internal const double SensitivityConversionBase = 1000000;

        /// <summary>
        /// Only the level is stored; SplitSensitivity is converted from it on every read.
        /// </summary>
        private double m_level;

        public double SplitSensitivity
        {
            get
            {
                return SplitSensitivityConverter.ToSplitSensitivity(m_level, SensitivityConversionBase);
            }
            set
            {
                // The level is read only in Initialize, so a change after Initialize does not
                // reach the filter that already exists.
                if (SplitSensitivity != value)
                {
                    var level = SplitSensitivityConverter.ToLevel(value, SensitivityConversionBase);
                    m_level = level;
                }
            }
        }

        internal double Level
        {
            get { return m_level; }
            set
            {
                if (m_level != value)
                {
                    m_level = value;
                }
            }
        }

        public WatershedBasedObjectSplitter()
        {
            // The default split sensitivity is 0.9.
            m_level = SplitSensitivityConverter.ToLevel(0.9, SensitivityConversionBase);
        }

        private PixelSize m_pixelSize;
        private ObjectPublisher m_publisher;
        private CancellationToken m_cancellationToken;
        private int m_frame;

        private ProcessingObjectDescriptor m_processorHandler;
        private ThreadLimit m_processorThreadLimit = ThreadLimit.None;
        private ImageToLabelFilter m_processor;

        #region ObjectModifier ###############################################################

        public bool CanRunMultiThreaded
        {
            get { return true; }
        }

        public int AllowedNumberOfThreads
        {
            // Besides limiting threads, this count of 8 also divides the available memory when
            // Modify sizes chunks.
            get { return 8; }
        }

        /// <summary>
        /// Throws if the watershed filter is not registered or is not an ImageToLabelFilter. The
        /// thread limit is kept so that Finish can release it.
        /// </summary>
        public void Initialize(Extent extent, bool is3DPreview, bool runsIn2D, int internalThreadCount, ObjectPublisher publisher, CancellationToken token)
        {
            m_pixelSize = extent.PixelSize;
            m_publisher = publisher;
            m_cancellationToken = token;

            m_processorHandler = ProcessingRegistry.Registry().GetProcessingObjectDescriptor(ImageSegmentationIdentifiers.SimpleWatershedSegmentationFilterID);
            if (m_processorHandler == null)
            {
                throw new Exception("Necessary processor could not be loaded");
            }

            m_processorThreadLimit = m_processorHandler.LimitNumberOfThreads(internalThreadCount);
            // MaximumDistance is 10000 times the smallest pixel edge (X or Y in 2D, all axes in
            // 3D). Threshold 128 lies between the 0 background and the 255 that Modify writes
            // inside the mask.
            var settings = new SimpleWatershedSegmentationSettings
            {
                ObjectBased = true,
                Bright = true,
                MaximumDistance = 10000 * (runsIn2D ? Math.Min(m_pixelSize.X, m_pixelSize.Y) : m_pixelSize.Minimum),
                LimitToMaxKernelRadius = false,
                Threshold = 128.0,
                Level = m_level,
                Connectivity = ConnectivityType.Full
            };
            m_processor = m_processorHandler.CreateInstance(settings) as ImageToLabelFilter;
            if (m_processor == null)
            {
                throw new Exception("Necessary processor could not be loaded");
            }

            m_processorHandler.LimitNumberOfThreads(internalThreadCount);
            // UInt8 matches the byte buffers that Modify builds.
            m_processor.Initialize(m_pixelSize, PixelType.UInt8);
        }

        public void BeginFrame(SelectionBounds frameBounds)
        {
            // A frame without T1 is treated as frame 0.
            m_frame = frameBounds.T1 ?? 0;
        }

        /// <summary>
        /// A null segment or an empty mask is skipped without being registered. After registration,
        /// cancelling returns without publishing anything.
        /// </summary>
        public void Modify(StorageObject segment)
        {
            if (segment == null)
                return;

            var resultMask = segment.GetRegionMask();
            if (resultMask.IsEmpty)
                return;

            m_publisher.RegisterOriginalObject(segment, resultMask);

            // The count covers the full bounding box, not only the set voxels, because the buffers
            // cover the whole box.
            var count = (long) resultMask.SizeX * resultMask.SizeY * resultMask.SizeZ;
            var processingProperties = m_processor.DetermineProperties(m_pixelSize, PixelType.UInt8);
            // The chunk limit is the smaller of two values: 75% of the largest internal block
            // divided by the peak bytes per voxel, and the available memory shared among 8 threads
            // divided by the overall bytes per voxel.
            var chunkSize = (long)Math.Min(0.75 * Memory.MaxInternalBlockSize() / processingProperties.MaximumVoxelSizeDuringProcessing,
                                            Memory.AvailableMemory() / (AllowedNumberOfThreads * processingProperties.OverallVoxelSizeDuringProcessing));
            var tiling = count > chunkSize;

            var bounds3D = new GeometryBounds { X1 = resultMask.X1, X2 = resultMask.X2, Y1 = resultMask.Y1, Y2 = resultMask.Y2, Z1 = resultMask.Z1, Z2 = resultMask.Z2 };
            // Masks under 4 voxels wide in X or Y are published unchanged as one object.
            if (bounds3D.SizeX < 4 || bounds3D.SizeY < 4)
            {
                m_publisher.Publish(segment, resultMask, false, m_cancellationToken);
                return;
            }

            var originalMask = resultMask;
            var zoomX = 1.0;
            var zoomY = 1.0;
            var zoomZ = 1.0;

            if (tiling)
            {
                // Flat objects, with Z under a tenth of the smaller of X and Y, keep their Z
                // resolution. Example: 200 × 300 × 15 gives 150 < 200, so only X and Y shrink.
                if (bounds3D.SizeZ * 10 < Math.Min(bounds3D.SizeX, bounds3D.SizeY))
                {
                    // The voxel-count ratio is spread over the shrunk axes: its square root on X
                    // and Y here, its cube root on all three axes below. Example: a ratio of 0.25
                    // gives 0.5 on X and Y.
                    zoomX = zoomY = Math.Sqrt((double) chunkSize/count);
                }
                else
                {
                    // Example: a chunk limit of 1,000,000 and 8,000,000 voxels give a ratio of
                    // 0.125, whose cube root is 0.5 on each axis.
                    var zoom = Math.Pow((double) chunkSize/count, 1.0/3);
                    zoomX = zoomY = zoomZ = zoom;
                }

                resultMask = RegionMaskOperations3D.Zoom(resultMask, 0, 0, 0, 0, 0, 0, zoomX, zoomY, zoomZ);
                // The count and bounds3D are recomputed from the zoomed mask, so the buffers and
                // FillInBuffer match its new size.
                count = (long) resultMask.SizeX * resultMask.SizeY * resultMask.SizeZ;

                bounds3D.X1 = resultMask.X1;
                bounds3D.X2 = resultMask.X2;
                bounds3D.Y1 = resultMask.Y1;
                bounds3D.Y2 = resultMask.Y2;
                bounds3D.Z1 = resultMask.Z1;
                bounds3D.Z2 = resultMask.Z2;
            }

            // Pixel sizes are divided by the zoom, so physical distances stay the same. For
            // example, 1 µm pixels at zoom 0.5 become 2 µm.
            var block = new ProcessingBlock
            {
                Bounds =
                    new BlockBounds
                    {
                        X1 = resultMask.X1,
                        X2 = resultMask.X2,
                        Y1 = resultMask.Y1,
                        Y2 = resultMask.Y2,
                        Z1 = resultMask.Z1,
                        Z2 = resultMask.Z2,
                        T = m_frame,
                        PixelSizeX = m_pixelSize.X/zoomX,
                        PixelSizeY = m_pixelSize.Y/zoomY,
                        PixelSizeZ = m_pixelSize.Z/zoomZ
                    },
                Type = PixelType.UInt8,
                Buffer = new byte[count]
            };

            // The label buffer shares the image block's bounds, with one uint label per voxel.
            var labels = new LabelProcessingBlock
            {
                Bounds = block.Bounds,
                Buffer = new uint[count]
            };

            // render segment into channel
            RegionMaskOperations3D.FillInBuffer(resultMask, bounds3D, (byte[])block.Buffer, 0, (byte)255, m_cancellationToken);
            if (m_cancellationToken.IsCancellationRequested)
                return;

            // process
            long numberOfObjects;
            // numberOfObjects receives how many labels the filter produced; ExtractFromBuffer
            // expects labels 1 through that count.
            m_processor.ProcessBlock(block, labels, out numberOfObjects, new NullProgressMonitor(m_cancellationToken));
            if (m_cancellationToken.IsCancellationRequested)
                return;

            var masks = ExtractFromBuffer(labels, numberOfObjects);
            if (m_cancellationToken.IsCancellationRequested)
                return;

            // Dropping both buffers here lets their memory be reclaimed before the masks are
            // scaled back.
            block.Buffer = null;
            labels.Buffer = null;

            if (tiling)
            {
                // Each part is scaled back by the inverse zoom and clipped to the original mask.
                // It is then split into connected components, so one part can become several.
                masks = masks.SelectMany(comp => RegionMaskOperations3D.ExtractConnectedComponents(RegionMaskOperations3D.Intersection(RegionMaskOperations3D.Zoom(comp, 0, 0, 0, 0, 0, 0, 1/zoomX, 1/zoomY, 1/zoomZ), originalMask), true, m_cancellationToken)).ToArray();
            }

            // A single result keeps the segment name; several become "Name Part 1", "Name Part 2"
            // and so on.
            var part = 1;
            foreach (var mask in masks)
            {
                var geometries = new List<Geometry>();
                foreach (var item in mask.RegionMasks)
                {
                    geometries.Add(new RegionMaskGeometry(item.Value, item.Key));
                }

                var newObject = new SegmentObject
                {
                    Color = segment.Color,
                    Name = masks.Length == 1 ? segment.Name : $"{segment.Name} {"Part"} {part++}",
                    Tags = segment.Tags,
                    Geometries = geometries
                };
                newObject.UpdateBounds();
                // UpdateBounds sets the spatial bounds; the time bounds are set to the current
                // frame.
                newObject.Bounds.T1 = m_frame;
                newObject.Bounds.T2 = m_frame;

                m_publisher.Publish(newObject, mask, false, m_cancellationToken);
            }
        }

        /// <summary>
        /// Turns a label buffer into one mask per label: label 0 is background and label k goes to
        /// index k−1. Cancelling returns an empty array.
        /// </summary>
        protected RegionMask3D[] ExtractFromBuffer(LabelProcessingBlock block, long numberOfObjects)
        {
            if (numberOfObjects == 0)
                return new RegionMask3D[0];

            var masks = new RegionMask3DBuilderConcurrent[numberOfObjects];
            for (var i = 0; i < numberOfObjects; i++)
            {
                masks[i] = new RegionMask3DBuilderConcurrent(false);
            }

            for (var z = 0; z < block.Bounds.SizeZ; z++)
            {
                ExtractObjectsPlanewise(block, z, masks);
                if (m_cancellationToken.IsCancellationRequested)
                    return new RegionMask3D[0];
            }

            var result = new RegionMask3D[numberOfObjects];
            for (var i = 0; i < masks.Length; i++)
            {
                result[i] = masks[i].GetRegionMask3D();
            }

            return result;
        }

        /// <summary>
        /// Reads one z plane row by row as runs of equal labels and adds each run to the builder of
        /// its label. The buffer is laid out with X fastest, then Y, then Z.
        /// </summary>
        protected void ExtractObjectsPlanewise(LabelProcessingBlock block, int z, RegionMask3DBuilderConcurrent[] masks)
        {
            var offset = z*block.Bounds.SizeY*block.Bounds.SizeX;

            long lastLabel;
            int startX = 0;
            int lastX = 0;
            var globalZ = z + block.Bounds.Z1;
            for (var y = 0; y < block.Bounds.SizeY; y++)
            {
                var globalY = y + block.Bounds.Y1;
                lastLabel = -1;
                for (var x = 0; x < block.Bounds.SizeX; x++)
                {
                    var globalX = x + block.Bounds.X1;
                    // Casting to long before subtracting turns background 0 into −1 instead of
                    // wrapping the uint.
                    var currentLabel = (long) block.Buffer[offset++] - 1;

                    // Example: with X1 = 10, the row 0,2,2,1 gives index 1 the run 11–12 when the
                    // label changes. Index 0 gets 13–13 at the end of the row.
                    if (lastLabel >= 0)
                    {
                        if (currentLabel == lastLabel)
                        {
                            lastX = globalX;
                        }
                        else
                        {
                            masks[lastLabel].AddScanlineItem(globalY, globalZ, new ScanlineItem {X1 = startX, X2 = lastX});
                        }
                    }

                    if (currentLabel >= 0 && currentLabel != lastLabel)
                    {
                        startX = globalX;
                        lastX = globalX;
                    }

                    lastLabel = currentLabel;
                }

                // A run that is still open at the end of a row is emitted here.
                if (lastLabel >= 0)
                {
                    masks[lastLabel].AddScanlineItem(globalY, globalZ, new ScanlineItem { X1 = startX, X2 = lastX });
                }

                if (m_cancellationToken.IsCancellationRequested)
                    return;
            }
        }

        /// <summary>
        /// Nothing is kept per frame, so there is nothing to clear.
        /// </summary>
        public void FinishFrame(SelectionBounds frameBounds)
        {
        }

        public void Finish()
        {
            // Both fields are set to null after release, so a second call does nothing.
            if (m_processor != null)
            {
                m_processor.Finish();
                m_processor = null;
            }
            if (m_processorHandler != null)
            {
                m_processorHandler.ReleaseNumberOfThreadsLimit(m_processorThreadLimit);
                m_processorHandler = null;
                m_processorThreadLimit = ThreadLimit.None;
            }
        }
        #endregion ###########################################################################
    }
}
