using SharpDX;


namespace calnera.eve.meshing
{
  /// <summary>
  /// Selects the weighting used when smoothing mesh vertices.
  /// </summary>
  public enum SmoothType
  {
    Uniform,
    Cotan
  }
}
