/*
 * Stores the settings of one chart button: a name, a selection state, two colour strings and
 * whether the second colour is shown. Each of these is read and written through the MetadataStore
 * under the schema path DynamicsProfilerChartButtonBarSettingsMetadata.
 */
using Zenlelio.Micro.SharedPatterns.Collections;

namespace Zenlelio.Micro.Metadata;

public class DynamicsProfilerChartButtonBarSettingsMetadata : MetadataStore
{
  private static readonly string[] SchemaPaths = new string[1] { "DynamicsProfilerChartButtonBarSettingsMetadata" };

  private static class Keys
  {
    public const string Name = "Name";

    public const string IsSelected = "IsSelected";

    public const string Color1 = "Color1";

    public const string Color2 = "Color2";

    public const string DefaultColor1 = "DefaultColor1";

    public const string DefaultColor2 = "DefaultColor2";

    public const string IsSecondColorVisible = "IsSecondColorVisible";
  }

  /// <summary>
  /// A plain auto-property, kept on this object rather than going through GetValue and SetValue
  /// like the other settings.
  /// </summary>
  public string Id { get; set; }

  public string Name
  {
    get
    {
      // An unset name reads as an empty string, not null.
      return GetValue("Name", string.Empty);
    }
    set
    {
      SetValue("Name", value);
    }
  }

  public bool IsSelected
  {
    get
    {
      return GetValue("IsSelected", defaultValue: false);
    }
    set
    {
      SetValue("IsSelected", value);
    }
  }

  public string Color1
  {
    get
    {
      // The default handed to GetValue is the literal text "DefaultColor1", the same string as the
      // DefaultColor1 key name. Color2 does the same with "DefaultColor2".
      return GetValue("Color1", "DefaultColor1");
    }
    set
    {
      SetValue("Color1", value);
    }
  }

  public string Color2
  {
    get
    {
      return GetValue("Color2", "DefaultColor2");
    }
    set
    {
      SetValue("Color2", value);
    }
  }

  public bool IsSecondColorVisible
  {
    get
    {
      return GetValue("IsSecondColorVisible", defaultValue: false);
    }
    set
    {
      SetValue("IsSecondColorVisible", value);
    }
  }

  protected override string[] GetSchemaPath()
  {
    return SchemaPaths;
  }
}
