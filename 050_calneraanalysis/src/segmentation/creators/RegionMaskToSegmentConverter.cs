/*
 * Converts region masks into segment objects for the output storage. When the input and output
 * cropped bounds differ, Transform first rescales the masks with ScaleToOutput and shifts the
 * frame index by the difference of their T1 values. It then builds one SegmentObject per mask in
 * parallel, each holding the mask's geometries and spanning that single frame. Both steps check
 * the monitor and report a canceled result on cancellation.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace calnera.analysis.segmentation.creators
{
    public class RegionMaskToSegmentConverter : BaseProcessingStep
    {
        public OperationResult Transform(SegmentationInput request, int frame, IList<RegionMask3D> masks, out IList<StorageObject> objects, IProgressMonitor monitor)
        {
            objects = null;
            try
            {
                // When the bounds differ, progress is split into two units, one for scaling and
                // one for conversion.
                if (request.InputVoxelStorage.Extent.CroppedBounds != request.OutputObjectStorage.Extent.CroppedBounds)
                {
                    monitor.BeginTask("Creating objects", 2.0);
                    ScaleToOutput(request.InputVoxelStorage.Extent, request.OutputObjectStorage.Extent, masks, out masks, new SubProgressMonitor(monitor, 1.0));
                    // Maps the frame into output time; for example input T1 3, output T1 0 and
                    // frame 5 give frame 2.
                    frame += request.OutputObjectStorage.Extent.CroppedBounds.T1 - request.InputVoxelStorage.Extent.CroppedBounds.T1;
                    if (monitor.IsCanceled)
                        return OperationResult.Canceled();
                }
                else
                    monitor.BeginTask("Creating objects", 1.0);

                // Filled by index, so the objects keep the order of the masks.
                var outputObjects = new StorageObject[masks.Count];

                Parallel.For(0, masks.Count, CurrentParallelOptions(monitor.Token), (index, loopstate) =>
                {
                    outputObjects[index] = TransformToSegment(request, masks[index], frame);
                    if (monitor.IsCanceled)
                    {
                        loopstate.Stop();
                    }
                });
                if (monitor.IsCanceled)
                    return OperationResult.Canceled();

                objects = outputObjects;
                monitor.Done();
                return OperationResult.Ok();
            }
            catch (OperationCanceledException)
            {
                return OperationResult.Canceled();
            }
        }

        protected OperationResult ScaleToOutput(Extent inputExtent, Extent outputExtent, IList<RegionMask3D> inputMasks, out IList<RegionMask3D> outputMasks, IProgressMonitor monitor)
        {
            outputMasks = null;
            try
            {
                monitor.BeginTask("Scaling objects", 1);
                var sourceOffset = new Point3D(inputExtent.CroppedBounds.X1, inputExtent.CroppedBounds.Y1, inputExtent.CroppedBounds.Z1);
                var targetOffset = new Point3D(outputExtent.CroppedBounds.X1, outputExtent.CroppedBounds.Y1, outputExtent.CroppedBounds.Z1);
                // Per-axis scale is output complete size over input complete size; for example
                // 1024 over 512 in X gives 2.0. The offsets come from the lower corners of the
                // cropped bounds.
                var zoom = new core.Point3DF(
                    (double)outputExtent.CompleteBounds.SizeX / inputExtent.CompleteBounds.SizeX,
                    (double)outputExtent.CompleteBounds.SizeY / inputExtent.CompleteBounds.SizeY,
                    (double)outputExtent.CompleteBounds.SizeZ / inputExtent.CompleteBounds.SizeZ);

                var masks = new RegionMask3D[inputMasks.Count];
                Parallel.For(0, inputMasks.Count, CurrentParallelOptions(monitor.Token), (index, loopstate) =>
                {
                    masks[index] = RegionMaskOperations3D.Zoom(inputMasks[index],
                        sourceOffset.X, sourceOffset.Y, sourceOffset.Z,
                        targetOffset.X, targetOffset.Y, targetOffset.Z,
                        zoom.X, zoom.Y, zoom.Z);
                    if (monitor.IsCanceled)
                    {
                        loopstate.Stop();
                    }
                });
                if (monitor.IsCanceled)
                    return OperationResult.Canceled();

                outputMasks = masks.ToList();
                monitor.Done();
                return OperationResult.Ok();
            }
            catch (OperationCanceledException)
            {
                return OperationResult.Canceled();
            }
        }

        /// <summary>
        /// Sets only the geometries and the time range; T1 and T2 both equal the frame, so each
        /// segment covers one frame.
        /// </summary>
        static private StorageObject TransformToSegment(SegmentationInput request, RegionMask3D mask, int frame)
        {
            var segment = new SegmentObject();
            segment.Geometries = mask.GetGeometries().ToList();
            segment.Bounds.T1 = frame;
            segment.Bounds.T2 = frame;
            return segment;
        }
    }
}
