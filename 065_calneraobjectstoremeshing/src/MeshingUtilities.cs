/*
 * Returns one enum step lower for qualities above Low through Native, ExtraLow for VeryLow,
 * otherwise null, including Low.
 */
namespace calnera.objectstore.meshing;

public class MeshingUtilities
{
    public static SurfaceQuality? NextLowerQuality(SurfaceQuality input)
    {
        return input switch
        {
            SurfaceQuality.VeryLow => SurfaceQuality.ExtraLow,
            > SurfaceQuality.Low and <= SurfaceQuality.Native => input - 1,
            _ => null,
        };
    }
}
