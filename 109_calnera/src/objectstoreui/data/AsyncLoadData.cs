/*
 * Pairs an object reference source and a grid view description, both fixed at construction, with
 * an object list and an item view that callers assign afterwards.
 */
using System.Collections.Generic;
using calnera.gridview.data;
using calnera.objectstore.features;

namespace calnera.objectstoreui.data
{
  class AsyncLoadData
  {
    public AsyncLoadData(ObjectReferenceSource source, GridViewDescription sortDescription)
    {
      Source = source;
      ViewDescription = sortDescription;
    }

    public ObjectReferenceSource Source { get; private set; }
    public GridViewDescription ViewDescription { get; private set; }
    /// <summary>
    /// The constructor leaves Objects and View null until a caller sets them.
    /// </summary>
    public List<ObjectReference> Objects { get; set; }
    public IGridViewItemCollection View { get; set; }
  }
}
