/*------------------------------------------------------------------------------
 *
 * !!!This is a generated file, do not modify!!!
 * 
 */
internal static class CalneraVersionInfo 
{
  /// <summary>Pre-processor constant for indicating the product type (snapshot, release, dev, etc.).</summary>
  internal const string PRODUCT_TYPE = "RELEASE";

  /// <summary>Ordinal number corresponding to the product type (ordinal number for comparing different product types).</summary>
  internal const string PRODUCT_TYPE_ORDINAL = "1";

  /// <summary>Pre-processor constant for calnera version number.</summary>
  internal const string PRODUCT_VERSION = "4.6.0";

  /// <summary>Pre-processor constant for build date and build time.</summary>
  internal const string BUILD_DATE = "2026-09-30 14:55:59";

  /// <summary>Pre-processor constant for build number.</summary>
  internal const string BUILD_NUMER = "33436";

  /// <summary>Pre-processor constant for build ID (git: <repo_path>^<last_commit>@<branch/tag>).</summary>
  internal const string BUILD_ID = "tags/4.6-release^0@ab0502f706b86525792be6d310fa38bf5f391641";

  /// <summary>Pre-processor constant for release date.</summary>
  internal const string RELEASE_DATE = "20260930";
}
