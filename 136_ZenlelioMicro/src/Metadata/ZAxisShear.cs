/*
 * Z axis shear kinds, numbered 0 (None) through 3 (BoundsShift60).
 */
namespace Zenlelio.Micro.Metadata
{
    public enum ZAxisShear
    {
        None,
        Skew60,
        Shift60,
        BoundsShift60,
    }
}
