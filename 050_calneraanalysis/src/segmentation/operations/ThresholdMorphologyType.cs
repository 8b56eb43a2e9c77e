/*
 * Morphology operations; None is fixed at 0, so default values mean no operation.
 */
using calnera.ImageAbstraction;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace calnera.analysis.segmentation.operations
{
    [System.Reflection.Obfuscation]
    public enum ThresholdMorphologyType { None = 0, Opening, Closing, Dilation, Erosion}
    
}
