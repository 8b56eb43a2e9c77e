namespace calnera.ipl;

/// <summary>Describes a point on the <see cref="SpineFinder"/> traced path.</summary>
public struct SpinePoint
{
    /// <summary>The 3D coordinate of the point.</summary>
    public Float3 Position;

    /// <summary>The radius (in px) at this point.</summary>
    public float Radius;
}
