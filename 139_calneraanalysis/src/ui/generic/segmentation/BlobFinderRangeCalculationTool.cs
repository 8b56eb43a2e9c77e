/*
 * Fills a double range property with the minimum and maximum intensity of all planes at the
 * current time point. The job runs in range-only mode across the whole stack, and the result is
 * written as lower and upper bounds.
 */
using calnera.analysis.core;
using calnera.analysis.segmentation.operations;
// using calnera.analysis.ui.viewport.controls; (no such namespace; nothing of it is used here)
using calnera.analysis.ui.wpf;
using calnera.processing.data;
using calnera.processing.settings;
using System;
using System.ComponentModel;

namespace calnera.analysis.ui.generic.segmentation
{
    class BlobFinderRangeCalculationTool : BlobFinderCalculationToolBase
    {
        DoubleRangePropertyModel m_rangeProperty;

        public BlobFinderRangeCalculationTool(BlobFinderSegmentationOperationBase operation, DoubleRangePropertyModel rangeProperty) : base(operation)
        {
            m_rangeProperty = rangeProperty;
            Description = "Calculates the normalization range based on the current time point.";
        }

        protected override string JobDescription => "Evaluating range";
        protected override bool SinglePlane => false;
        protected override bool RangeOnly => true;

        protected override void ApplyRange(ExtremaAndThreshold range)
        {
            // Every pixel type other than Float32 is treated as integer.
            var isIntPixelType = m_context.getStackViewModel().getScope().PixelType != ImageAbstraction.PixelType.Float32;

            // Integer data widens outward to whole numbers, so 3.4..250.2 becomes 3..251 and still
            // covers every measured value.
            m_rangeProperty.LowerValue = isIntPixelType ? Math.Floor(range.Minimum) : range.Minimum;
            m_rangeProperty.UpperValue = isIntPixelType ? Math.Ceiling(range.Maximum) : range.Maximum;
        }
    }
}
