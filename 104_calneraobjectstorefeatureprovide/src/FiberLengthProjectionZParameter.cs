/*
 * Holds the settings that name an area feature and a perimeter feature, each paired with an
 * integer, plus a rename flag. ApplyMapping passes both feature names through a
 * CustomFeatureMapping and keeps the rest. FromJSON reads an instance with Newtonsoft.Json. The
 * four factory methods build presets that use one feature ID for both names: the pixel variants
 * differ only in that ID, and the voxel and mesh variants differ only in the integer pair.
 */
using System;
using calnera.objectstore.features;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace calnera.objectstore.featureprovider;

public record FiberLengthProjectionZParameter : CustomFeatureParameter
{
    #region Public
    public string? FeatureArea { get; set; }
    public int ValueArea { get; set; }
    public string? FeaturePerimeter { get; set; }
    public int ValuePerimeter { get; set; }
    public bool CanRename { get; set; } 
    #endregion

    public override CustomFeatureParameter ApplyMapping(CustomFeatureMapping mapping)
    {
        // The with expression returns a new record and leaves this one unchanged; ValueArea,
        // ValuePerimeter and CanRename are copied as they are.
        return this with 
        { 
            FeatureArea = mapping.GetMappedFeature(FeatureArea),
            FeaturePerimeter = mapping.GetMappedFeature(FeaturePerimeter)
        };
    }

    /// <summary>
    /// creates an instance from a JSON string, or null if the string cannot be read
    /// </summary>
    /// <returns></returns>
    public static FiberLengthProjectionZParameter? FromJSON(string json)
    {
        // Any exception while reading turns into null, so a caller cannot tell malformed JSON from
        // other failures and must check for null.
        try
        {
            return JsonConvert.DeserializeObject<FiberLengthProjectionZParameter>(json);
        }
        catch (Exception)
        {
            // Handle deserialization errors
            return null;
        }
    }


    /// <summary>
    /// Voxel presets pair the features with 0 and 1, while the mesh presets below use 3 and 4.
    /// </summary>
    public static FiberLengthProjectionZParameter CreateForVoxel()
    {
        return new FiberLengthProjectionZParameter
        {
            CanRename = false,
            FeatureArea = "calnera.analysis.features.projected-properties",
            ValueArea = 0,
            FeaturePerimeter = "calnera.analysis.features.projected-properties",
            ValuePerimeter = 1
        };
    }

    public static FiberLengthProjectionZParameter CreateForVoxelPixel()
    {
        return new FiberLengthProjectionZParameter
        {
            CanRename = false,
            FeatureArea = "calnera.analysis.features.projected-properties-pixel",
            ValueArea = 0,
            FeaturePerimeter = "calnera.analysis.features.projected-properties-pixel",
            ValuePerimeter = 1
        };
    }

    public static FiberLengthProjectionZParameter CreateForMesh()
    {
        return new FiberLengthProjectionZParameter
        {
            CanRename = false,
            FeatureArea = "calnera.analysis.features.projected-properties",
            ValueArea = 3,
            FeaturePerimeter = "calnera.analysis.features.projected-properties",
            ValuePerimeter = 4
        };
    }

    public static FiberLengthProjectionZParameter CreateForMeshPixel()
    {
        return new FiberLengthProjectionZParameter
        {
            CanRename = false,
            FeatureArea = "calnera.analysis.features.projected-properties-pixel",
            ValueArea = 3,
            FeaturePerimeter = "calnera.analysis.features.projected-properties-pixel",
            ValuePerimeter = 4
        };
    }


}
