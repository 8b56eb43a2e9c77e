/*
 * Describes a configurable compactness feature that reads three values from other registered
 * features and combines them. The first value comes from a fixed convex feature, and the parameter
 * record supplies the other two. Before computing anything, CreateInstance resolves each source
 * descriptor through the global registry and checks each index. It then builds the source
 * instances in order and returns null on a missing source, a bad index or cancellation. The
 * dependency members list the same three ids, so the host can order the computations.
 */
using calnera.objectstore.features;
using System;
using System.Collections.Generic;
using System.Threading;

namespace calnera.objectstore.featureprovider
{
  public class CompactnessProjectionZPixelFeatureDescriptor : 
    FeatureDescriptor<CompactnessProjectionZPixelFeature>,
    ICustomFeatureDescriptor<CompactnessProjectionZPixelFeature>,
    IFeatureDescriptor<CompactnessProjectionZPixelFeature>,
    IDependentFeatureDescriptor<CompactnessProjectionZPixelFeature>
  {
    /// <summary>
    /// Fixed value index read from the convex feature; CreateInstance checks that it exists before
    /// reading it.
    /// </summary>
    private const int ConvexPerimeterValue = 1;
    /// <summary>
    /// Set only by the three-argument constructor; the dependency members and CanRename read it.
    /// </summary>
    private CompactnessProjectionZParameter m_parameter;

    public CompactnessProjectionZPixelFeatureDescriptor(string featureId, string name, CompactnessProjectionZParameter parameter) : this(featureId, name)
    {
      this.m_parameter = parameter;
    }

    public CompactnessProjectionZPixelFeatureDescriptor(string id, string name) : base(id, name)
    {
      this.Categories = new[] { "Advanced" };
    }

    public override string Group => "Segments";
    public bool CanRename => m_parameter.CanRename;

    public string FactoryID => CompactnessProjectionZPixelFeatureDescriptorFactory.ID;

    /// <summary>
    /// The explicit interface member forwards to the public override, so both call paths share one
    /// computation.
    /// </summary>
    CompactnessProjectionZPixelFeature IFeatureDescriptor<CompactnessProjectionZPixelFeature>.CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
    {
      return CreateInstance(context, objectId, token);
    }

    public override ObjectParts GetRequiredParts()
    {
      return ObjectParts.Segmentation;
    }

    public override bool IsObjectSupported(byte objectTypeID)
    {
      if (objectTypeID == 30) return true;
      return false;
    }

    /// <summary>
    /// Returns three ids; when area and perimeter use the same feature, as in the mesh and voxel
    /// presets, the same id appears twice.
    /// </summary>
    string[] IDependentFeatureDescriptor<CompactnessProjectionZPixelFeature>.Dependencies
    {
      get
      {
        return new[]
        {
          "calnera.analysis.features.convex-projected-properties-pixel",
          m_parameter.FeatureArea,
          m_parameter.FeaturePerimeter
        };
      }
    }

    /// <summary>
    /// Lazily yields a (descriptor, member name) pair for each source and skips any id the registry
    /// does not know, so it can yield fewer than three pairs.
    /// </summary>
    IEnumerable<(IFeatureDescriptor<IFeature>, string)> IDependentFeatureDescriptor<CompactnessProjectionZPixelFeature>.MemberDependencies
    {
      get
      {
        var descriptor1 = FeatureRegistry.Instance.GetFeatureDescriptor("calnera.analysis.features.convex-projected-properties-pixel");
        if (descriptor1 != null)
        {
          yield return (descriptor1, descriptor1.GetMemberName(1));
        }

        var descriptor2 = FeatureRegistry.Instance.GetFeatureDescriptor(m_parameter.FeatureArea);
        if (descriptor2 != null)
        {
          yield return (descriptor2, descriptor2.GetMemberName(m_parameter.ValueArea));
        }

        var descriptor3 = FeatureRegistry.Instance.GetFeatureDescriptor(m_parameter.FeaturePerimeter);
        if (descriptor3 != null)
        {
          yield return (descriptor3, descriptor3.GetMemberName(m_parameter.ValuePerimeter));
        }
      }
    }

    /// <summary>
    /// Matches exactly the three ids returned by Dependencies.
    /// </summary>
    bool IDependentFeatureDescriptor<CompactnessProjectionZPixelFeature>.DependsOn(string featureId)
    {
      return "calnera.analysis.features.convex-projected-properties-pixel" == featureId || m_parameter.FeatureArea == featureId ||
             m_parameter.FeaturePerimeter == featureId;
    }

    CustomFeatureParameter ICustomFeatureDescriptor<CompactnessProjectionZPixelFeature>.Parameter => m_parameter;

    public void Rename(string name)
    {
      Name = name;
    }

    public override CompactnessProjectionZPixelFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
    {
      var convexHullArea = FeatureRegistry.Instance.GetFeatureDescriptor("calnera.analysis.features.convex-projected-properties-pixel");
      // All three lookups and index checks run before any instance is built, so an invalid
      // configuration costs no computation.
      if (convexHullArea == null || ConvexPerimeterValue >= convexHullArea.ValueCount)
      {
        return null;
      }

      var areaOwner = FeatureRegistry.Instance.GetFeatureDescriptor(m_parameter.FeatureArea);
      if (areaOwner == null || m_parameter.ValueArea < 0 || m_parameter.ValueArea >= areaOwner.ValueCount)
      {
        return null;
      }

      var perimeterOwner = FeatureRegistry.Instance.GetFeatureDescriptor(m_parameter.FeaturePerimeter);
      if (perimeterOwner == null || m_parameter.ValuePerimeter < 0 || m_parameter.ValuePerimeter >= perimeterOwner.ValueCount)
      {
        return null;
      }

      var convexHullFeature = convexHullArea.CreateInstance(context, objectId, token);
      if (token.IsCancellationRequested || convexHullFeature == null)
      {
        return null;
      }

      var areaFeature = areaOwner.CreateInstance(context, objectId, token);
      if (token.IsCancellationRequested || areaFeature == null)
      {
        return null;
      }

      // Reuses the area instance when both values come from one descriptor, which avoids computing
      // that feature a second time.
      var perimeterFeature = areaOwner == perimeterOwner ? areaFeature : perimeterOwner.CreateInstance(context, objectId, token);
      if (token.IsCancellationRequested || perimeterFeature == null)
      {
        return null;
      }

      // Example: area π, convex value 2π and perimeter 2π give RoundnessConvex 4π·π/(2π)² = 1,
      // Convexity 2π/2π = 1 and Diameter √(4π/π) = 2.
      var convexHullVolume = convexHullFeature.GetDoubleValue(ConvexPerimeterValue);
      var area = areaFeature.GetDoubleValue(m_parameter.ValueArea);
      var perimeter = perimeterFeature.GetDoubleValue(m_parameter.ValuePerimeter);

      return new CompactnessProjectionZPixelFeature {
        RoundnessConvex = 4.0 * Math.PI * area / (convexHullVolume * convexHullVolume),
        Convexity = convexHullVolume / perimeter,
        Diameter = Math.Sqrt(4.0 * area / Math.PI)
      };
    }
  }
}
