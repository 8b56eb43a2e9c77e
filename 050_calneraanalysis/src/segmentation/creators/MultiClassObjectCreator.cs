/*
 * Turns per-pixel class maps into tagged 3D region masks, with one group of class tags per byte
 * buffer. Process checks the MultiClassLabelInformation carried in the request. For each buffer it
 * then run-length encodes every row into one concurrent mask builder per class, splits each class
 * mask into connected components and tags each component with its class. Finalize lets BaseCreator
 * build the storage objects, then adds the class name tag and colour to each object whose mask
 * carries a class tag. Hole handling and work estimates go to BaseCreator.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.regionmask;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace calnera.analysis.segmentation.creators
{
    /// <summary>
    /// Extra label data: OutputBuffers holds one byte-per-voxel class map per entry of Classes, and
    /// SourceRegion is the region those buffers cover, used to find request pixels inside them.
    /// </summary>
    public class MultiClassLabelInformation
    {
        public ImageBuffer[] OutputBuffers { get; set; }
        public ImageRegion SourceRegion { get; set; }
    }

    public class MultiClassObjectCreator : ObjectCreator
    {
        /// <summary>
        /// Decides whether connected components join diagonally in XY and across Z; Process reads
        /// it through IsFullInXY and IsFullInZ.
        /// </summary>
        public ConnectivityType Connectivity { get; set; } = ConnectivityType.Full;
        /// <summary>
        /// One array of class tags per output buffer: in buffer ic a byte value v selects
        /// Classes[ic][v - 1], and 0 means no class. Tags must be distinct across all groups
        /// because Finalize keys a dictionary by them.
        /// </summary>
        public ObjectTagIdentifier[][] Classes { get; set; }

        /// <summary>
        /// Reads and writes BaseCreator's value, so replacing BaseCreator after setting this drops
        /// the setting.
        /// </summary>
        public override bool AllowHoles
        {
            get { return BaseCreator.AllowHoles; }
            set { BaseCreator.AllowHoles = value; }
        }

        public ObjectCreator BaseCreator { get; set; } = new SegmentObjectCreator();

        /// <summary>
        /// The work estimate is BaseCreator's alone; the class extraction adds nothing to it.
        /// </summary>
        public override double RequiredWorkAmount(Extent extent, int step = 0)
        {
            return BaseCreator.RequiredWorkAmount(extent, step);
        }

        public override OperationResult Process(ObjectCreatorRequest request, IProgressMonitor monitor)
        {
            // With no labels there is nothing to extract, so an empty object list is returned as
            // success and the monitor is closed.
            if (request.LabelCount == 0)
            {
                request.Objects = new List<RegionMask3D>();
                monitor.Done();
                return OperationResult.Ok();
            }

            var multiClassLabels = request.AdditionalLabelInformation as MultiClassLabelInformation;
            if (multiClassLabels == null)
                return OperationResult.Error("Missing additional information.");
            if (multiClassLabels.OutputBuffers == null || multiClassLabels.OutputBuffers.Length == 0)
                return OperationResult.Error("Missing additional information.");
            // Each buffer needs its own tag group, and the tags across all groups must cover
            // LabelCount.
            if (multiClassLabels.OutputBuffers.Length != Classes.Length)
                return OperationResult.Error("number of output buffers does not match number of labels");
            int numberOfClasses = Classes.Sum(classes => classes.Length);
            if (request.LabelCount > numberOfClasses)
                return OperationResult.Error("number of labels exceeds number of classes");

            // Progress total is one unit per row per plane per buffer; for example depth 4, height
            // 100 and 2 buffers give 800.
            monitor.BeginTask("Extracting objects", (double)(request.Region.Depth * request.Region.Height * multiClassLabels.OutputBuffers.Length));

            request.Objects = new List<RegionMask3D>();
            try
            {
                for (int ic = 0; ic < multiClassLabels.OutputBuffers.Length; ic++)
                {
                    var buffer = multiClassLabels.OutputBuffers[ic];
                    var classTags = Classes[ic];
                    // All buffers share one source region, so the offset arithmetic in the extract
                    // methods applies to each of them.
                    var bufferRegion = multiClassLabels.SourceRegion;
                    if (buffer == null)
                        return OperationResult.Error("Missing additional information.");

                    var options = CurrentParallelOptions(monitor.Token);
                    // One builder per tag in this group; the Parallel.For bodies below add
                    // scanlines to these builders from several threads at once.
                    var masks = new RegionMask3DBuilderConcurrent[classTags.Length];
                    // A single plane is split across threads by row; a stack is split by plane, so
                    // each thread handles whole planes.
                    if (request.Region.Depth == 1)
                    {
                        for (int i = 0; i < classTags.Length; i++)
                        {
                            masks[i] = new RegionMask3DBuilderConcurrent(true);
                        }

                        Parallel.For(0, request.Region.Height, options, (y) =>
                        {
                            ExtractObjectsLinewise(y, request, buffer, bufferRegion, masks, monitor);
                        });
                    
                        if (monitor.IsCanceled)
                            return OperationResult.Canceled();
                    }
                    else
                    {
                        for (int i = 0; i < classTags.Length; i++)
                        {
                            masks[i] = new RegionMask3DBuilderConcurrent(false);
                        }

                        Parallel.For(0, request.Region.Depth, options, (z) =>
                        {
                            ExtractObjectsPlanewise(z, request, buffer, bufferRegion, masks, monitor);
                        });

                        if (monitor.IsCanceled)
                            return OperationResult.Canceled();
                    }

                    var regionMasks = new ConcurrentQueue<RegionMask3D>();

                    // Component extraction runs per class in parallel. Each call gets
                    // ceil(processors / class count) workers; for example 8 processors and 3
                    // classes give 3 each.
                    Parallel.For(0, masks.Length, options, (index) =>
                    {
                        var maskExtraction = masks[index].GetRegionMask3D();
                        var connectedMasks = RegionMaskOperations3D.ExtractConnectedComponents(
                            maskExtraction,
                            Connectivity.IsFullInXY(),
                            Connectivity.IsFullInZ(),
                            (int)Math.Ceiling((double)Memory.AvailableProcessors() / classTags.Length),
                            monitor.Token);

                        foreach (var mask in connectedMasks)
                        {
                            // The index in masks matches the index in classTags, so each component
                            // gets the class it came from; Finalize reads this tag.
                            mask.Tag = classTags[index];
                            regionMasks.Enqueue(mask);
                        }
                    });
                    // Empty components are dropped; the queue order, and so the object order,
                    // depends on thread scheduling.
                    request.Objects.AddRange(
                        regionMasks.Where(mask => !mask.IsEmpty).ToList());

                    if (monitor.IsCanceled)
                        return OperationResult.Canceled();
                }

                if (monitor.IsCanceled)
                    return OperationResult.Canceled();

                monitor.Done();
            }
            catch (OperationCanceledException)
            {
                // Cancellation through the monitor token inside the parallel loops surfaces here
                // as an exception and is reported as a canceled result.
                return OperationResult.Canceled();
            }

            if (monitor.IsCanceled)
                return OperationResult.Canceled();

            return OperationResult.Ok();
        }

        // can be used for XY and also XT sequences
        unsafe protected void ExtractObjectsLinewise(int y, ObjectCreatorRequest request, ImageBuffer buffer, ImageRegion bufferRegion, RegionMask3DBuilderConcurrent[] masks, IProgressMonitor monitor)
        {
            // Reads bytes straight from the buffer's data pointer, so the buffer must hold
            // bufferRegion's full Width × Height × Depth bytes and bufferRegion must enclose the
            // request region.
            var inputBase = (byte*)buffer.DataPtr.ToPointer();

            long previousClass = -1;
            int firstX = 0, lastX = 0;
            var fr = request.Region.Front;
            var fy = y + request.Region.Top;
            // Index of the row's first pixel in a plane-major, then row, then column layout
            // relative to bufferRegion. For example, bufferRegion at origin 0,0,0 with width 100
            // and height 50, request Front 2, Top 3, Left 5 and y 1 gives ((2·50)+4)·100+5 =
            // 10405.
            var offset = ((((fr - bufferRegion.Front) * bufferRegion.Height) + (fy - bufferRegion.Top)) * bufferRegion.Width) + (request.Region.Left - bufferRegion.Left);

            for (int x = 0; x < request.Region.Width; x++)
            {
                var fx = x + request.Region.Left;
                // Subtracting one turns byte 0 into -1, which is background; a byte value v must
                // not exceed masks.Length.
                long currentClass = inputBase[offset++] - 1;
                // Extends or closes the current run. For example, bytes 0,2,2,1 with Left 5 emit
                // class 1 as X 6..7 when the 1 appears, start class 0 at 8, and emit it as 8..8
                // after the loop.
                if (previousClass >= 0)
                {
                    if (currentClass == previousClass)
                        lastX = fx;
                    else
                        masks[previousClass].AddScanlineItem(fy, fr, new ScanlineItem() { X1 = firstX, X2 = lastX });
                }
                if (currentClass >= 0 && currentClass != previousClass)
                {
                    firstX = fx;
                    lastX = fx;
                }
                previousClass = currentClass;

            }
            // Closes a run that reaches the right edge of the region.
            if (previousClass >= 0)
                masks[previousClass].AddScanlineItem(fy, fr, new ScanlineItem() { X1 = firstX, X2 = lastX });
        }

        // can be used for XY,XZ,YZ and also ZT sequences
        unsafe protected void ExtractObjectsPlanewise(int z, ObjectCreatorRequest request, ImageBuffer buffer, ImageRegion bufferRegion, RegionMask3DBuilderConcurrent[] masks, IProgressMonitor monitor)
        {
            // Uses the same run encoding as ExtractObjectsLinewise, applied to every row of plane
            // z; runs are stored at row fy and plane fz.
            var inputBase = (byte*)buffer.DataPtr.ToPointer();
            long previousClass = -1;
            int firstX = 0, lastX = 0;
            var fz = z + request.Region.Front;
            for (int y = 0; y < request.Region.Height; y++)
            {
                var fy = y + request.Region.Top;
                // Reset for each row so a run never carries over from the end of one row into the
                // start of the next.
                previousClass = -1;
                var offset = ((((fz - bufferRegion.Front) * bufferRegion.Height) + (fy - bufferRegion.Top)) * bufferRegion.Width) + (request.Region.Left - bufferRegion.Left);
                for (int x = 0; x < request.Region.Width; x++)
                {
                    var fx = x + request.Region.Left;
                    long currentClass = inputBase[offset++] - 1;
                    if (previousClass >= 0)
                    {
                        if (currentClass == previousClass)
                            lastX = fx;
                        else
                            masks[previousClass].AddScanlineItem(fy, fz, new ScanlineItem() { X1 = firstX, X2 = lastX });
                    }
                    if (currentClass >= 0 && currentClass != previousClass)
                    {
                        firstX = fx;
                        lastX = fx;
                    }
                    previousClass = currentClass;
                }
                if (previousClass >= 0)
                    masks[previousClass].AddScanlineItem(fy, fz, new ScanlineItem() { X1 = firstX, X2 = lastX });
                // Checked after each row so a canceled stack stops within one row's work.
                if (monitor.IsCanceled)
                    return;
            }
        }

        public override OperationResult CloseHoles(List<RegionMask3D> inputMasks, out List<RegionMask3D> outputMasks, IProgressMonitor monitor)
        {
            return BaseCreator.CloseHoles(inputMasks, out outputMasks, monitor);
        }

        public override OperationResult Finalize(SegmentationInput request, int frame, List<RegionMask3D> masks, out List<StorageObject> objects, IProgressMonitor monitor)
        {
            // BaseCreator produces the objects; class tags and colours are then applied on top of
            // its result.
            var result = BaseCreator.Finalize(request, frame, masks, out objects, monitor);
            if (!result.IsOk)
                return result;

            if (masks != null && objects != null)
            {
                var scope = request.OutputObjectStorage.ScopeID;
                // Maps each non-null class tag to a new ObjectTag in the output scope, plus the
                // class colour as ARGB. The same tag appearing twice in Classes would make
                // ToDictionary throw.
                var classTagMap = Classes.SelectMany(classes => classes)
                    .Where(cls => cls != null)
                    .ToDictionary(
                        objectClass => objectClass,
                        objectClass => new { Tag = new ObjectTag() { Name = objectClass.Name, ScopeID = scope }, Color = objectClass.CustomColor.ToArgb() });

                // Objects are matched to masks by position, up to the shorter list; masks without
                // an ObjectTagIdentifier tag leave their object unchanged.
                for (int i = 0, count = Math.Min(masks.Count, objects.Count); i < count; i++)
                {
                    if (masks[i].Tag is ObjectTagIdentifier objectClass)
                    {
                        var obj = objects[i];
                        var objectClassSettings = classTagMap[objectClass];

                        if (objectClassSettings != null)
                        {
                            obj.Color = objectClassSettings.Color;
                            if (obj.Tags == null)
                                obj.Tags = new List<ObjectTag>();
                            obj.Tags.Add(objectClassSettings.Tag);
                        }
                    }
                }
            }

            if (monitor.IsCanceled)
                return OperationResult.Canceled();

            return result;
        }
    }
}
