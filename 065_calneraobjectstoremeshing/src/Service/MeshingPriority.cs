/*
 * Orders meshing priorities numerically: Low is 1, Normal 2, High 3.
 */
namespace calnera.objectstore.meshing.Service
{
  public enum MeshingPriority
  {
    Low = 1,
    Normal,
    High,
  }
}
