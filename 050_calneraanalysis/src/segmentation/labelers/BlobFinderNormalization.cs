/*
 * Blob finder normalization choices; FirstTimePointGlobal is 0 and the default.
 */
using calnera.ImageAbstraction;
using calnera.analysis.imageProcessing.processing;

namespace calnera.analysis.segmentation.labelers
{
    public enum BlobFinderNormalization { FirstTimePointGlobal, FirstTimePointLocal, PerTimePoint, Manual }
}
