/*
 * String names of the denoising methods. Each constant's value is the same as its own name.
 * Comparisons with C# == are ordinal, so the case of the text must match.
 */
using Newtonsoft.Json;

namespace calnera.analysis.imageToImage.operations
{
    [System.Reflection.Obfuscation]
    public static class DenoisingMethodType
    {
        public const string Mean = "Mean";
        public const string Median = "Median";
        public const string DiscreteGaussian = "DiscreteGaussian";
        public const string Bilateral = "Bilateral";
        public const string CurvatureFlow = "CurvatureFlow";
        public const string ParticleEnhancement = "ParticleEnhancement";
    }
}
