/*
 * Three compression settings, Never, AsInput and Always, numbered 0 to 2.
 */
namespace calnera.analysis.preferences
{
    public enum AnalysisGZipCompression
    {
        Never,
        AsInput,
        Always
    }
}
