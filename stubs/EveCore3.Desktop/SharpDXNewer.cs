// Members of newer SharpDX.Mathematics releases the viewer uses; the served SharpDX is 4.0.1, which lacks them.
namespace SharpDX
{
    public static class BoundingBoxNewerApi
    {
        extension(BoundingBox box)
        {
            /// <summary>The box's extent along each axis (maximum minus minimum).</summary>
            public Vector3 Size => box.Maximum - box.Minimum;
        }
    }
}
