/// <summary>
/// Compile-time string constants for the product build: version, build identifier and number,
/// product type and its ordinal, and build and release dates.
/// </summary>
internal static class CalneraVersionInfo
{
    internal const string PRODUCT_VERSION = "4.6.0";
    internal const string BUILD_DATE = "2026-09-30 14:52:03";
    internal const string BUILD_ID = "tags/4.6-release^0@ab0502f706b86525792be6d310fa38bf5f391641";
    internal const string BUILD_NUMER = "33436";
    internal const string PRODUCT_TYPE = "RELEASE";
    internal const string PRODUCT_TYPE_ORDINAL = "1";
    internal const string RELEASE_DATE = "20260930";
}
