/*
 * Keeps the content mode, a drill-down history stack and one ObjectReferenceSource that its
 * ObjectPageLoader shares, and turns the source's current selection into user-facing text. Setting
 * ContentMode raises ContentModeChanged only when the value actually changes. HistoryChanged fires
 * only when a caller invokes NotifyHistoryChanged after editing the exposed stack.
 * GetNoConentDescription wraps GetDescription, or reports the tag limit instead.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;

namespace calnera.objectstoreui.data
{
  /// This data model holds the state for presenting data from an ObjectStore.
  /// It allows for drill-down by using the "parent" relationship.
  class ObjectDataModel
  {
    private ObjectDataContentMode m_contentMode;
    private ObjectReferenceSource m_source;
    private ObjectPageLoader m_featureLoader;
    private Stack<DrillDownEntry> m_history = new Stack<DrillDownEntry>();

    public ObjectDataModel()
    {
      m_source = new ObjectReferenceSource();
      // The loader is built over the same source instance that Source returns.
      m_featureLoader = new ObjectPageLoader(m_source);
    }

    public ObjectDataContentMode ContentMode
    {
      get { return m_contentMode; }
      set
      {
        if (m_contentMode != value)
        {
          m_contentMode = value;
          ContentModeChanged?.Invoke(this, EventArgs.Empty);
        }
      }
    }

    public event EventHandler ContentModeChanged;
    public event EventHandler HistoryChanged;

    public ObjectReferenceSource Source { get { return m_source; } }
    /// <summary>
    /// The stack itself is returned, and nothing here raises HistoryChanged on a push or pop, so
    /// callers that edit it must call NotifyHistoryChanged.
    /// </summary>
    public Stack<DrillDownEntry> History { get { return m_history; } }
    public ObjectPageLoader FeatureLoader {  get { return m_featureLoader; } }

    public ObjectSelection Selection { get { return Source.Selection; } }

    public string GetDescription()
    {
      // Without a factory the description is empty, so GetNoConentDescription then gives "No
      // found." with two spaces.
      if (m_source.Factory == null)
        return string.Empty;

      ObjectSelection selection = Selection;

      StringBuilder description = new StringBuilder();
      if (ContentMode == ObjectDataContentMode.Parents)
        description.Append("parent objects");
      else
        description.Append("objects");

      if (selection.ObjectType != null)
      {
        description.Append($" of type {ObjectTypes.GetName(selection.ObjectType.Value)}");
      }
      else if (ContentMode == ObjectDataContentMode.Parents)
      {
        // With no type filter in Parents mode, every parent type is listed, and the last one is
        // joined with "or": types A, B, C give " of type A, B or C".
        description.Append(" of type ");
        description.Append(string.Join(", ",
          ObjectTypes.AllParentObjects.Take(ObjectTypes.AllParentObjects.Length - 1).Select(ObjectTypes.GetName)));
        description.Append($" or {ObjectTypes.GetName(ObjectTypes.AllParentObjects.Last())}");
      }
      IEnumerable<string> tags = selection.Tags;
      if (tags != null && tags.Any())
      {
        // The tags are quoted and materialised once, so the repeated Count and ElementAt calls
        // below do not re-run the projection.
        tags = tags.Select(tag => "'" + tag + "'").ToArray();
        if(tags.Count() == 1)
        {
          description.Append(" with tag ");
          description.Append(tags.ElementAt(0));
        }
        else
        {
          description.Append(" with tags ");
          description.Append(string.Join(", ", tags.Take(tags.Count() - 1)));
          // AllTags picks the conjunction: tags x, y, z give "'x', 'y' and 'z'" when all are
          // required and "'x', 'y' or 'z'" otherwise.
          description.Append(selection.AllTags ? " and " : " or ");
          description.Append(tags.ElementAt(tags.Count() - 1));
        }

      }
      if (selection.Z != null && selection.T != null)
      {
        // Z and T are zero-based and are shown one-based: Z 0 with T 2 gives " on plane 1, time
        // point 3".
        description.Append($" on plane {selection.Z + 1}, time point {selection.T + 1}");
      }
      else if (selection.Z != null)
      {
        description.Append($" on plane {selection.Z + 1}");
      }
      else if (selection.T != null)
      {
        description.Append($" on time point {selection.T + 1}");
      }
      if (selection.ParentIds != null)
      {
        description.Append(" for selected parents");
      }

      return description.ToString();
    }

    public string GetNoConentDescription()
    {
      ObjectSelection selection = Selection;
      // In all-tags mode with more tags than AllTagsLimit, a fixed limit message replaces the
      // usual "No ... found." text.
      if (selection.AllTags && selection.Tags != null && selection.Tags.Length > objectstore.Selection.AllTagsLimit)
      {
        return $"Unable to load objects.\r\nThe maximum number of tags is {objectstore.Selection.AllTagsLimit} when searching for objects with multiple tags.";
      }
      return "No " + GetDescription() + " found.";
    }

    public void NotifyHistoryChanged()
    {
      HistoryChanged?.Invoke(this, EventArgs.Empty);
    }
  }
}
