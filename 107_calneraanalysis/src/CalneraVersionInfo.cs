using System;
using System.Runtime.CompilerServices;

/// <summary>
/// The assembly contains version informations about its build invironment, especially information of the source
/// repository like svn revision of the working copy. This file defines a type that provides access to these informations.
/// </summary>
internal static class CalneraVersionInfo
{
    /// <summary>
    /// Type of product / release.
    /// Allowed values include RELEASE / DEBUG / DEVELOPMENT etc.
    /// </summary>
    internal const string PRODUCT_TYPE = "RELEASE";

    /// <summary>
    /// Ordinal value of the product type.
    /// For a set of release types, this value indicates the relation of their functional content: 
    /// The release that has the higher ordinal value includes functionality of releases with lower values.
    /// </summary>
    internal const string PRODUCT_TYPE_ORDINAL = @"1";

    /// <summary>
    /// Version string of the product. Has the form 'A.B.C'.
    /// </summary>
    internal const string PRODUCT_VERSION = "4.6.0";

    /// <summary>
    /// When this product was built.
    /// </summary>
    internal const string BUILD_DATE = "2026-09-30 14:42:32";

    /// <summary>
    /// A build ID is a number unique within build server, monotonically increasing with every release.
    /// </summary>
    internal const string BUILD_NUMER = "33436";

    /// <summary>
    /// ID of a repository version. E.g. branch name and svn revision.
    /// </summary>
    internal const string BUILD_ID = @"tags/4.6-release^0@ab0502f706b86525792be6d310fa38bf5f391641";

    /// <summary>
    /// Official release date of this product. 
    /// </summary>
    internal const string RELEASE_DATE = "20260930";
}
