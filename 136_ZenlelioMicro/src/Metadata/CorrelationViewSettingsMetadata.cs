/*
 * Persists the settings of a correlation view as named values in a MetadataStore, under the schema
 * path CorrelationViewSettings. Each property getter reads its key through GetValue with a
 * built-in default, and each setter writes it back through SetValue. Nothing is cached in fields,
 * so every read goes to the store. The viewport origin is the one property that spans two stored
 * values, kept as separate X and Y doubles.
 */
using Zenlelio.Micro.SharedPatterns.PixelUnits;

namespace Zenlelio.Micro.Metadata;

public class CorrelationViewSettingsMetadata : MetadataStore
{
  /// <summary>
  /// Returned as-is by GetSchemaPath, so every instance hands out this one shared array.
  /// </summary>
  private static readonly string[] SchemaPaths = new string[1] { "CorrelationViewSettings" };

  private static class Keys
  {
    public const string IsDustFilterActive = "IsDustFilterActive";

    public const string DustFilterValue = "DustFilterValue";

    public const string IsDetrendingFilterActive = "IsDetrendingFilterActive";

    public const string DetrendingFilterValue = "DetrendingFilterValue";

    public const string IsNormalizeActive = "IsNormalizeActive";

    public const string SelectedChartType = "SelectedChartType";

    public const string SpotReferenceImageKind = "SpotReferenceImageKind";

    public const string SynchronizedZoom = "SynchronizedZoom";

    public const string SynchronizedViewportOriginX = "SynchronizedViewportOriginX";

    public const string SynchronizedViewportOriginY = "SynchronizedViewportOriginY";
  }

  public bool IsDustFilterActive
  {
    get
    {
      return GetValue("IsDustFilterActive", defaultValue: false);
    }
    set
    {
      SetValue("IsDustFilterActive", value);
    }
  }

  public double DustFilterValue
  {
    get
    {
      // The default handed to GetValue is 0.8, and it does not depend on whether
      // IsDustFilterActive is set.
      return GetValue("DustFilterValue", 0.8);
    }
    set
    {
      SetValue("DustFilterValue", value);
    }
  }

  public bool IsDetrendingFilterActive
  {
    get
    {
      return GetValue("IsDetrendingFilterActive", defaultValue: false);
    }
    set
    {
      SetValue("IsDetrendingFilterActive", value);
    }
  }

  public double DetrendingFilterValue
  {
    get
    {
      // The default handed to GetValue is 500.0, so this reads as 500 even while the detrending
      // flag reads false.
      return GetValue("DetrendingFilterValue", 500.0);
    }
    set
    {
      SetValue("DetrendingFilterValue", value);
    }
  }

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

  public string SelectedChartType
  {
    get
    {
      return GetValue("SelectedChartType", "CountRateChart");
    }
    set
    {
      SetValue("SelectedChartType", value);
    }
  }

  public string SpotReferenceImageKind
  {
    get
    {
      return GetValue("SpotReferenceImageKind", "PostExperiment");
    }
    set
    {
      SetValue("SpotReferenceImageKind", value);
    }
  }

  public double SynchronizedZoom
  {
    get
    {
      return GetValue("SynchronizedZoom", 1.0);
    }
    set
    {
      SetValue("SynchronizedZoom", value);
    }
  }

  /// <summary>
  /// Stored as two doubles under separate X and Y keys. The getter builds a new
  /// FractionalPixelPoint on each read, so changing the returned point does not write anything back
  /// to the store.
  /// </summary>
  public FractionalPixelPoint SynchronizedViewportOrigin
  {
    get
    {
      return new FractionalPixelPoint(GetValue("SynchronizedViewportOriginX", 0.0), GetValue("SynchronizedViewportOriginY", 0.0));
    }
    set
    {
      // X and Y are cast to double before storing, which matches the double reads with 0.0
      // defaults in the getter.
      SetValue("SynchronizedViewportOriginX", (double)value.X);
      SetValue("SynchronizedViewportOriginY", (double)value.Y);
    }
  }

  protected override string[] GetSchemaPath()
  {
    return SchemaPaths;
  }
}
