/*
 * String names of the edge detection algorithms. Each value matches its constant's name, and
 * comparisons are case-sensitive.
 */
using Newtonsoft.Json;

namespace calnera.analysis.imageToImage.operations
{
    [System.Reflection.Obfuscation]
    public static class EdgeDetectionAlgorithmType
    {
        public const string Canny = "Canny";
        public const string GradientMagnitude = "GradientMagnitude";
        public const string Sobel = "Sobel";
    }
}
