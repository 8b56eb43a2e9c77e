/*
 * Six relations along the X, Y and Z axes: the overlapping values are 0 to 2 and the touching
 * values are 3 to 5.
 */
using calnera.analysis.imageEvaluation;
using calnera.analysis.segmentation.mergers;
using calnera.processing.data;
using Microsoft.Extensions.Logging;

namespace calnera.analysis.segmentation.mergers.overlapcalculators
{
    public enum OverlapType
    {
        OverlappingXAxis, OverlappingYAxis, OverlappingZAxis,
        TouchingXAxis, TouchingYAxis, TouchingZAxis
    }
}
