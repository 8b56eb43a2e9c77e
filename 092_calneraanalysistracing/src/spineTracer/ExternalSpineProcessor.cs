/*
 * Extracts spines from externally supplied spine-head objects instead of a model. For each block
 * it fills trace labels and a trace mask. A loader task streams spine objects for the block into a
 * bounded queue, and a filter task drains it, keeping objects that overlap the traces less than
 * MaxOverlap and reducing each to one head point inside the block. The spine finder then traces
 * paths from those heads through the normalized intensity and trace labels. Each path is mapped
 * back to output coordinates and added to m_extractedSpines.
 */
using calnera.analysis.core;
using calnera.ImageAbstraction;
using calnera.ipl;
using calnera.objectstore;
using calnera.objectstore.edit;
using calnera.objectstore.edit.trace;
using calnera.objectstore.regionmask;
using calnera.processing.execution;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace calnera.analysis.tracing.spineTracer;

class ExternalSpineProcessor : SpineProcessorBase
{
    /// <summary>
    /// Compared with the fraction of an object's voxels that lie under traces; objects at or above
    /// it are dropped.
    /// </summary>
    protected double m_maxOverlap;

    public override ProcessingProperties ProcessingProperties { get; }

    public ExternalSpineProcessor(TraceEditSession session, SpineTracerInput input, BlockingCollection<ExtractedSpine> extractedSpines, SpineExtractionSettings settings) : base(session, input, extractedSpines, settings)
    {
        ProcessingProperties = new ProcessingProperties
        {
            Kernel = KernelSize.FromRadius(session.PixelSize, m_settings.MaxSpineLength),
            MaximumVoxelSizeDuringProcessing = 4,
            OverallVoxelSizeDuringProcessing = 16
        };
        m_maxOverlap = settings.MaxOverlap;
    }

    protected override OperationResult ProcessBlockCore(SpineExtractionBlock block)
    {
        // Progress is 0.1 for normalizing, 0.9 for filling traces, 1 after loading and filtering,
        // 2 for tracing and 1 for building results, which totals five.
        block.Monitor.BeginTask(5);

        using var normalizedIntensityImage = m_deviceWrapper.DeviceInstance.Normalize(block.IntensityImage, m_extrema.Minimum, m_extrema.Maximum);

        block.Monitor.Worked(0.1);

        using var traceLabels = new Image(m_deviceWrapper.DeviceInstance, ipl.PixelType.UShort, block.RegionWithBorder.Width, block.RegionWithBorder.Height, block.RegionWithBorder.Depth);

        var traceMonitor = new ParallelProgressMonitor(new SubProgressMonitor(block.Monitor, 0.9));
        traceMonitor.BeginTask("Filling traces", m_session.GetLoadedObjectEditSupportCount());

        RegionMask3D traceMask = new RegionMask3D();
        // Passing true makes FillTraceLabels return the trace mask, which replaces the empty mask
        // created above.
        Task.Factory.StartNew(() => FillTraceLabels(block, traceLabels, true, out traceMask, traceMonitor)).Wait();
        if (block.Monitor.IsCanceled)
        {
            return OperationResult.Canceled();
        }

        // Prepare all spineheads and keep only those that are not covered by traces
        NullProgressMonitor cancelMonitor = new NullProgressMonitor(block.Monitor);

        // A capacity of 1000 makes the loader block whenever the filter falls behind.
        var loadedObjects = new BlockingCollection<StorageObject>(1000);

        var loaderTask = Task.Factory.StartNew(() =>
        {
            var properties = new Selection();
            properties.SetTags(m_input.InputSpinesObjectTags);
            properties.SetParts(ObjectParts.Envelope);
            properties.ObjectTypes = new int[] { ObjectTypes.Segment, ObjectTypes.Marker }; // the object types the spines port takes (SpineTracer)
            // The bounds are in output coordinates and use the block without its border. Floor and
            // Ceiling widen the range to whole voxels, and it covers only the block's frame.
            properties.SetBounds(new SelectionBounds
            {
                // Take boundaries from initial block instead of extended one.
                X1 = (int)Math.Floor(block.Block.Region.Left * m_outputZoomX + m_outputOffsetX),
                X2 = (int)Math.Ceiling(block.Block.Region.Right * m_outputZoomX + m_outputOffsetX),
                Y1 = (int)Math.Floor(block.Block.Region.Top * m_outputZoomY + m_outputOffsetY),
                Y2 = (int)Math.Ceiling(block.Block.Region.Bottom * m_outputZoomY + m_outputOffsetY),
                Z1 = (int)Math.Floor(block.Block.Region.Front * m_outputZoomZ + m_outputOffsetZ),
                Z2 = (int)Math.Ceiling(block.Block.Region.Back * m_outputZoomZ + m_outputOffsetZ),
                T1 = block.Block.Frame,
                T2 = block.Block.Frame
            });

            try
            {
                m_input.InputSpinesObjectStorage.PerformActionOnObjects(cancelMonitor, properties, obj => loadedObjects.Add(obj), "Extracting Spines", 1);
            }
            finally
            {
                // CompleteAdding runs even if loading throws, so the filter loop below can end.
                loadedObjects.CompleteAdding();
            }
        });

        var spineHeads = new List<SpinePoint>();

        var filterTask = Task.Factory.StartNew(() =>
        {
            // TryTake does not wait, so this loop polls until the queue is completed and empty, or
            // until the block is canceled. Only this task adds to spineHeads.
            while (!loadedObjects.IsCompleted && !block.Monitor.IsCanceled)
            {
                StorageObject storageObject;
                if (loadedObjects.TryTake(out storageObject))
                {
                    var objectMask = storageObject.GetRegionMask();
                    var objectMaskVoxelCount = objectMask.GetVoxelCount();
                    var intersectionMask = RegionMaskOperations3D.Intersection(objectMask, traceMask);
                    var intersectionVoxelCount = intersectionMask.GetVoxelCount();
                    // For example, 30 of 100 object voxels under traces gives 0.3, which is kept
                    // when MaxOverlap is 0.5.
                    var overlap = (double)intersectionVoxelCount / objectMaskVoxelCount;
                    if (overlap < m_maxOverlap)
                    {
                        var difference = RegionMaskOperations3D.Difference(objectMask, traceMask);
                        if (!difference.IsEmpty)
                        {
                            // The spine head candidate can consist of multiple connected components. 
                            // Extract the biggest one. In principle there should only be one anyway because
                            // of the condition set wrt the input trace overlap
                            var connectedComponents = RegionMaskOperations3D.ExtractConnectedComponents(difference, true, block.Monitor.Token);
                            // The component with the most voxels becomes the head region.
                            var reducedDifference = connectedComponents.OrderByDescending(x => x.GetVoxelCount()).First();
                           
                            var spineHead = TraceEditSupport.ExtractTracePoint(reducedDifference);

                            var spinePoint = new SpinePoint();
                            // The head is mapped through the input zoom and offsets so it can be
                            // tested against the unbordered block region.
                            spinePoint.Position.X = (float)(spineHead.X * m_inputZoomX + m_inputOffsetX);
                            spinePoint.Position.Y = (float)(spineHead.Y * m_inputZoomY + m_inputOffsetY);
                            spinePoint.Position.Z = (float)(spineHead.Z * m_inputZoomZ + m_inputOffsetZ);
                            spinePoint.Radius = (float)spineHead.Radius;

                            // Only include points _within_ the region, ignore those outside
                            if (block.Block.Region.Contains(spinePoint.Position.X, spinePoint.Position.Y, spinePoint.Position.Z))
                            {
                                // Accepted heads are shifted to be local to the border region,
                                // which matches the images passed to the spine finder.
                                spinePoint.Position.X -= block.RegionWithBorder.Left;
                                spinePoint.Position.Y -= block.RegionWithBorder.Top;
                                spinePoint.Position.Z -= block.RegionWithBorder.Front;

                                spineHeads.Add(spinePoint);
                            }
                        }
                    }
                }
            }
        });

        // Waits for both tasks; an exception in either is rethrown wrapped in an
        // AggregateException.
        Task.WaitAll(new[] { loaderTask, filterTask });

        block.Monitor.Worked();

        if (block.Monitor.IsCanceled)
        {
            return OperationResult.Canceled();
        }

        // Filter spines
        if (spineHeads.Count == 0)
        {
            block.Monitor.Done();
            return OperationResult.Ok();
        }

        Spine[] spines = null;
        try
        {
            spines = m_spineFinder.Trace(normalizedIntensityImage, spineHeads.ToArray(), traceLabels,
                    new ProgressMonitorProgress(block.Monitor, 2),
                    block.Monitor.Token);
        }
        catch (OperationCanceledException)
        {
            // A cancellation raised inside Trace becomes a Canceled result.
            return OperationResult.Canceled();
        }

        // Extract spines
        var extractionMonitor = new SubProgressMonitor(block.Monitor, 1);
        extractionMonitor.BeginTask(spines.Length);

        foreach (var spine in spines)
        {
            // Each path point is shifted back by the border origin and then mapped with the output
            // zoom and offsets. For example, x 5 with Left 100, zoom 2 and offset 0 becomes 210.
            // The radius is scaled by the X zoom only. Trace label 0 gives no neuron.
            var extractedSpine = new ExtractedSpine()
            {
                SpineObject = null,
                NeuronEditSupport = spine.TraceLabel == 0 ? null : m_session.GetNeuronEditSupport(spine.TraceLabel),
                Path = spine.Path.Select(point => new TracePoint((point.Position.X + block.RegionWithBorder.Left) * m_outputZoomX + m_outputOffsetX,
                                                                    (point.Position.Y + block.RegionWithBorder.Top) * m_outputZoomY + m_outputOffsetY,
                                                                    (point.Position.Z + block.RegionWithBorder.Front) * m_outputZoomZ + m_outputOffsetZ,
                                                                    point.Radius * m_outputZoomX)).ToArray()
            };
            m_extractedSpines.Add(extractedSpine);
            extractionMonitor.Worked();
        }

        extractionMonitor.Done();
        
        block.Monitor.Done();

        return OperationResult.Ok();
    }
}
