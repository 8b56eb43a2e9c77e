namespace imagecore.license;

/// <summary>
/// The licence features the label-image importer asks the licence helper for (the image
/// core's licence stand-in grants none of them).
/// </summary>
internal static class FeatureHelper
{
    internal enum Feature
    {
        ImageCoreSharp = 1
    }
}
