/*
 * Names four axis directions, positive and negative along x and y, for internal use.
 */
namespace calnera.objectstore.regionmask;

internal enum ConvexityAxis
{
    XPositive,
    XNegative,
    YPositive,
    YNegative
}
