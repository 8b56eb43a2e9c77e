/*
 * Lets an image container create named restore points, then revert to or delete them by numeric
 * id.
 */
using imagecore.interop;

namespace calnera.ImageAbstraction.Sis
{
  public interface IRestorePointImageContainer
  {
    RestorePoint CreateRestorePoint(string name, string description);
    void RevertToRestorePoint(long restorePointId);
    void DeleteRestorePoint(long restorePointId);
  }
}
