/*
 * Grid row item: object id, optional sort value, no children by default.
 */
using calnera.objectstore.features;

namespace calnera.objectstoreui.data;

internal class ObjectReference
{
  public long Id { get; set; }

  public IFeature? SortValue { get; set; }

  public virtual bool HasChildren => false;
}
