/*
 * Declares two enums for background correction settings: one for how values are averaged across
 * planes and frames, and one for the calculation mode.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.imageToImage.processing;
using calnera.analysis.imageToImage.operations;
using calnera.ImageAbstraction;
using calnera.analysis.imageProcessing.operations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace calnera.analysis.binaryImageToImage.operations
{
    /// <summary>
    /// No member has an explicit value, so they are numbered 0 to 3 in order, and
    /// MeanOverPlanesAndFrames is the default.
    /// </summary>
    public enum BackgroundCorrectionAveragingMode 
    { 
        MeanOverPlanesAndFrames, 
        MeanOverPlanes, 
        MeanOverFrames,
        SinglePlane
    }

    /// <summary>
    /// The default value of this type is Channel, the first member.
    /// </summary>
    public enum CalculationMode
    {
        Channel,
        Constant,
        TimePoint,
        Plane
    }
}
