/// <summary>
/// Holds compile-time string constants describing the build: product type and ordinal, version,
/// build date, build number, build identifier and release date.
/// </summary>
internal static class CalneraVersionInfo
{
    internal const string PRODUCT_TYPE = "RELEASE";
    internal const string PRODUCT_TYPE_ORDINAL = "1";
    internal const string PRODUCT_VERSION = "4.6.0";
    internal const string BUILD_DATE = "2026-09-30 14:59:28";
    internal const string BUILD_NUMER = "33436";
    internal const string BUILD_ID = "tags/4.6-release^0@ab0502f706b86525792be6d310fa38bf5f391641";
    internal const string RELEASE_DATE = "20260930";
}
