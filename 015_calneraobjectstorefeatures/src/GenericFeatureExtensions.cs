/*
 * Copies values into a GenericFeature from a FeatureIndexToValueMap. The map is either passed in
 * directly or built by creating each feature descriptor's instance for one object and letting each
 * instance fill a shared map. Writes go through the typed SetValue overloads, so a value whose
 * kind does not match its slot type throws.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using calnera.objectstore.features;

namespace calnera.objectstore.features
{
  public static class GenericFeatureExtensions
  {
    public static void SetValues(this GenericFeature self,
      FeatureIndexToValueMap indexToValueMap)
    {
      if (self is null)
      {
        throw new ArgumentNullException(nameof(self));
      }

      if (indexToValueMap is null)
      {
        throw new ArgumentNullException(nameof(indexToValueMap));
      }

      // Groups are applied in the order long, int, double, string; if two groups name the same
      // index the later write wins, and an exception stops midway with earlier writes kept.
      foreach (var (index, val) in indexToValueMap.LongFeatures)
      {
        self.SetValue(index, val);
      }

      foreach (var (index, val) in indexToValueMap.IntFeatures)
      {
        self.SetValue(index, val);
      }

      foreach (var (index, val) in indexToValueMap.DoubleFeatures)
      {
        self.SetValue(index, val);
      }

      foreach (var (index, val) in indexToValueMap.StringFeatures)
      {
        self.SetValue(index, val);
      }
    }

    public static void UpdateValuesFromFeatureDescriptors(this GenericFeature self,
      IReadOnlyDictionary<IFeatureDescriptor<IFeature>, Dictionary<ValueTuple<int, ValueDataType>, IReadOnlyList<int>>> indexMapping,
      IFeatureContext featureContext,
      long objectId)
    {
      if (self is null)
      {
        throw new ArgumentNullException(nameof(self));
      }

      if (indexMapping is null)
      {
        throw new ArgumentNullException(nameof(indexMapping));
      }

      var map = new FeatureIndexToValueMap();
      // One map collects the values of every descriptor; a descriptor whose instance comes back
      // null adds nothing, and creation here cannot be cancelled.
      foreach (var fd in indexMapping.Keys)
      {
        var feature = fd.CreateInstance(featureContext, objectId, CancellationToken.None);
        if (feature is null)
        {
          continue;
        }
        feature.FillIndexToValueMap(indexMapping[fd], map);
      }
      self.SetValues(map);
    }
  }
}
