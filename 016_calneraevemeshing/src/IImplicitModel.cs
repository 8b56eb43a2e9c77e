using SharpDX;

namespace calnera.eve.meshing
{
  /// <summary>
  /// Provides a scalar field to be polygonized.
  /// </summary>
  public interface IImplicitModel
  {
    /// <summary>
    /// The bounding box of the model. Points outside the scalar field are considered outside the object.
    /// </summary>
    BoundingBox Bounds { get; }

    /// <summary>
    /// Fills the grid-points with sample values.
    /// </summary>
    void Sample(ScalarField scalarField);

    /// <summary>
    /// Indicates whether the model has a change in sign inside the specified bounding box.
    /// </summary>
    bool HasZeroCrossing(BoundingBox region);
  }
}
