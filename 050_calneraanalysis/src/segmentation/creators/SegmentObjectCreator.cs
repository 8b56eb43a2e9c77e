/*
 * Converts a buffer of voxel labels into one region mask per label. It can then fill holes in the
 * masks, rescale them into the output storage's geometry and wrap each one as a storage object
 * with one geometry per plane. Process scans label rows in parallel and turns runs of equal labels
 * into scanline items. All tasks add these items to a shared builder for each label. CloseHoles
 * and Finalize then work on the resulting mask list. Finalize calls ScaleToOutput only when the
 * input and output cropped bounds differ. RequiredWorkAmount reports the cost of extraction, hole
 * filling and transformation for progress planning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using calnera.analysis.core;
using calnera.analysis.imageProcessing.utils;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.processing.data;
using calnera.objectstore;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;



namespace calnera.analysis.segmentation.creators
{
    public class SegmentObjectCreator : ObjectCreator
    {
        #region Configuration
        /// <summary>
        /// Flag to include/ignore empty masks.
        /// </summary>
        public bool MaintainEmptyMasks = false;

        /// <summary>
        /// True to use nearest neighbor zoom, false for interpolation based zoom.
        /// </summary>
        public bool UseNearestNeighborZoom { get; set; }

        #endregion

        #region Helper
        /// <summary>
        /// Step -1 sums steps 0 to 2, and any other step outside 0 to 2 costs nothing. With
        /// AllowHoles set, hole filling adds nothing, so the combined total drops from three to two
        /// times RegionMaskWorkingComplexity.
        /// </summary>
        public override double RequiredWorkAmount(Extent extent, int step)
        {
            switch (step)
            {
                case -1: //all operations combined
                    return RequiredWorkAmount(extent, 0) + RequiredWorkAmount(extent, 1) + RequiredWorkAmount(extent, 2);
                case 0:
                    return RegionMaskWorkingComplexity; // Label -> RegionMask (ExtractObjects*)
                case 1:
                    if (AllowHoles)
                        return 0;
                    return RegionMaskWorkingComplexity; // Fill Holes per ZList item
                case 2:
                    return RegionMaskWorkingComplexity; // Transformation to StorageObject
            }
            return 0;
        }
        #endregion
        #region Process
        /// <summary>
        /// Label value 0 is background and value k belongs to masks[k - 1], so LabelCount sets the
        /// number of masks. Each label's builder receives scanline items from several loop
        /// iterations at once. Masks are assembled only after all scanning has finished.
        /// </summary>
        public override calnera.analysis.core.OperationResult Process(ObjectCreatorRequest request, IProgressMonitor monitor)
        {
            // With no labels there is nothing to scan, but the request still gets an empty,
            // non-null object list.
            if (request.LabelCount == 0)
            {
                request.Objects = new List<RegionMask3D>();
                monitor.Done();
                return OperationResult.Ok();
            }
            try
            {
                monitor.BeginTask("Extracting objects", request.Region.Depth * request.Region.Height);
                var options = CurrentParallelOptions(monitor.Token);

                var masks = new RegionMask3DBuilderConcurrent[request.LabelCount];
                // A single plane is split by rows so the parallel loop has enough work items. A
                // volume is split by planes, with each task scanning a whole plane.
                if (request.Region.Depth == 1)
                {
                    for (var i = 0; i < request.LabelCount; i++)
                        masks[i] = new RegionMask3DBuilderConcurrent(true);
                    Parallel.For(0, request.Region.Height, options, y => ExtractObjectsLinewise(y, request, masks, monitor));

                    // On cancel, request.Objects is left untouched.
                    if (monitor.IsCanceled)
                        return OperationResult.Canceled();
                }
                else
                {
                    for (var i = 0; i < request.LabelCount; i++)
                        masks[i] = new RegionMask3DBuilderConcurrent(false);
                    Parallel.For(0, request.Region.Depth, options, z => ExtractObjectsPlanewise(z, request, masks, monitor));

                    if (monitor.IsCanceled)
                        return OperationResult.Canceled();
                }

                var regionMasks = new RegionMask3D[request.LabelCount];
                // The builders are independent, so each is converted in parallel into its own
                // slot, keeping label order.
                Parallel.For(0, masks.Length, options, index => regionMasks[index] = masks[index].GetRegionMask3D());

                if (MaintainEmptyMasks)
                    request.Objects = regionMasks.ToList();
                else
                    request.Objects = regionMasks.Where(mask => !mask.IsEmpty).ToList();

                monitor.Done();
                return OperationResult.Ok();
            }
            catch (OperationCanceledException)
            {
                return OperationResult.Canceled();
            }
        }

        /// <summary>
        /// Scans one row of a single-plane label buffer. It emits one inclusive [X1, X2] scanline
        /// item per run of equal non-zero labels, in absolute coordinates shifted by the region's
        /// Left, Top and Front. Example with Left = 10 and labels 0, 2, 2, 1: the run for label 2
        /// becomes [11, 12] in masks[1]. Label 1 then starts at 13 and is flushed after the loop as
        /// [13, 13] in masks[0].
        /// </summary>
        protected void ExtractObjectsLinewise(
            int y,
            ObjectCreatorRequest request,
            RegionMask3DBuilderConcurrent[] masks,
            IProgressMonitor monitor)
        {
            // Labels are stored row after row with Region.Width entries per row. Only one plane
            // exists here, so no plane offset is added.
            int offset = y * request.Region.Width;
            int maxIndex = masks.Length - 1;
            long prevIndex = -1;
            int x1 = 0, x2 = 0;
            int z = request.Region.Front;
            int Y = y + request.Region.Top;
            int X = request.Region.Left;

            for (int i = 0; i < request.Region.Width; i++)
            {
                // Subtracting one maps background 0 to -1, which never starts or extends a run.
                long index = (long)request.Labels[offset++] - 1;
                if (prevIndex >= 0)
                {
                    if (index == prevIndex)
                        //active pixel block, extend width
                        x2 = X;
                    else if (prevIndex <= maxIndex)
                        //active pixel block ended, store it
                        masks[prevIndex].AddScanlineItem(Y, z, new ScanlineItem
                        {
                            X1 = x1,
                            X2 = x2
                        });
                }
                // A label that changes directly from one non-zero value to another closes the old
                // run above and opens a new one here.
                if (index >= 0)
                    //active pixel found
                    if (index != prevIndex)
                    {
                        //start new active pixel block
                        x1 = X;
                        x2 = X;
                    }
                X++;
                prevIndex = index;
            }
            // A run that reaches the last column has no following pixel to close it, so it is
            // flushed here.
            if (prevIndex >= 0 && prevIndex <= maxIndex)
                masks[prevIndex].AddScanlineItem(Y, z, new ScanlineItem
                {
                    X1 = x1,
                    X2 = x2
                });
        }

        /// <summary>
        /// Performs the same run extraction for one whole plane z of a volume. The plane's labels
        /// start at z * Height * Width, and the stored Z is shifted by Front.
        /// </summary>
        protected void ExtractObjectsPlanewise(
            int z,
            ObjectCreatorRequest request,
            RegionMask3DBuilderConcurrent[] masks,
            IProgressMonitor monitor)
        {
            // Labels above masks.Length are still scanned but never stored. The linewise version
            // applies the same guard.
            int maxIndex = masks.Length - 1;
            int offset = z * request.Region.Height * request.Region.Width;
            long prevIndex;
            int x1 = 0, x2 = 0, x, y;
            int Z = z + request.Region.Front;
            int X;

            for (y = 0; y < request.Region.Height; y++)
            {
                int Y = y + request.Region.Top;
                // Resetting per row stops a run from continuing across the row boundary into the
                // next row's first pixel.
                prevIndex = -1;
                X = request.Region.Left;
                for (x = 0; x < request.Region.Width; x++)
                {
                    long index = request.Labels[offset++] - 1;
                    if (prevIndex >= 0)
                    {
                        if (index == prevIndex)
                            //active pixel block, extend width
                            x2 = X;
                        else if (prevIndex <= maxIndex)
                            //active pixel block ended, store it
                            masks[prevIndex].AddScanlineItem(Y, Z, new ScanlineItem
                            {
                                X1 = x1,
                                X2 = x2
                            });
                    }
                    if (index >= 0)
                        //active pixel found
                        if (index != prevIndex)
                        {
                            //start new active pixel block
                            x1 = X;
                            x2 = X;
                        }
                    X++;
                    prevIndex = index;
                }
                if (prevIndex >= 0 && prevIndex <= maxIndex)
                    masks[prevIndex].AddScanlineItem(Y, Z, new ScanlineItem
                    {
                        X1 = x1,
                        X2 = x2
                    });
                // Cancellation is checked once per row and leaves the plane partly scanned.
                // Process then reports Canceled.
                if (monitor.IsCanceled)
                    return;
            }
        }

        /// <summary>
        /// With AllowHoles set, the input list instance itself is returned. Otherwise each mask's
        /// inclusions are filled in parallel into a new mask at the same index, so the output order
        /// matches the input order.
        /// </summary>
        public override OperationResult CloseHoles(List<RegionMask3D> inputMasks, out List<RegionMask3D> outputMasks, IProgressMonitor monitor)
        {
            monitor.BeginTask("Closing objects", inputMasks.Count);
            if (AllowHoles)
            {
                outputMasks = inputMasks;
                monitor.Done();
                return OperationResult.Ok();
            }

            outputMasks = new List<RegionMask3D>();
            try
            {
                var regionMasks = new RegionMask3D[inputMasks.Count];
                Parallel.For(0, inputMasks.Count, CurrentParallelOptions(monitor.Token),
                    (index, loopstate) =>
                    {
                        regionMasks[index] = RegionMaskOperations3D.FillInclusions(inputMasks[index], true, monitor.Token);
                        // FillInclusions produces a new mask, so the Tag is copied across to keep
                        // the mask's association.
                        regionMasks[index].Tag = inputMasks[index].Tag;
                        if (monitor.IsCanceled)
                            loopstate.Stop();
                    });

                // A canceled run leaves outputMasks as the empty list created above, not null.
                if (monitor.IsCanceled)
                    return OperationResult.Canceled();

                monitor.Done();
                outputMasks = regionMasks.ToList();
                return OperationResult.Ok();

            }
            catch (OperationCanceledException)
            {
                return OperationResult.Canceled();
            }
        }

        /// <summary>
        /// Rescales each mask with a zoom factor per axis, passing the cropped-bound origins of
        /// both extents as source and target offsets. The output list keeps the input order.
        /// </summary>
        protected OperationResult ScaleToOutput(Extent inputExtent, Extent outputExtent, List<RegionMask3D> inputMasks, out List<RegionMask3D> outputMasks, IProgressMonitor monitor)
        {
            // Stays null when scaling is canceled.
            outputMasks = null;
            try
            {
                monitor.BeginTask("Scaling objects", 1);
                var sourceOffset = new Point3D(
                    inputExtent.CroppedBounds.X1,
                    inputExtent.CroppedBounds.Y1,
                    inputExtent.CroppedBounds.Z1);
                var targetOffset = new Point3D(
                    outputExtent.CroppedBounds.X1,
                    outputExtent.CroppedBounds.Y1,
                    outputExtent.CroppedBounds.Z1);

                // Zoom is the ratio of complete, not cropped, sizes per axis. For example, an
                // input 512 wide and an output 1024 wide give an X zoom of 2.0, and equal sizes
                // give 1.0.
                var zoom = new core.Point3DF(
                    (double)outputExtent.CompleteBounds.SizeX / (double)inputExtent.CompleteBounds.SizeX,
                    (double)outputExtent.CompleteBounds.SizeY / (double)inputExtent.CompleteBounds.SizeY,
                    (double)outputExtent.CompleteBounds.SizeZ / (double)inputExtent.CompleteBounds.SizeZ);

                var masks = new RegionMask3D[inputMasks.Count];

                Parallel.For(0, inputMasks.Count, CurrentParallelOptions(monitor.Token),
                    (index, loopstate) =>
                    {
                        if (UseNearestNeighborZoom)
                            masks[index] = RegionMaskOperations3D.NearestNeighborZoom(inputMasks[index],
                                sourceOffset.X, sourceOffset.Y, sourceOffset.Z,
                                targetOffset.X, targetOffset.Y, targetOffset.Z,
                                zoom.X, zoom.Y, zoom.Z);
                        else
                            masks[index] = RegionMaskOperations3D.Zoom(inputMasks[index],
                                sourceOffset.X, sourceOffset.Y, sourceOffset.Z,
                                targetOffset.X, targetOffset.Y, targetOffset.Z,
                                zoom.X, zoom.Y, zoom.Z);
                        if (monitor.IsCanceled)
                            loopstate.Stop();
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
        /// Turns masks into storage objects, first rescaling them when the input and output cropped
        /// bounds differ. The frame is shifted onto the output time axis: with input T1 = 2, output
        /// T1 = 5 and frame 3, the objects get frame 6.
        /// </summary>
        public override calnera.analysis.core.OperationResult Finalize(SegmentationInput request, int frame, List<RegionMask3D> masks, out List<StorageObject> objects, IProgressMonitor monitor)
        {
            objects = null;
            try
            {
                if (request.InputVoxelStorage.Extent.CroppedBounds != request.OutputObjectStorage.Extent.CroppedBounds)
                {
                    // Two progress units are used here: one goes to the sub-monitor handed to
                    // ScaleToOutput, the other to the object transformation.
                    monitor.BeginTask("Creating objects", 2);
                    List<RegionMask3D> outputMasks;
                    ScaleToOutput(request.InputVoxelStorage.Extent, request.OutputObjectStorage.Extent, masks, out outputMasks, new SubProgressMonitor(monitor, 1));
                    masks = outputMasks;
                    frame += request.OutputObjectStorage.Extent.CroppedBounds.T1 - request.InputVoxelStorage.Extent.CroppedBounds.T1;
                    if (monitor.IsCanceled)
                        return OperationResult.Canceled();
                }
                else
                    monitor.BeginTask("Creating objects", 1);

                // Each object is written to its mask's slot, so the object list keeps the mask
                // order.
                var objectArray = new StorageObject[masks.Count];
                Parallel.For(0, masks.Count, CurrentParallelOptions(monitor.Token),
                    (index, loopstate) =>
                    {
                        objectArray[index] = TransformToObject(request, masks[index], frame);
                        if (monitor.IsCanceled)
                            loopstate.Stop();
                    });
                if (monitor.IsCanceled)
                    return OperationResult.Canceled();

                objects = objectArray.ToList();
                monitor.Done();
                return OperationResult.Ok();
            }
            catch (OperationCanceledException)
            {
                return OperationResult.Canceled();
            }
        }
        #endregion
        /// <summary>
        /// Builds one SegmentObject holding a RegionMaskGeometry for each non-empty plane between
        /// Z1 and Z2. Empty planes inside that range are skipped, so the geometry count can fall
        /// below SizeZ. The object covers exactly one time point, the given frame. Subclasses can
        /// override this to produce a different object type.
        /// </summary>
        protected virtual StorageObject TransformToObject(SegmentationInput request, RegionMask3D mask, int frame)
        {
            var result = new SegmentObject();
            result.Geometries = new List<calnera.objectstore.geometry.Geometry>(mask.SizeZ);
            for (var z = mask.Z1; z <= mask.Z2; z++)
            {
                var rm = mask.GetRegionMask(z);
                if (!rm.IsEmpty)
                    result.Geometries.Add(new RegionMaskGeometry(rm, z));
            }
            result.Bounds.T1 = frame;
            result.Bounds.T2 = frame;
            return result;
        }

    }
}
