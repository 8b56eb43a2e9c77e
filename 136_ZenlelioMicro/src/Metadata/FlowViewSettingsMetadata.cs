/*
 * Persists flow view settings: a flag for showing fitted curves, held in the MetadataStore under
 * FlowViewSettings, plus a button bar collection. The save, load and clone overrides handle that
 * collection alongside the base values.
 */
using Zenlelio.Micro.SharedPatterns.Collections;

namespace Zenlelio.Micro.Metadata;

public class FlowViewSettingsMetadata : MetadataStore
{
  private static readonly string[] SchemaPaths = new string[1] { "FlowViewSettings" };

  private static class Keys
  {
    /// <summary>
    /// The constant's name differs from its value. The stored key is ShowFittedCurvesVisible, which
    /// is the string the property uses.
    /// </summary>
    public const string FittedCurvesVisible = "ShowFittedCurvesVisible";

    public const string ButtonBarSettings = "ButtonBarSettings";
  }

  /// <summary>
  /// Starts empty, unlike the diffusion view, which seeds two entries.
  /// </summary>
  public DynamicsProfilerButtonBarSettingsMetadataCollection ButtonBarSettings { get; set; } = new DynamicsProfilerButtonBarSettingsMetadataCollection();


  public bool ShowFittedCurvesVisible
  {
    get
    {
      return GetValue("ShowFittedCurvesVisible", defaultValue: false);
    }
    set
    {
      SetValue("ShowFittedCurvesVisible", value);
    }
  }

  protected override void SaveToXmlCore(IXStorage st)
  {
    base.SaveToXmlCore(st);
    // Nothing is written for an empty collection. Otherwise the count goes in as the element value
    // before the items.
    if (!ButtonBarSettings.IsNullOrEmpty())
    {
      st.SetElementValue("ButtonBarSettings", ButtonBarSettings.Count);
      st.SaveElementData("ButtonBarSettings", ButtonBarSettings);
    }
  }

  protected override bool LoadSingleElement(IXStorage st1)
  {
    if (base.LoadSingleElement(st1))
    {
      return true;
    }
    switch (st1.Name)
    {
      case "ButtonBarSettings":
        {
          st1.LoadElementData(ButtonBarSettings);
          // Returns straight from the case. Any other name falls to default and is reported as
          // unhandled.
          return true;
        }
      default:
        return false;
    }
  }

  protected override void AddClonedItems(MetadataStore store)
  {
    base.AddClonedItems(store);
    if (store is FlowViewSettingsMetadata { } flowViewSettingsMetadata)
    {
      flowViewSettingsMetadata.ButtonBarSettings = ButtonBarSettings.Clone();
    }
  }

  protected override string[] GetSchemaPath()
  {
    return SchemaPaths;
  }
}
