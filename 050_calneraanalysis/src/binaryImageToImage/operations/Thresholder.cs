/*
 * Enumerates five threshold algorithm choices with implicit values 0 to 4.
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
    /// Mean comes first, so it is both 0 and the default value.
    /// </summary>
    public enum Thresholder { Mean, Huang, Li, Yen, Otsu }
}
