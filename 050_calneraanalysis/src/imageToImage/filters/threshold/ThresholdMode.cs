/*
 * Three threshold outcomes; Filter is 0 and therefore the default value.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;

namespace calnera.analysis.imageToImage.filters.threshold
{
    public enum ThresholdMode { Filter, Clamp, Binarize }
}
