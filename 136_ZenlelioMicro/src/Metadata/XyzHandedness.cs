/*
 * Axis handedness as signed values: -1 left, 0 undefined, +1 right.
 */
namespace Zenlelio.Micro.Metadata
{
    public enum XyzHandedness
    {
        LeftHanded = -1,
        Undefined = 0,
        RightHanded = 1,
    }
}
