/*
 * Ordered collection of chart button bar settings that can produce a deep copy of itself. It
 * persists itself as repeated child elements named DynamicsProfilerChartButtonBarSettingsMetadata.
 */
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Metadata;

public class DynamicsProfilerButtonBarSettingsMetadataCollection : Collection<DynamicsProfilerChartButtonBarSettingsMetadata>, IXPersistable
{
  private static class Keys
  {
    public const string ButtonBarElementName = "DynamicsProfilerChartButtonBarSettingsMetadata";
  }

  public DynamicsProfilerButtonBarSettingsMetadataCollection Clone()
  {
    DynamicsProfilerButtonBarSettingsMetadataCollection dynamicsProfilerButtonBarSettingsMetadataCollection = new DynamicsProfilerButtonBarSettingsMetadataCollection();
    foreach (DynamicsProfilerChartButtonBarSettingsMetadata item in this)
    {
      // Each item is cloned and cast back, so the new collection shares no item instances with
      // this one.
      dynamicsProfilerButtonBarSettingsMetadataCollection.Add((DynamicsProfilerChartButtonBarSettingsMetadata)item.Clone());
    }
    return dynamicsProfilerButtonBarSettingsMetadataCollection;
  }

  public void LoadFromXml(IXStorage st)
  {
    // Clearing first means a load replaces existing entries, such as defaults seeded by an owner,
    // instead of appending to them.
    Clear();
    foreach (IXStorage element in st.GetElements("DynamicsProfilerChartButtonBarSettingsMetadata"))
    {
      DynamicsProfilerChartButtonBarSettingsMetadata item = new DynamicsProfilerChartButtonBarSettingsMetadata();
      item.LoadFromXml(element);
      Add(item);
    }
  }

  public void SaveToXml(IXStorage st)
  {
    // Existing child nodes are removed first, so items deleted from the collection do not remain
    // in the saved element.
    st.RemoveNodes();
    foreach (DynamicsProfilerChartButtonBarSettingsMetadata item in this)
    {
      // One element is written per item, in collection order, which is the order LoadFromXml
      // rebuilds them in.
      st.SaveAddElementData("DynamicsProfilerChartButtonBarSettingsMetadata", item);
    }
  }
}
