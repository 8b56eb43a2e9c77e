/*
 * Turns the result of a single-plane threshold evaluation into two settings: a threshold
 * percentage and a split sensitivity. Both are written into the property models passed to the
 * constructor. The job is asked for a full threshold result, not only the range. The base class
 * calls ApplyRange on the UI once the job has succeeded.
 */
using calnera.analysis.segmentation.operations;
using calnera.analysis.ui.wpf;
using calnera.analysis.utils;
using calnera.processing.data;
using System.ComponentModel;

namespace calnera.analysis.ui.generic.segmentation
{
    class BlobFinderAutoCalculationTool : BlobFinderCalculationToolBase
    {
        PercentagePropertyModel m_thresholdProperty;
        PercentagePropertyModel m_splitSensitivityProperty;

        public BlobFinderAutoCalculationTool(BlobFinderSegmentationOperationBase operation, PercentagePropertyModel thresholdProperty, PercentagePropertyModel splitSensitivityProperty) 
            : base(operation)
        {
            m_thresholdProperty = thresholdProperty;
            m_splitSensitivityProperty = splitSensitivityProperty;
            Description = "Calculates threshold and split sensitivity based on the current plane and diameter settings";
        }

        protected override string JobDescription => "Evaluating threshold and sensitiviy";
        protected override bool SinglePlane => true;
        protected override bool RangeOnly => false;

        protected override void ApplyRange(ExtremaAndThreshold range)
        {
            var delta = range.Maximum - range.Minimum;
            // An empty or inverted range would divide by zero below, so the properties are left
            // unchanged.
            if(delta <= 0)
                return;

            // With exponential normalization the evaluator's threshold is used as it is. Otherwise
            // it is scaled into 0..1 within the range: for example, min 10, max 110 and threshold
            // 60 give (60-10)/100 = 0.5.
            var threshold = Operation.UseExponentialNormalization ? range.Threshold : (range.Threshold - range.Minimum) / delta;
            // The split sensitivity starts as a quarter of the threshold, so a threshold of 0.5
            // gives 0.125 before conversion.
            var splitSensitivity = threshold * 0.25;

            m_thresholdProperty.PercentageValue = threshold;
            m_splitSensitivityProperty.PercentageValue = SplitSensitivityConverter.ToSplitSensitivity(splitSensitivity, 100);
        }
    }
}
