/*
 * String names of the threshold methods. Each value matches its constant's name. QuantileRange is
 * a separate value, so it does not equal Quantile or Range.
 */
using Newtonsoft.Json;
namespace calnera.analysis.imageToImage.operations
{
    [System.Reflection.Obfuscation]
    public static class ThresholdMethodType
    {
        public const string Simple = "Simple";
        public const string Range = "Range";
        public const string Quantile = "Quantile";
        public const string QuantileRange = "QuantileRange";
        public const string Auto = "Auto";
        public const string MeanVarianceLocal = "MeanVarianceLocal";
        public const string MeanLocal = "MeanLocal";

    }
}
