using System.Runtime.InteropServices;

namespace calnera.ipl;

/// <summary>
/// A SubWFM seed contains a position, preferred direction and scale. Seeds are the starting point of detection
/// algorithms.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 32)]
public struct Seed
{
    /// <summary>The position of the seed.</summary>
    public Float3 P;

    /// <summary>The seed's correlation.</summary>
    public float Correlation;

    /// <summary>The preferred direction of the seed. (Doesn't need to be normalized)</summary>
    public Float3 V;

    /// <summary>The scale of the seed.</summary>
    public float Sigma;
}
