/*
 * Object source that queries the object store for the current scope and viewer selection,
 * producing object infos, object references and tag lists. Create binds it to a viewer's document,
 * scope image and analysis setting, or leaves it unbound when any of these is missing. Query
 * methods build a store Selection from the scope and selection filters, adjust it for the
 * requested content mode, and stream results lazily from a store that lives as long as the
 * enumeration. Tag methods use a short-lived commands object and return nothing when m_enabled is
 * false, no factory is set or no scope is known.
 */
using calnera.browser;
using calnera.browser.image;
using calnera.ImageAbstraction;
using calnera.objectstore;
using Microsoft.Extensions.Logging;
using System.Threading;

namespace calnera.objectstoreui.data;

internal class ObjectReferenceSource : ObjectSource
{
  /// <summary>
  /// Each missing piece returns an unbound instance rather than null, so callers always get an
  /// object.
  /// </summary>
  public static ObjectReferenceSource Create(ViewerContext? viewerContext)
  {
    var instance = new ObjectReferenceSource();
    if (viewerContext == null)
    {
      return instance;
    }
    var viewModel = viewerContext.getStackViewModel();
    if (viewModel == null)
    {
      return instance;
    }
    var document = viewModel.getDocument();
    var image = viewModel.getScope();
    if (document == null || image == null)
    {
      return instance;
    }
    instance.SetSource(document, image, viewModel.ObjectSettings.UseAnalysis);
    return instance;
  }

  public void LoadObjects(ObjectDataContentMode viewType, List<ObjectReference> list, ICancelMonitor monitor)
  {
    try
    {
      // QueryObjectReference is lazy; AddRange runs the whole query here, so store errors are
      // raised inside this try.
      list.AddRange(QueryObjectReference(viewType, monitor.Token));
    }
    catch (Exception e)
    {
      LogManager.GetLogger(typeof(ObjectReferenceSource)).Error(e.Message, e);
    }
  }

  /// <summary>
  /// Query object infos
  /// </summary>
  /// <param name="viewType">View type</param>
  /// <returns>List of object infos</returns>
  public IEnumerable<ObjectInfo> QueryObjectInfo(ObjectDataContentMode viewType, ObjectParts parts,
    CancellationToken token)
  {
    // Iterator method: none of these checks runs until enumeration starts.
    if (!m_enabled)
    {
      yield break;
    }
    var factory = m_storeFactory;
    if (factory == null)
    {
      yield break;
    }
    var sel = GetQuerySelection();
    if (viewType == ObjectDataContentMode.Parents)
    {
      // Example: a filter naming one non-parent type intersects to an empty array, which then
      // falls back to all parent types; a filter naming a parent type keeps only that type.
      int[] types = ObjectTypes.AllParentObjects;
      if (sel.ObjectTypes != null)
      {
        sel.ObjectTypes = sel.ObjectTypes.Where(x => types.Contains(x)).ToArray();
      }
      if (sel.ObjectTypes == null || sel.ObjectTypes.Length == 0)
      {
        sel.ObjectTypes = types;
      }
      // Restricts the result to parents that have children.
      sel.RequireChildren = true;
    }
    if (viewType == ObjectDataContentMode.Children)
    {
      // Without parent ids, children mode yields nothing instead of querying all objects.
      if (sel.ParentIds == null)
      {
        yield break;
      }
      if (sel.ParentIds.Length == 0)
      {
        yield break;
      }
    }
    if (viewType == ObjectDataContentMode.Hierarchy)
    {
      sel.ObjectTypes = ObjectTypes.AllParentObjects;
      // RelatedObjects makes each info carry its children, which createParentReference reads.
      sel.SetParts(sel.Parts | ObjectParts.RelatedObjects);
    }
    sel.SetParts(sel.Parts | parts);
    // The store is created on first enumeration and disposed when enumeration finishes, is
    // abandoned or is stopped by the token.
    using (IObjectStore store = factory.CreateStore())
    {
      foreach (ObjectInfo info in ObjectStoreHelper.LoadObjects(store, sel))
      {
        // Cancellation is checked once per object, so an object already loaded is not yielded
        // after a request.
        if (token.IsCancellationRequested)
        {
          yield break;
        }
        yield return info;
      }
    }
  }

  public IEnumerable<ObjectReference> QueryObjectReference(ObjectDataContentMode viewType, 
    CancellationToken token)
  {
    // Passes no extra parts beyond those the selection and the mode add.
    var query = QueryObjectInfo(viewType, 0, token);
    switch (viewType)
    {
      case ObjectDataContentMode.Objects:
      case ObjectDataContentMode.Parents:
      case ObjectDataContentMode.Children:
        return query.Select(createReference);
      case ObjectDataContentMode.Hierarchy:
        return query.Select(createParentReference);
      default:
        // Any other mode yields an empty sequence.
        return [];
    }

    ObjectReference createReference(ObjectInfo info)
    {
      return new()
      {
        Id = info.Id,
      };
    }

    ParentObjectReference createParentReference(ObjectInfo info)
    {
      return new()
      {
        Id = info.Id,
        Children = info.Children.Select(obj => new ObjectReference { Id = obj.Id }).ToList(),
      };
    }
  }

  public void LoadTags(List<TagReference> list, IProgressMonitor monitor)
  {
    if (!m_enabled)
    {
      return;
    }
    var factory = m_storeFactory;
    if (factory == null)
    {
      return;
    }
    var scopeId = ScopeID;
    if (scopeId == null)
    {
      return;
    }
    using (IObjectStoreCommands commands = factory.CreateCommands())
    {
      // Select is lazy; AddRange enumerates it while the commands object is still open.
      var result = commands.GetTagsWithObjects(scopeId.Value)
        .Select(tag => new TagReference { TagId = tag.Id, TagName = tag.Name });
      list.AddRange(result);
    }
  }

  public string[]? GetTagNames()
  {
    if (!m_enabled)
    {
      return null;
    }
    var factory = m_storeFactory;
    if (factory == null)
    {
      return null;
    }
    var scopeId = ScopeID;
    if (scopeId == null)
    {
      return null;
    }
    using (IObjectStoreCommands commands = factory.CreateCommands())
    {
      // ToArray runs inside the using block, so enumeration finishes before the commands object is
      // disposed.
      return commands.GetTagsForScope(scopeId.Value).Select(tag => tag.Name).ToArray();
    }
  }

  /// <summary>
  /// Filters that are not set in the viewer selection stay unset in the store Selection.
  /// </summary>
  private Selection GetQuerySelection()
  {
    var sel = new Selection();
    var scopeId = ScopeID;
    if (scopeId != null)
    {
      sel.SetScope(scopeId.Value);
    }
    var selection = m_selection;
    if (selection.ObjectType != null)
    {
      sel.ObjectTypes = new[] { selection.ObjectType.Value };
    }
    // Z and T each set both bounds to the same value, restricting the query to one plane or time
    // point; whichever is unset stays null in both of its bounds.
    if (selection.Z != null || selection.T != null)
    {
      var bounds = new SelectionBounds
      {
        Z1 = selection.Z,
        Z2 = selection.Z,
        T1 = selection.T,
        T2 = selection.T,
      };
      sel.SetBounds(bounds);
    }
    if (selection.ParentIds != null)
    {
      sel.ParentIds = selection.ParentIds;
    }
    // A tag filter applies only with at least one tag; AllTags requires every tag, otherwise any
    // one tag matches.
    if (selection.Tags != null && selection.Tags.Length > 0)
    {
      sel.SetTags(selection.Tags);
      sel.TagMode = selection.AllTags ? TagSelectionMode.All : TagSelectionMode.Any;
    }
    return sel;
  }
}
