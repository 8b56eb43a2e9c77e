/*
 * Persists diffusion view settings: four scalar values held in the MetadataStore under
 * DiffusionViewSettings, plus a button bar collection kept in its own property. The save, load and
 * clone hooks are overridden to handle that collection. Saving writes the base values first and
 * then the collection. Loading lets the base class claim an element before this class checks for
 * ButtonBarSettings, and cloning gives the copy its own collection.
 */
using Zenlelio.Micro.SharedPatterns.Collections;

namespace Zenlelio.Micro.Metadata;

public class DiffusionViewSettingsMetadata : MetadataStore
{
  private static readonly string[] SchemaPaths = new string[1] { "DiffusionViewSettings" };

  private static class Keys
  {
    public const string IsNormalizeActive = "IsNormalizeActive";

    public const string IsBinningEnabled = "IsBinningEnabled";

    public const string SelectedSunsetDiagram = "SelectedSunsetDiagram";

    public const string PaletteName = "PaletteName";

    public const string ButtonBarSettings = "ButtonBarSettings";
  }

  /// <summary>
  /// Starts with two default button bar entries. Loading fills this same instance rather than
  /// assigning a new one.
  /// </summary>
  public DynamicsProfilerButtonBarSettingsMetadataCollection ButtonBarSettings { get; set; } = new DynamicsProfilerButtonBarSettingsMetadataCollection
  {
    new DynamicsProfilerChartButtonBarSettingsMetadata(),
    new DynamicsProfilerChartButtonBarSettingsMetadata()
  };


  public bool IsNormalizeActive
  {
    get
    {
      return GetValue("IsNormalizeActive", defaultValue: false);
    }
    set
    {
      SetValue("IsNormalizeActive", value);
    }
  }

  public bool IsBinningEnabled
  {
    get
    {
      return GetValue("IsBinningEnabled", defaultValue: false);
    }
    set
    {
      SetValue("IsBinningEnabled", value);
    }
  }

  public string SelectedSunsetDiagram
  {
    get
    {
      return GetValue("SelectedSunsetDiagram", "Inner Elements");
    }
    set
    {
      SetValue("SelectedSunsetDiagram", value);
    }
  }

  public string PaletteName
  {
    get
    {
      return GetValue("PaletteName", "Heatmap");
    }
    set
    {
      SetValue("PaletteName", value);
    }
  }

  protected override void SaveToXmlCore(IXStorage st)
  {
    base.SaveToXmlCore(st);
    // An empty collection is not written at all, so an instance with no button bars saves no
    // ButtonBarSettings element.
    if (!ButtonBarSettings.IsNullOrEmpty())
    {
      // The count is written as the element value before the items are saved into the same element
      // name.
      st.SetElementValue("ButtonBarSettings", ButtonBarSettings.Count);
      st.SaveElementData("ButtonBarSettings", ButtonBarSettings);
    }
  }

  protected override bool LoadSingleElement(IXStorage st1)
  {
    // Elements the base class recognises are consumed there, and only the rest reach the switch.
    if (base.LoadSingleElement(st1))
    {
      return true;
    }
    switch (st1.Name)
    {
      case "ButtonBarSettings":
        st1.LoadElementData(ButtonBarSettings);
        break;
      default:
        // False tells the caller that this element was not handled here.
        return false;
    }
    return true;
  }

  protected override void AddClonedItems(MetadataStore store)
  {
    base.AddClonedItems(store);
    if (store is DiffusionViewSettingsMetadata { } diffusionViewSettingsMetadata)
    {
      // Replaces the copy's collection with a deep clone, so edits to either store's button bars
      // do not reach the other.
      diffusionViewSettingsMetadata.ButtonBarSettings = ButtonBarSettings.Clone();
    }
  }

  protected override string[] GetSchemaPath()
  {
    return SchemaPaths;
  }
}
