/*
 * Filters segmented objects by physical size. It keeps those whose diameter, projected area or
 * volume lies within the configured inclusive range and, when a preview is requested, collects the
 * rejected ones separately. Process passes the input straight through when the filter is inactive;
 * otherwise it dispatches on the range's unit type to one of three loops that share the same keep,
 * reject, cancel and progress pattern. Area and volume convert the physical range to voxel counts
 * once and compare a count per object. Diameter first rejects objects by cheap extent tests, then
 * measures the longest vector of an oriented bounding box from a registry processor, downsampling
 * very large masks first.
 */
using calnera.analysis.core;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.execution;
using calnera.processing.settings;

using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.analysis.segmentation.filters
{
    public class ActiveSizeFilter : ObjectFilter
    {
        #region ActiveSizeFilterSettings
        /// <summary>
        /// Holds the filter's mutable state; the defaults leave the filter inactive with an area
        /// range of 0 to 1 in physical units.
        /// </summary>
        private class ActiveSizeFilterSettings
        {
            public bool Active = false;
            public UnitRangeSetting Size = new() { Type = UnitType.Area, LowerValue = 0, UpperValue = 1 };
        }
        #endregion

        ActiveSizeFilterSettings m_settings = new();
        /// <summary>
        /// Upper limit, in pixels (1024 × 1024), on the bounding area of a projected mask before
        /// CalculateMaxDiameter downsamples it.
        /// </summary>
        private const long MaxRegionMaskSize = 1048576;
        /// <summary>
        /// Smallest width or height a downsampled mask is shrunk to, unless the original side is
        /// already shorter.
        /// </summary>
        private const int MinDimSize = 32;

        public bool Active
        {
            get => m_settings.Active;
            set
            {
                if (Active != value)
                {
                    m_settings.Active = value;
                }
            }
        }

        public UnitRangeSetting Size
        {
            get => m_settings.Size;
            set
            {
                if (Size != value)
                {
                    m_settings.Size = value;
                }
            }
        }

        /// <summary>
        /// Reports the shared RegionMaskWorkingComplexity weight for every extent and step,
        /// whatever unit type is selected.
        /// </summary>
        public override double RequiredWorkAmount(Extent extent, int step = 0)
        {
            return RegionMaskWorkingComplexity;
        }

        /// <summary>
        /// The output and filteredOutput lists are created here and filled by the selected Filter
        /// method, which reports one progress unit per input object.
        /// </summary>
        public override OperationResult Process(SegmentationInput request, Extent workingExtent, int frame, List<RegionMask3D> input, out List<RegionMask3D> output, out List<RegionMask3D> filteredOutput, IProgressMonitor monitor)
        {
            // When inactive, the very same input list object is returned as output and nothing is
            // reported as filtered.
            if (!Active)
            {
                output = input;
                filteredOutput = [];
                monitor.Done();
                return OperationResult.Ok();
            }
            output = [];
            filteredOutput = [];
            monitor.BeginTask("filtering objects", input.Count);
            // Each branch finishes the monitor itself; an unrecognized unit type returns an error
            // with both lists left empty.
            switch (m_settings.Size.Type)
            {
                case UnitType.Diameter:
                    return FilterByDiameter(request, input, output, filteredOutput, monitor);
                case UnitType.Area:
                    return FilterByArea(request, input, output, filteredOutput, monitor);
                case UnitType.Volume:
                    return FilterByVolume(request, input, output, filteredOutput, monitor);
                default:
                    return OperationResult.Error("Unknown unit type");
            }
        }

        /// <summary>
        /// Rejects objects whose largest in-plane diameter, in the units of the pixel size, falls
        /// outside [LowerValue, UpperValue]; only the X and Y pixel sizes are used because the
        /// measurement is taken on the Z projection.
        /// </summary>
        private OperationResult FilterByDiameter(SegmentationInput request, List<RegionMask3D> input, List<RegionMask3D> output, List<RegionMask3D> filteredOutput, IProgressMonitor monitor)
        {
            double pixelSizeX = request.InputVoxelStorage.Extent.PixelSize.X;
            double pixelSizeY = request.InputVoxelStorage.Extent.PixelSize.Y;

            double minDiameter = m_settings.Size.LowerValue;
            double maxDiameter = m_settings.Size.UpperValue;

            // The oriented bounding box evaluator is looked up and instantiated once, then reused
            // for every mask; failing to get the descriptor, or an ImageEvaluationFilter from it,
            // throws instead of returning an error result.
            var processingObjectDescriptor = ProcessingRegistry.Registry().GetProcessingObjectDescriptor(ImageEvaluationIdentifiers.OrientedBoundingBoxEvaluatorId);
            if (processingObjectDescriptor == null)
            {
                throw new Exception("Necessary processor could not be loaded");
            }

            if (processingObjectDescriptor.CreateInstance(ProcessingSettings.Empty) is not ImageEvaluationFilter processor)
            {
                throw new Exception("Necessary processor could not be loaded");
            }
            ThreadLimit threadLimit = ThreadLimit.None;
            try
            {
                // The descriptor is held to one thread while the loop runs, and the finally block
                // releases the limit obtained here, including on cancellation or exception; if
                // this call itself throws, the initial ThreadLimit.None is what gets released.
                threadLimit = processingObjectDescriptor.LimitNumberOfThreads(1);

                foreach (var mask in input)
                {
                    if (IsDiameterWithinRange(processor, mask, pixelSizeX, pixelSizeY, minDiameter, maxDiameter, monitor))
                    {
                        output.Add(mask);
                    }
                    else
                    {
                        // Rejected objects are kept only for preview display; otherwise they are
                        // dropped.
                        if (request.CalculatePreview)
                        {
                            filteredOutput.Add(mask);
                        }
                    }
                    // Cancellation is checked after the current object has been classified, so the
                    // lists hold every object processed up to that point.
                    if (monitor.IsCanceled)
                    {
                        return OperationResult.Canceled();
                    }
                    monitor.Worked();
                }
                monitor.Done();
                return OperationResult.Ok();
            }
            finally
            {
                processingObjectDescriptor.ReleaseNumberOfThreadsLimit(threadLimit);
            }
        }

        /// <summary>
        /// Two extent checks avoid the costly evaluation: no diameter within the extent can exceed
        /// its diagonal, and the object is taken to span at least its longer side. With pixel size
        /// 1 and an extent of 30 × 40, the diagonal is 50, so a minimum of 60 rejects at once, and
        /// a maximum of 35 rejects because the longer side is 40.
        /// </summary>
        private bool IsDiameterWithinRange(ImageEvaluationFilter processor, RegionMask3D mask, double pixelSizeX, double pixelSizeY, double minDiameter, double maxDiameter, IProgressMonitor monitor)
        {
            if (Math.Sqrt(mask.SizeX * mask.SizeX * pixelSizeX * pixelSizeX +
                mask.SizeY * mask.SizeY * pixelSizeY * pixelSizeY) < minDiameter)
            {
                return false;
            }
            if (Math.Max(mask.SizeX * pixelSizeX, mask.SizeY * pixelSizeY) > maxDiameter)
            {
                return false;
            }
            // Objects that pass both checks are collapsed along Z and measured in 2D, and both
            // ends of the range are inclusive.
            var regionMask = RegionMaskOperations3D.ZProjection(mask);
            var maxFeretDiameter = CalculateMaxDiameter(processor, regionMask, pixelSizeX, pixelSizeY, monitor);
            return minDiameter <= maxFeretDiameter && maxFeretDiameter <= maxDiameter;
        }

        /// <summary>
        /// Returns the length of the longest vector of the oriented bounding box around the mask.
        /// It returns 0 for an empty mask, on cancellation or when there is no result; with a
        /// minimum of 0, such a 0 still passes the range check in IsDiameterWithinRange.
        /// </summary>
        private double CalculateMaxDiameter(ImageEvaluationFilter processor, RegionMask regionMask, double pixelSizeX, double pixelSizeY, ICancelMonitor monitor)
        {
            if (regionMask.IsEmpty)
            {
                return 0;
            }
            // Computed in double so the product of the two sides cannot overflow before the
            // comparison.
            double area = (double)regionMask.Bounds.SizeX * regionMask.Bounds.SizeY;
            if (area > MaxRegionMaskSize)
            {
                // The same factor f scales both sides, so the area shrinks by f squared: a 2048 ×
                // 2048 mask (4194304 pixels) gives f = 0.25 and becomes 512 × 512, while
                // MinDimSize keeps a thin side from dropping below 32 pixels.
                double f = MaxRegionMaskSize / area;
                var newWidth = (int)Math.Ceiling(Math.Max(Math.Min(MinDimSize, regionMask.Bounds.SizeX), regionMask.Bounds.SizeX * f));
                var newHeight = (int)Math.Ceiling(Math.Max(Math.Min(MinDimSize, regionMask.Bounds.SizeY), regionMask.Bounds.SizeY * f));
                var scaleFactorX = (double)newWidth / regionMask.Bounds.SizeX;
                var scaleFactorY = (double)newHeight / regionMask.Bounds.SizeY;
                regionMask = RegionMaskOperations.Zoom(regionMask, regionMask.Bounds.X1, regionMask.Bounds.Y1, regionMask.Bounds.X1, regionMask.Bounds.Y1, scaleFactorX, scaleFactorY);
                // Dividing the pixel sizes by the scale factors keeps physical lengths unchanged;
                // with pixel size 1 and factor 0.25, each new pixel measures 4.
                pixelSizeX /= scaleFactorX;
                pixelSizeY /= scaleFactorY;
                if (monitor.IsCanceled)
                {
                    return 0;
                }
            }

            // The mask is rasterized into a single-plane UInt8 block with the mask's own bounds,
            // at Z 0, taking the larger in-plane pixel size as its Z size.
            var block = new ProcessingBlock { Type = PixelType.UInt8 };
            var blockBounds = new BlockBounds
            {
                PixelSizeX = pixelSizeX,
                PixelSizeY = pixelSizeY,
                PixelSizeZ = Math.Max(pixelSizeX, pixelSizeY),
                T = 0,
                X1 = regionMask.Bounds.X1,
                X2 = regionMask.Bounds.X2,
                Y1 = regionMask.Bounds.Y1,
                Y2 = regionMask.Bounds.Y2,
                Z1 = 0,
                Z2 = 0
            };
            block.Bounds = blockBounds;
            block.Buffer = new byte[regionMask.Bounds.SizeX * regionMask.Bounds.SizeY];
            var bounds2D = new Bounds2D
            {
                X1 = regionMask.Bounds.X1,
                X2 = regionMask.Bounds.X2,
                Y1 = regionMask.Bounds.Y1,
                Y2 = regionMask.Bounds.Y2
            };
            // Fills the buffer from the mask with the values 0 and 255 over the same 2D bounds, so
            // buffer positions match the block layout.
            RegionMaskOperations.FillInBuffer<byte>(regionMask, bounds2D, block.Buffer as byte[], 0, 255);
            if (monitor.IsCanceled)
            {
                return 0;
            }

            // Initialize, ProcessBlock and Finish run in this order for every mask on the shared
            // processor instance; only the first evaluation result is used, and it must be an
            // OrientedBoundingBox.
            processor.Initialize(new PixelSize(block.Bounds.PixelSizeX, block.Bounds.PixelSizeY, block.Bounds.PixelSizeZ), block.Type);
            var evaluation = processor.ProcessBlock(block, block.Bounds, new NullProgressMonitor(monitor));
            var obb = evaluation?.FirstOrDefault() as OrientedBoundingBox;

            processor.Finish();

            if (monitor.IsCanceled || obb == null)
            {
                return 0;
            }

            // The block carries the adjusted pixel sizes, so no further rescaling is applied to
            // the vector length here.
            return Math.Sqrt(obb.LongestVectorX * obb.LongestVectorX + obb.LongestVectorY * obb.LongestVectorY);
        }

        /// <summary>
        /// Converts the physical area range into a pixel-count range once, then compares each
        /// object's Z-projected pixel count against it inclusively; with pixels of 0.5 × 0.5, each
        /// pixel covers 0.25, so a range of 1 to 10 becomes 4 to 40 pixels.
        /// </summary>
        private OperationResult FilterByArea(SegmentationInput request, List<RegionMask3D> input, List<RegionMask3D> output, List<RegionMask3D> filteredOutput, IProgressMonitor monitor)
        {
            var voxelSize = request.InputVoxelStorage.Extent.PixelSize.X * request.InputVoxelStorage.Extent.PixelSize.Y;
            var min = m_settings.Size.LowerValue / voxelSize;
            var max = m_settings.Size.UpperValue / voxelSize;

            foreach (var mask in input)
            {
                // The count is taken on the Z projection, not summed over the object's planes.
                var voxelArea = RegionMaskOperations3D.ZProjection(mask).GetVoxelCount();
                if (min <= voxelArea && voxelArea <= max)
                {
                    output.Add(mask);
                }
                else
                {
                    if (request.CalculatePreview)
                    {
                        filteredOutput.Add(mask);
                    }
                }

                if (monitor.IsCanceled)
                {
                    return OperationResult.Canceled();
                }
                monitor.Worked();
            }

            monitor.Done();
            return OperationResult.Ok();
        }

        /// <summary>
        /// Works like the area filter but uses voxel volume X·Y·Z and the full 3D voxel count; with
        /// 1 × 1 × 2 voxels, a range of 10 to 100 becomes 5 to 50 voxels.
        /// </summary>
        private OperationResult FilterByVolume(SegmentationInput request, List<RegionMask3D> input, List<RegionMask3D> output, List<RegionMask3D> filteredOutput, IProgressMonitor monitor)
        {
            var voxelSize = request.InputVoxelStorage.Extent.PixelSize.X * request.InputVoxelStorage.Extent.PixelSize.Y * request.InputVoxelStorage.Extent.PixelSize.Z;
            var min = m_settings.Size.LowerValue / voxelSize;
            var max = m_settings.Size.UpperValue / voxelSize;

            foreach (var mask in input)
            {
                var voxelVolume = mask.GetVoxelCount();
                if (min <= voxelVolume && voxelVolume <= max)
                {
                    output.Add(mask);
                }
                else
                {
                    if (request.CalculatePreview)
                    {
                        filteredOutput.Add(mask);
                    }
                }

                if (monitor.IsCanceled)
                {
                    return OperationResult.Canceled();
                }
                monitor.Worked();
            }

            monitor.Done();
            return OperationResult.Ok();
        }
    }
}
