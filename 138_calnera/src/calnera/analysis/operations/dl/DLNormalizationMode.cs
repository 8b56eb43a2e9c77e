/*
 * Enumerates the four normalization choices exposed by ONNX operations' Normalization.
 */
namespace calnera.analysis.operations.dl
{
    public enum DLNormalizationMode
    {
        FullRange,
        DataRangeGlobal,
        DataRangeTimePoint,
        Manual
    }
}
