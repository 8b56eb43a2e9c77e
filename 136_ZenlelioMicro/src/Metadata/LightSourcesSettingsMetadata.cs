using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Metadata
{
  /// <summary>
  /// Defines a metadata object that represents the collection of <see cref="LightSourceSettingsMetadata"/> objects in a channel.
  /// </summary>
  public class LightSourcesSettingsMetadata : Collection<LightSourceSettingsMetadata>, IXPersistable
  {
    #region Methods

    /// <summary>
    /// Creates a new collection containing clones of all items of this collection.
    /// </summary>
    /// <remarks>
    /// Invoke <see cref="MetadataStore.BeginChanges"/> on the item to avoid extra processing cycles.
    /// </remarks>
    public LightSourcesSettingsMetadata Clone()
    {
      var clone = new LightSourcesSettingsMetadata();
      foreach (var filter in this)
      {
        clone.Add(filter.Clone());
      }

      return clone;
    }
    #endregion Methods

    #region IXPersistable members

    /// <summary>
    /// Saves the contents of a metadata object to an object's XML subtree.
    /// </summary>
    /// <param name = "st">The xml storage element where the metadata object is saved to.</param>
    public void SaveToXml(IXStorage st)
    {
      // Existing child nodes are removed first, so the saved list matches this collection exactly.
      st.RemoveNodes();
      foreach (var channel in this)
      {
        st.SaveAddElementData("LightSourceSettings", channel);
      }
    }

    /// <summary>
    /// Loads the contents of a metadata object from an object's XML subtree.
    ///
    /// If the object is not found then the Metadata object is reset to a default state.
    /// </summary>
    /// <param name="st">The xml storage element where the metadata is loaded from.</param>
    public void LoadFromXml(IXStorage st)
    {
      // The collection is emptied first, so it ends up empty if no elements are found.
      Clear();
      foreach (var node in st.GetElements("LightSourceSettings"))
      {
        var channel = new LightSourceSettingsMetadata();
        // Each item loads directly from its own node, in document order.
        channel.LoadFromXml(node);
        Add(channel);
      }
    }
    #endregion IXPersistable members

  }
}
