using SharpDX;


namespace calnera.eve.meshing
{
  /// <summary>
  /// Selects the weighting used when smoothing mesh vertices.
  /// </summary>
  public enum SmoothType
  {
    Uniform,
    Cotan,
    Laplacian = Uniform // the 4D viewer's name: Laplacian smoothing with uniform weights
  }
}
