/*
 * Reports whether an object export succeeded, was canceled or failed.
 */
namespace calnera.objectstore.meshing
{
  public enum ObjectExportResult
  {
    Successful,
    Canceled,
    Failed
  }
}
