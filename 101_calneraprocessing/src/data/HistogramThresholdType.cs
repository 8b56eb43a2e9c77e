/*
 * Names the histogram-based threshold methods with fixed integer codes, from Otsu at 0 to
 * ThreeSigma at 7.
 */
using calnera.processing.data;

namespace calnera.processing.data
{
    public enum HistogramThresholdType : int
    {
        Otsu=0, 
        Huang=1, 
        Li=2, 
        Yen=3, 
        MaximumPeak=4, 
        Triangle=5, 
        IsoData=6, 
        ThreeSigma=7
    }
}
