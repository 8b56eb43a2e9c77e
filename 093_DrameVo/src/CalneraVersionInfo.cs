//  This is an automatically generated file!

/// <summary>
/// Contains constants for evaluating the version of the calnera plugins
/// </summary>
internal static class CalneraVersionInfo
{
    /// <summary>
    /// A string describing the product type. The allowed
    /// values are RELEASE, PRERELEASE, DEVELOPMENT, DEBUG
    /// </summary>
    internal const string PRODUCT_TYPE       = "RELEASE";

    /// <summary>
    /// A string describing the ordinal value of the product type.
    /// Useful for sorting and comparing.
    /// </summary>
    internal const string PRODUCT_TYPE_ORDINAL = "1";

    /// <summary>
    /// The major, minor and build number of the plugin
    /// e.g. 3.0.1234
    /// </summary>
    internal const string PRODUCT_VERSION    = "4.6.0";

    /// <summary>
    /// The build date of the current version.
    /// </summary>
    internal const string BUILD_DATE         = "2026-09-30 14:38:52";

    /// <summary>
    /// The build number of the installed branch working copy
    /// e.g. 1250
    /// not all numbers may be available due to missing commits
    /// </summary>
    internal const string BUILD_NUMER        = "33436";

    /// <summary>
    /// An unique identifier for the current version. It may not
    /// always reflect the exact commit that is assigned to this version.
    /// It may be slightly behind or ahead, even on another branch.
    /// </summary>
    internal const string BUILD_ID           = "tags/4.6-release^0@ab0502f706b86525792be6d310fa38bf5f391641";
    
    /// <summary>
    /// The date when this release was created.
    /// </summary>
    internal const string RELEASE_DATE       = "20260930";

}
