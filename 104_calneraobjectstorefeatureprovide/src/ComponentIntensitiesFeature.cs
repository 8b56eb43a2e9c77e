/*
 * Flattens a fixed array of per-component IntensitiesFeature values into one index space. The
 * stride is the number of members in IntensitiesFeature, and each accessor splits a flat index
 * into a component slot and a member index. An empty slot gives NaN for doubles and null
 * otherwise.
 */
using System;
using System.Linq;
using System.Reflection;
using calnera.ImageAbstraction;
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider
{
  public record ComponentIntensitiesFeature : IFeature
  {
    public IntensitiesFeature[] Components { get; }

    public ComponentIntensitiesFeature()
    {
      Components = new IntensitiesFeature[ComponentIntensitiesFeatureDescriptor.MaxPixelTypeComponentCount];
    }

    /// <summary>
    /// The stride is the highest FeatureMemberAttribute index on IntensitiesFeature plus one, found
    /// once by reflection. Members indexed 0 to 3, for example, give a stride of 4.
    /// </summary>
    private static int IntensitiesFeatureMemberCount =
      typeof(IntensitiesFeature)
      .GetProperties()
      .Select(property => (Property: property, Attribute: property.GetCustomAttribute<FeatureMemberAttribute>() as FeatureMemberAttribute))
      .Max(item => item.Attribute.Index) + 1;

    /// <summary>
    /// With a stride of 4, index 9 reads member 1 of component 2. An index past the last slot
    /// throws from the array access.
    /// </summary>
    public double GetDoubleValue(int index)
    {
      int componentIndex = index / IntensitiesFeatureMemberCount;
      int memberIndex = index % IntensitiesFeatureMemberCount;
      return Components[componentIndex]?.GetDoubleValue(memberIndex) ?? double.NaN;
    }

    public long? GetInt64Value(int index)
    {
      int componentIndex = index / IntensitiesFeatureMemberCount;
      int memberIndex = index % IntensitiesFeatureMemberCount;
      return Components[componentIndex]?.GetInt64Value(memberIndex);
    }

    public string GetStringValue(int index)
    {
      int componentIndex = index / IntensitiesFeatureMemberCount;
      int memberIndex = index % IntensitiesFeatureMemberCount;
      return Components[componentIndex]?.GetStringValue(memberIndex);
    }
  }
}
