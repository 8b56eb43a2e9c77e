/*
 * Holds a serializable parameter record that names two source features and which value index to
 * read from each: one supplies an area and one a perimeter. ApplyMapping rewrites both feature ids
 * through a mapping, FromJSON turns JSON text into the record, and static presets build fixed id
 * and index combinations. Descriptors read these ids and indices to declare their dependencies and
 * to pick the values they combine.
 */
using calnera.objectstore.features;
using Newtonsoft.Json;
using System;

namespace calnera.objectstore.featureprovider
{
  public record CompactnessProjectionZParameter : CustomFeatureParameter
  {
    public string FeatureArea { get; set; }
    /// <summary>
    /// Index into the area feature's values; a descriptor returns no result when it is negative or
    /// not below that feature's value count.
    /// </summary>
    public int ValueArea { get; set; }
    public string FeaturePerimeter { get; set; }
    /// <summary>
    /// Index into the perimeter feature's values, bounds-checked the same way as ValueArea.
    /// </summary>
    public int ValuePerimeter { get; set; }
    public bool CanRename { get; set; }

    /// <summary>
    /// The with expression yields a copy in which only the two feature ids pass through the
    /// mapping, while both indices and CanRename are kept.
    /// </summary>
    public override CustomFeatureParameter ApplyMapping(CustomFeatureMapping mapping)
    {
      return this with
      {
        FeatureArea = mapping.GetMappedFeature(FeatureArea),
        FeaturePerimeter = mapping.GetMappedFeature(FeaturePerimeter)
      };
    }

    public static CompactnessProjectionZParameter FromJSON(string json)
    {
      // Any exception from malformed JSON is swallowed, so callers receive null rather than an
      // exception and must check for it.
      try
      {
        return JsonConvert.DeserializeObject<CompactnessProjectionZParameter>(json);
      }
      catch (Exception)
      {
      }

      return null;
    }

    public static CompactnessProjectionZParameter CreateForCrofton()
    {
      return new CompactnessProjectionZParameter
      {
        CanRename = false, FeatureArea = "calnera.analysis.features.projected-properties", ValueArea = 0,
        FeaturePerimeter = "calnera.analysis.features.crofton", ValuePerimeter = 0
      };
    }

    public static CompactnessProjectionZParameter CreateForCroftonWithoutHoles()
    {
      return new CompactnessProjectionZParameter
      {
        CanRename = false, FeatureArea = "calnera.analysis.features.projected-properties-without-holes", ValueArea = 0,
        FeaturePerimeter = "calnera.analysis.features.crofton-without-holes", ValuePerimeter = 0
      };
    }

    /// <summary>
    /// The pixel Crofton presets read index 2 of the Crofton feature, whereas the non-pixel Crofton
    /// presets read index 0.
    /// </summary>
    public static CompactnessProjectionZParameter CreateForCroftonPixel()
    {
      return new CompactnessProjectionZParameter
      {
        CanRename = false, FeatureArea = "calnera.analysis.features.projected-properties-pixel", ValueArea = 0,
        FeaturePerimeter = "calnera.analysis.features.crofton", ValuePerimeter = 2
      };
    }

    public static CompactnessProjectionZParameter CreateForCroftonWithoutHolesPixel()
    {
      return new CompactnessProjectionZParameter
      {
        CanRename = false, FeatureArea = "calnera.analysis.features.projected-properties-pixel-without-holes", ValueArea = 0,
        FeaturePerimeter = "calnera.analysis.features.crofton-without-holes", ValuePerimeter = 2
      };
    }

    /// <summary>
    /// The voxel presets take both values from one feature: area from index 0 and perimeter from
    /// index 1.
    /// </summary>
    public static CompactnessProjectionZParameter CreateForVoxel()
    {
      return new CompactnessProjectionZParameter
      {
        CanRename = false, FeatureArea = "calnera.analysis.features.projected-properties", ValueArea = 0,
        FeaturePerimeter = "calnera.analysis.features.projected-properties", ValuePerimeter = 1
      };
    }

    /// <summary>
    /// The mesh presets also share one feature for both values, reading area at index 3 and
    /// perimeter at index 4.
    /// </summary>
    public static CompactnessProjectionZParameter CreateForMesh()
    {
      return new CompactnessProjectionZParameter
      {
        CanRename = false, FeatureArea = "calnera.analysis.features.projected-properties", ValueArea = 3,
        FeaturePerimeter = "calnera.analysis.features.projected-properties", ValuePerimeter = 4
      };
    }

    public static CompactnessProjectionZParameter CreateForMeshPixel()
    {
      return new CompactnessProjectionZParameter
      {
        CanRename = false, FeatureArea = "calnera.analysis.features.projected-properties-pixel", ValueArea = 3,
        FeaturePerimeter = "calnera.analysis.features.projected-properties-pixel", ValuePerimeter = 4
      };
    }

    public static CompactnessProjectionZParameter CreateForVoxelPixel()
    {
      return new CompactnessProjectionZParameter
      {
        CanRename = false, FeatureArea = "calnera.analysis.features.projected-properties-pixel", ValueArea = 0,
        FeaturePerimeter = "calnera.analysis.features.projected-properties-pixel", ValuePerimeter = 1
      };
    }
  }
}
