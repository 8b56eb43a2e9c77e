/*
 * String names of the normalization methods. Each value is identical to its constant's name.
 * Because the fields are const, assemblies that use them embed the text when they are compiled.
 */
using Newtonsoft.Json;

namespace calnera.analysis.imageToImage.operations
{
    [System.Reflection.Obfuscation]
    public static class NormalizationMethodType
    {
        public const string Simple = "Simple";
        public const string PercentileBased = "PercentileBased";
        public const string AdaptiveHistogram = "AdaptiveHistogram";
        public const string MeanVariance = "MeanVariance";
        public const string Sigmoid = "Sigmoid";
        public const string Advanced = "Advanced";
    }
}
