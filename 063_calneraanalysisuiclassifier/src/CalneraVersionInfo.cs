/// <summary>
/// Holds compile-time string constants that identify this build: product type and its ordinal,
/// version, build number and identifier, and the build and release dates.
/// </summary>
internal static class CalneraVersionInfo
{
    internal const string PRODUCT_TYPE = "RELEASE";
    internal const string PRODUCT_TYPE_ORDINAL = "1";
    internal const string PRODUCT_VERSION = "4.6.1";
    internal const string BUILD_DATE = "2026-11-27 15:13:42";
    internal const string BUILD_NUMER = "33480";
    internal const string BUILD_ID = "tags/4.6.1-release^0@fc6003e37f07b59f75886e5a3d285d9aaccd9c47";
    internal const string RELEASE_DATE = "20260930";
}
