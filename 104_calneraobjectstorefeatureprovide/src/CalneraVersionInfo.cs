#nullable enable

#pragma warning disable CA1050 // Declare types in namespaces
internal static class CalneraVersionInfo
{
    /// <summary>
    /// 是否是Beta版本
    /// </summary>
    internal const string PRODUCT_TYPE = "RELEASE";
    /// <summary>
    /// Beta版序号
    /// </summary>
    internal const string PRODUCT_TYPE_ORDINAL = "1";
    /// <summary>
    /// 版本
    /// </summary>
    internal const string PRODUCT_VERSION = "4.6.0";
    /// <summary>
    /// 构建时间
    /// </summary>
    internal const string BUILD_DATE = "2026-09-30 14:54:06";
    /// <summary>
    /// 构建序号
    /// </summary>
    internal const string BUILD_NUMER = "33436";
    /// <summary>
    /// 构建Id，来源SVN URL及Revision
    /// </summary>
    internal const string BUILD_ID = "tags/4.6-release^0@ab0502f706b86525792be6d310fa38bf5f391641";
    /// <summary>
    /// 发布日期 YYYYMMDD
    /// </summary>
    internal const string RELEASE_DATE = "20260930";
}
#pragma warning restore CA1050 // Declare types in namespaces
