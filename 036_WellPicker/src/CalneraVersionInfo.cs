/// <summary>
/// Holds build and release metadata as seven compile-time string constants; even the ordinal and
/// build number are strings, not numbers.
/// </summary>
internal static class CalneraVersionInfo
{
    internal const string PRODUCT_TYPE = "RELEASE";
    internal const string PRODUCT_TYPE_ORDINAL = "1";
    internal const string PRODUCT_VERSION = "4.6.0";
    internal const string BUILD_DATE = "2026-09-30 14:52:32";
    internal const string BUILD_NUMER = "33436";
    internal const string BUILD_ID = "tags/4.6-release^0@ab0502f706b86525792be6d310fa38bf5f391641";
    internal const string RELEASE_DATE = "20260930";
}
