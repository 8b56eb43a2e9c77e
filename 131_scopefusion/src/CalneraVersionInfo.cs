/*
 * Holds build and release identification as compile-time string constants in one static class, so
 * other code reads them without creating an instance.
 */
using System;


// all properties written in this file are static

static class CalneraVersionInfo
{
    internal const String PRODUCT_TYPE = "RELEASE";

    internal const String PRODUCT_TYPE_ORDINAL = "1";

    internal const String PRODUCT_VERSION = "4.6.1";

    internal const String BUILD_DATE = @"2026-11-27 15:10:12";

    internal const String BUILD_NUMER = "33480";

    internal const String BUILD_ID = "tags/4.6.1-release^0@fc6003e37f07b59f75886e5a3d285d9aaccd9c47";

    /// <summary>
    /// RELEASE_DATE is written as digits only, unlike the spaced date-and-time form of BUILD_DATE.
    /// </summary>
    internal const String RELEASE_DATE = "20260930";
}
