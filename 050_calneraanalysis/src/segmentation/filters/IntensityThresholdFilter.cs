/*
 * Keeps only objects that contain at least one voxel at or above an intensity threshold in the
 * input channel, checking plane by plane and stopping at the first bright pixel. When inactive, it
 * passes the input through and reports no work. When active, it reads the pixels of each plane's
 * bounding rectangle into a buffer and tests only the pixels that belong to the mask.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.utils;
using calnera.ImageAbstraction;
using calnera.objectstore.regionmask;

using System;
using System.Collections.Generic;

namespace calnera.analysis.segmentation.filters
{
    public class IntensityThresholdFilter : ObjectFilter
    {
        #region IntensityThresholdFilterSettings
        /// <summary>
        /// The defaults leave the filter off, with a threshold of 192 compared against values read
        /// through the accessor.
        /// </summary>
        protected class IntensityThresholdFilterSettings
        {
            public bool FilterActive = false;
            public double Threshold = 192;
        }
        #endregion

        protected IntensityThresholdFilterSettings m_settings = new IntensityThresholdFilterSettings();

        public double Threshold
        {
            get => m_settings.Threshold;
            set
            {
                if (Threshold != value)
                {
                    m_settings.Threshold = value;
                }
            }
        }

        public bool FilterActive
        {
            get => m_settings.FilterActive;
            set
            {
                if (FilterActive != value)
                {
                    m_settings.FilterActive = value;
                }
            }
        }

        public override double RequiredWorkAmount(Extent extent, int step = 0)
        {
            // An inactive filter reports no work, so a compound parent gives it no share of the
            // progress.
            if (!FilterActive)
            {
                return 0;
            }
            return 0.25;
        }

        public override OperationResult Process(SegmentationInput request, Extent workingExtent, int frame, List<RegionMask3D> input, out List<RegionMask3D> output, out List<RegionMask3D> filteredOutput, IProgressMonitor monitor)
        {
            if (!FilterActive)
            {
                output = input;
                filteredOutput = new List<RegionMask3D>();
                return OperationResult.Ok();
            }
            monitor.BeginTask(input.Count);

            // One accessor, created for the channel's pixel type with MaxComponent access, is
            // reused for every plane and re-bound to each new buffer in IsValid; the using block
            // disposes it, including on the early return for cancellation.
            using (IManagedPixelDataAccessor componentAccessor = ManagedPixelDataAccessor.CreateAccessor(request.InputChannel.Channel.PixelType, PixelDataAccess.MaxComponent))
            {
                output = [];
                filteredOutput = [];
                foreach (var mask in input)
                {
                    if (IsValid(request, frame, mask, componentAccessor, monitor))
                    {
                        output.Add(mask);
                    }
                    else
                    {
                        if(request.CalculatePreview)
                            filteredOutput.Add(mask);
                    }

                    // IsValid returns false on cancellation, which may put the object into
                    // filteredOutput, but this check right afterwards ends the run as Canceled.
                    if (monitor.IsCanceled)
                    {
                        return OperationResult.Canceled();
                    }
                    monitor.Worked();
                }
                monitor.Done();
            }
            return OperationResult.Ok();
        }

        /// <summary>
        /// An object passes as soon as any of its planes passes; the dictionary key is the plane
        /// index handed to the per-plane check.
        /// </summary>
        private bool IsValid(SegmentationInput request, int frame, RegionMask3D mask, IManagedPixelDataAccessor accessor, ICancelMonitor monitor)
        {
            foreach (var item in mask.RegionMasks)
            {
                if (IsValid(request, item.Value, item.Key, frame, accessor, monitor))
                {
                    return true;
                }
                if (monitor.IsCanceled)
                {
                    return false;
                }
            }
            return false;
        }

        private bool IsValid(SegmentationInput request, RegionMask mask, int plane, int frame, IManagedPixelDataAccessor accessor, ICancelMonitor monitor)
        {
            var bounds = mask.Bounds;

            var pixelBounds = new System.Drawing.Rectangle(bounds.X1, bounds.Y1, bounds.SizeX, bounds.SizeY);
            // The buffer covers the whole bounding rectangle row by row with stride width, and any
            // part outside the image is read as zero.
            var pixels = request.InputChannel.Channel.PixelType.Info().CreateArray(bounds.SizeX * bounds.SizeY);
            accessor.Init(pixels);
            var width = bounds.SizeX;

            var channelAccessor = request.InputChannel;
            if (channelAccessor == null)
            {
                throw new Exception("Missing channel");
            }
            request.InputVoxelStorage.ReadChannel(pixelBounds, pixels, 0, frame, plane, channelAccessor.Channel, BorderHandlingMode.Zero);

            int lineOffset = 0;
            for (int iLine = bounds.Y1; iLine <= bounds.Y2; iLine++)
            {
                if (monitor.IsCanceled)
                {
                    return false;
                }
                foreach (var iColumn in mask.GetScanLineAt(iLine))
                {
                    // Worked example of the buffer index: with X1 = 10, Y1 = 5 and width 4, the
                    // pixel at column 12 in row 7 gives x = 2, lineOffset = 2 and index 2 + 2 × 4
                    // = 10.
                    var x = iColumn - bounds.X1;
                    var val = accessor.GetValue(x + lineOffset * width);
                    // The comparison is inclusive, so a value equal to Threshold already keeps the
                    // object.
                    if (val >= Threshold)
                    {
                        return true;
                    }
                }

                lineOffset++;
            }
            return false;
        }
    }
}
