/*
 * Groups the correlation, diffusion and flow view settings as three child stores, each created
 * only when first asked for. The property getters create a child on demand. The Has properties,
 * cloning and saving all read the backing fields instead, so an untouched child stays null through
 * a clone and is passed as null when saving. Loading goes through the getters, so an element found
 * in storage creates the matching child before its data is loaded into it.
 */
namespace Zenlelio.Micro.Metadata;

public class DynamicsProfilerViewerSettingsMetadata : MetadataStore
{
  private static readonly string[] SchemaPaths = new string[1] { "DynamicsProfilerViewerSettings" };

  /// <summary>
  /// Null until the getter or the setter assigns it. HasCorrelationViewSettings reports which state
  /// it is in.
  /// </summary>
  private CorrelationViewSettingsMetadata correlationViewSettings;

  private DiffusionViewSettingsMetadata diffusionViewSettings;

  private FlowViewSettingsMetadata flowViewSettings;

  private static class Keys
  {
    public const string CorrelationViewSettings = "CorrelationViewSettings";

    public const string DiffusionViewSettings = "DiffusionViewSettings";

    public const string FlowViewSettings = "FlowViewSettings";
  }

  /// <summary>
  /// Lets callers test for the child without creating it, which reading the property would do.
  /// </summary>
  public bool HasCorrelationViewSettings => correlationViewSettings != null;

  public CorrelationViewSettingsMetadata CorrelationViewSettings
  {
    get
    {
      return correlationViewSettings ?? (correlationViewSettings = new CorrelationViewSettingsMetadata());
    }
    set
    {
      // Accepts null, which resets the child so that the next get creates a fresh default
      // instance.
      correlationViewSettings = value;
    }
  }

  public bool HasDiffusionViewSettings => diffusionViewSettings != null;

  public DiffusionViewSettingsMetadata DiffusionViewSettings
  {
    get
    {
      return diffusionViewSettings ?? (diffusionViewSettings = new DiffusionViewSettingsMetadata());
    }
    set
    {
      diffusionViewSettings = value;
    }
  }

  public bool HasFlowViewSettings => flowViewSettings != null;

  public FlowViewSettingsMetadata FlowViewSettings
  {
    get
    {
      return flowViewSettings ?? (flowViewSettings = new FlowViewSettingsMetadata());
    }
    set
    {
      flowViewSettings = value;
    }
  }

  protected override void AddClonedItems(MetadataStore store)
  {
    base.AddClonedItems(store);
    if (store is DynamicsProfilerViewerSettingsMetadata { } dynamicsProfilerViewerSettingsMetadata)
    {
      // Only existing children are cloned, so a child that is null in the original stays null in
      // the copy.
      if (correlationViewSettings != null)
      {
        dynamicsProfilerViewerSettingsMetadata.correlationViewSettings = (CorrelationViewSettingsMetadata)correlationViewSettings.Clone();
      }
      if (diffusionViewSettings != null)
      {
        dynamicsProfilerViewerSettingsMetadata.diffusionViewSettings = (DiffusionViewSettingsMetadata)diffusionViewSettings.Clone();
      }
      if (flowViewSettings != null)
      {
        dynamicsProfilerViewerSettingsMetadata.flowViewSettings = (FlowViewSettingsMetadata)flowViewSettings.Clone();
      }
    }
  }

  protected override bool LoadSingleElement(IXStorage st1)
  {
    // Base-class elements are handled first, and unmatched names fall through to the child cases.
    if (base.LoadSingleElement(st1))
    {
      return true;
    }
    switch (st1.Name)
    {
      case "CorrelationViewSettings":
        // The getter creates the child if needed, so the data always has an instance to load into.
        st1.LoadElementData(CorrelationViewSettings);
        break;
      case "DiffusionViewSettings":
        st1.LoadElementData(DiffusionViewSettings);
        break;
      case "FlowViewSettings":
        st1.LoadElementData(FlowViewSettings);
        break;
      default:
        return false;
    }
    return true;
  }

  protected override void SaveToXmlCore(IXStorage st)
  {
    base.SaveToXmlCore(st);
    // Passes the fields rather than the properties, so saving never creates empty children.
    st.SaveElementDataOrRemoveElement("CorrelationViewSettings", correlationViewSettings);
    st.SaveElementDataOrRemoveElement("DiffusionViewSettings", diffusionViewSettings);
    st.SaveElementDataOrRemoveElement("FlowViewSettings", flowViewSettings);
  }

  protected override string[] GetSchemaPath()
  {
    return SchemaPaths;
  }
}
