/*
 * Splits region masks into those whose size lies between a minimum and a maximum area and those
 * that don't. Both limits are area settings turned into pixel counts using the input pixel size. A
 * mask's size is the pixel count of its largest single slice, not its total voxel count. Rejected
 * masks are collected only when a preview is requested.
 */
using calnera.analysis.core;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.analysis.segmentation.filters
{
    [Obsolete("Use calnera.analysis.segmentation.filters.ActiveSizeFilter instead")]
    public class SizeFilter : ObjectFilter
    {
        class SizeFilterSettings
        {
            /// <summary>
            /// Defaults span 0 to 1 area unit; Process converts both through UnitConverter.GetArea.
            /// </summary>
            public UnitSetting MinimumObjectSize = new UnitSetting() { Type = UnitType.Area, Value = 0 };
            public UnitSetting MaximumObjectSize = new UnitSetting() { Type = UnitType.Area, Value = 1 };
        }

        private readonly SizeFilterSettings m_settings = new SizeFilterSettings();

        public UnitSetting MinimumObjectSize
        {
            get { return m_settings.MinimumObjectSize; }
            set {
                if (MinimumObjectSize != value)
                {
                    m_settings.MinimumObjectSize = value;
                }
            }
        }

        public UnitSetting MaximumObjectSize
        {
            get { return m_settings.MaximumObjectSize; }
            set {
                if (MaximumObjectSize != value)
                {
                    m_settings.MaximumObjectSize = value;
                }
            }
        }

        public override double RequiredWorkAmount(Extent extent, int step = 0)
        {
            return RegionMaskWorkingComplexity;
        }

        public override OperationResult Process(SegmentationInput request, Extent workingExtent, int frame, List<RegionMask3D> input, out List<RegionMask3D> output, out List<RegionMask3D> filteredOutput, IProgressMonitor monitor)
        {
            output = new List<RegionMask3D>();
            filteredOutput = new List<RegionMask3D>();
            monitor.BeginTask("filtering objects", input.Count);
            // Area of one pixel in X and Y; the Z pixel size is not used.
            var objectVolumeInMicroMeter = request.InputVoxelStorage.Extent.PixelSize.X
                * request.InputVoxelStorage.Extent.PixelSize.Y;
            // Limits in pixels; for example a converted area of 10 with 0.5 × 0.5 pixels gives 40.
            var minValue = UnitConverter.GetArea(m_settings.MinimumObjectSize) / objectVolumeInMicroMeter;
            var maxValue = UnitConverter.GetArea(m_settings.MaximumObjectSize) / objectVolumeInMicroMeter;

            foreach (var mask in input)
            {
                long size = 0;
                foreach (var zRegionMask in mask.RegionMasks)
                {
                    // Keeps the largest slice count. Once it passes the maximum the mask is
                    // rejected whatever the remaining slices hold, so the loop stops early.
                    size = Math.Max(size, zRegionMask.Value.GetVoxelCount());
                    if (size > maxValue)
                        break;
                }

                // Both limits are inclusive; rejected masks are dropped unless a preview is being
                // calculated.
                if (minValue <= size && size <= maxValue)
                {
                    output.Add(mask);
                }
                else if (request.CalculatePreview)
                {
                    filteredOutput.Add(mask);
                }
                if (monitor.IsCanceled)
                    return OperationResult.Canceled();
                monitor.Worked();
            }
            monitor.Done();
            return OperationResult.Ok();
        }
    }
}
