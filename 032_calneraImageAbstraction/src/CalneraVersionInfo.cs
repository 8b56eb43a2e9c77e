/// <summary>
/// Holds compile-time string constants describing the product build: its type and ordinal, version,
/// build number and identifier, and build and release dates.
/// </summary>
internal static class CalneraVersionInfo
{
    public const string PRODUCT_TYPE = "RELEASE";
    public const string PRODUCT_TYPE_ORDINAL = "1";
    public const string PRODUCT_VERSION = "4.6.0";
    public const string BUILD_DATE = "2026-09-30 14:38:52";
    public const string BUILD_NUMER = "33436";
    public const string BUILD_ID = "tags/4.6-release^0@ab0502f706b86525792be6d310fa38bf5f391641";
    public const string RELEASE_DATE = "20260930";
}
