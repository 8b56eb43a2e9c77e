/*
 * Maps the four morphology types that have a direct counterpart onto AdvancedObjectModification;
 * any other value, including None, throws NotImplementedException, so callers must rule out None
 * first.
 */
using System;
using calnera.objectstore.regionmask;

namespace calnera.analysis.segmentation.operations;

public static class ThresholdMorphologyTypeExtensions {
    public static AdvancedObjectModification ToAdvancedObjectModification(this ThresholdMorphologyType type) {
        return type switch {
            ThresholdMorphologyType.Dilation => AdvancedObjectModification.Dilation,
            ThresholdMorphologyType.Erosion => AdvancedObjectModification.Erosion,
            ThresholdMorphologyType.Closing => AdvancedObjectModification.Closing,
            ThresholdMorphologyType.Opening => AdvancedObjectModification.Opening,
            _ => throw new NotImplementedException($"Unknown modification: {type}"),
        };
    }
}
