/*
 * Creates descriptors for the pixel projection compactness feature. Custom descriptors come from
 * JSON text or from a parameter object, and any input that does not yield a parameter record
 * produces null. CreateDefaultInstances yields one descriptor for each DescriptorType.
 * GenerateFactoryDescriptorInfo maps each type to an id, a display name and a matching pixel
 * preset.
 */
using calnera.objectstore.features;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace calnera.objectstore.featureprovider
{
  public class CompactnessProjectionZPixelFeatureDescriptorFactory :
    FeatureDescriptorFactory<CompactnessProjectionZPixelFeature>
  {
    /// <summary>
    /// Selects which preset GenerateFactoryDescriptorInfo returns; each value has its own id
    /// suffix.
    /// </summary>
    public enum DescriptorType
    {
      Voxel,
      Mesh,
      Crofton,
      CroftonFilledHoles
    }
    public CompactnessProjectionZPixelFeatureDescriptorFactory() : base(ID, "Compactness Projection (XY/Z, Pixel)")
    {

    }

    public override string Category => "Segments";

    public override string Description => "Compactness Projection (XY/Z, Pixel) based on a specific area and perimeter feature";

    /// <summary>
    /// Returns null when the parameter text cannot be parsed, so no descriptor gets a null
    /// parameter this way.
    /// </summary>
    public override ICustomFeatureDescriptor<CompactnessProjectionZPixelFeature> CreateFromJson(string featureId, string name, string parameter, string version)
    {
      var parsedParameter = CompactnessProjectionZParameter.FromJSON(parameter);
      if (parsedParameter == null)
      {
        return null;
      }

      return CreateDescriptor(featureId, name, parsedParameter);
    }

    public override ICustomFeatureDescriptor<CompactnessProjectionZPixelFeature> CreateFromObject(string featureId, string name, object parameter)
    {
      // The as cast yields null both for a null argument and for any other type, and both cases
      // return null.
      var parsedParameter = parameter as CompactnessProjectionZParameter;
      if (parsedParameter == null)
      {
        return null;
      }

      return CreateDescriptor(featureId, name, parsedParameter);
    }

    public ICustomFeatureDescriptor<CompactnessProjectionZPixelFeature> CreateDescriptor(string featureId, string name, CompactnessProjectionZParameter parsedParameter)
    {
      return new CompactnessProjectionZPixelFeatureDescriptor(featureId, name, parsedParameter);
    }

    /// <summary>
    /// The iterator is lazy and yields four descriptors in the fixed order Voxel, Mesh, Crofton,
    /// CroftonFilledHoles.
    /// </summary>
    public override IEnumerable<ICustomFeatureDescriptor<CompactnessProjectionZPixelFeature>> CreateDefaultInstances()
    {
      (var id0, var name0, var parameter0) = GenerateFactoryDescriptorInfo(DescriptorType.Voxel);
      yield return new CompactnessProjectionZPixelFeatureDescriptor(id0, name0, parameter0);
      
      (var id1, var name1, var parameter1) = GenerateFactoryDescriptorInfo(DescriptorType.Mesh);
      yield return new CompactnessProjectionZPixelFeatureDescriptor(id1, name1, parameter1);

      (var id2, var name2, var parameter2) = GenerateFactoryDescriptorInfo(DescriptorType.Crofton);
      yield return new CompactnessProjectionZPixelFeatureDescriptor(id2, name2, parameter2);

      (var id3, var name3, var parameter3) = GenerateFactoryDescriptorInfo(DescriptorType.CroftonFilledHoles);
      // The object initializer runs after the constructor, so this category list replaces the
      // constructor's Advanced-only list.
      yield return new CompactnessProjectionZPixelFeatureDescriptor(id3, name3, parameter3) { Categories = new[] { "Advanced", "WithoutHoles" } };
    }

    /// <summary>
    /// Each id appends a suffix to ID, so Voxel becomes
    /// "calnera.analysis.features.compactness-pixel.voxel".
    /// </summary>
    public static (string id, string name, CompactnessProjectionZParameter parameters) GenerateFactoryDescriptorInfo(DescriptorType descriptorType)
    {
      switch (descriptorType)
      {
        case DescriptorType.Voxel:
          return (
            $"{ID}.voxel",
            "Compactness Projection (XY/Z, Pixel, Voxel)",
            CompactnessProjectionZParameter.CreateForVoxelPixel()
            );

        case DescriptorType.Mesh:
          return (
            $"{ID}.mesh",
            "Compactness Projection (XY/Z, Pixel, Mesh)",
            CompactnessProjectionZParameter.CreateForMeshPixel()
            );

        case DescriptorType.Crofton:
          return (
            $"{ID}.crofton",
            "Compactness Projection (XY/Z, Pixel, Crofton)",
            CompactnessProjectionZParameter.CreateForCroftonPixel()
            );

        case DescriptorType.CroftonFilledHoles:
          return (
            $"{ID}.crofton-without-holes",
            "Compactness Projection (XY/Z, Pixel, Filled Holes, Crofton)",
            CompactnessProjectionZParameter.CreateForCroftonWithoutHolesPixel()
            );

        // Reached only by enum values outside the four named members, for example a cast integer.
        default:
          throw new ArgumentOutOfRangeException(nameof(descriptorType), descriptorType, null);
      }
    }

    /// <summary>
    /// Also returned by each descriptor's FactoryID, which links descriptors back to this factory.
    /// </summary>
    public const string ID = "calnera.analysis.features.compactness-pixel";
  }
}
