using System.Threading;

using SharpDX;

namespace calnera.eve.meshing
{
  /// <summary>
  /// Provides a scalar field to be polygonized.
  /// </summary>
  public interface IRasterModel : IImplicitModel
  {
    /// <summary>
    /// Precalculates data for the specified region.
    /// </summary>
    void PrepareSampling(BoundingBox region, Int3 samplingResolution, CancellationToken cancellationToken);
  }
}
