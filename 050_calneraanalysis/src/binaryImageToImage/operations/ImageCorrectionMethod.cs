/*
 * Lists the image correction method choices, numbered implicitly from Manual at 0 to Normalization
 * at 3.
 */
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageToImage.processing;
using calnera.analysis.imageToImage.operations;
using calnera.ImageAbstraction;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace calnera.analysis.binaryImageToImage.operations
{
    /// <summary>
    /// A field of this type that is never assigned holds Manual.
    /// </summary>
    public enum ImageCorrectionMethod { Manual, Automatic,Morphology,Normalization }
   
}
