/*
 * Rewrites references to feature values in place so they point at the IDs and value indices of a
 * newer feature layout, with one method per version step. Each method returns true only when it
 * changed the reference. It returns false for null and for references that step leaves untouched.
 * Within a method the first matching rule wins and the rest are skipped.
 */
using System;

namespace calnera.objectstore.features
{
  public static class FeatureVersionUpdater
  {
    public static bool TranslateFrom2_11To2_11_1(FeatureValueReference featureRef)
    {
      if (featureRef == null)
      {
        return false;
      }

      if (featureRef.FeatureId == "calnera.analysis.features.projected-area")
      {
        featureRef.FeatureId = "calnera.analysis.features.projected-properties";
        featureRef.ValueIndex = 0;
        return true;
      }

      if (featureRef.FeatureId == "calnera.analysis.features.projected-circumference")
      {
        featureRef.FeatureId = "calnera.analysis.features.projected-properties";
        featureRef.ValueIndex = 1;
        return true;
      }

      if (featureRef.FeatureId == "calnera.analysis.features.projected-roundness")
      {
        featureRef.FeatureId = "calnera.analysis.features.projected-properties";
        featureRef.ValueIndex = 2;
        return true;
      }

      // Only the fourth location value moved; references to other location indices are left as
      // they are.
      if (featureRef.FeatureId == "calnera.analysis.features.location" && featureRef.ValueIndex == 3)
      {
        featureRef.FeatureId = "calnera.analysis.features.frame";
        featureRef.ValueIndex = 5;
        return true;
      }

      // center mass change is different in 2_11_01
      if (featureRef.FeatureId.StartsWith("calnera.analysis.features.center-of-mass") && featureRef.ValueIndex < 3)
      {
        // Applies to any ID with this prefix, and only to its first three values: index 1, for
        // example, becomes geometric-centroid index 4, while indices 3 and up stay unchanged.
        featureRef.FeatureId = "calnera.analysis.features.geometric-centroid";
        featureRef.ValueIndex = featureRef.ValueIndex + 3;
        return true;
      }

      return false;
    }

    public static bool TranslateFrom2_12To3_0(FeatureValueReference featureRef)
    {
      if (featureRef == null)
      {
        return false;
      }

      if (featureRef.FeatureId == "calnera.analysis.features.track-duration") 
      {
        featureRef.FeatureId = "calnera.analysis.features.frame";
        featureRef.ValueIndex = 6;
        return true;
      }

      return false;
    }

    public static bool TranslateFrom3_0To3_1(FeatureValueReference featureRef)
    {
      if (featureRef == null)
      {
        return false;
      }

      if (featureRef.FeatureId == "calnera.analysis.features.bounding-rect"
        || featureRef.FeatureId == "calnera.analysis.features.trail-bounding-rect")
      {
        // Values from index 4 on shift up by two, so index 4 becomes 6 and index 5 becomes 7;
        // indices 0 to 3 keep their place and the method then returns false, since no later rule
        // matches these IDs.
        if (featureRef.ValueIndex > 3)
        {
          featureRef.ValueIndex += 2;
          return true;
        }
      }

      if (featureRef.FeatureId == "calnera.analysis.features.track-segment-ids")
      {
        featureRef.FeatureId = "calnera.analysis.features.track.segment-ids";
        return true;
      }

      if (featureRef.FeatureId == "calnera.analysis.features.track-segment-count")
      {
        featureRef.FeatureId = "calnera.analysis.features.track.segment-count";
        return true;
      }

      if (featureRef.FeatureId == "calnera.analysis.features.track-speed")
      {
        featureRef.FeatureId = "calnera.analysis.features.track.speed";
        return true;
      }

      if (featureRef.FeatureId == "calnera.analysis.features.track-displacement")
      {
        featureRef.FeatureId = "calnera.analysis.features.track.displacement";
        // Keeps the old index but offsets it by four, so index 0 becomes 4 in the renamed feature.
        featureRef.ValueIndex += 4;
        return true;
      }

      if (featureRef.FeatureId == "calnera.analysis.features.track-length")
      {
        featureRef.FeatureId = "calnera.analysis.features.track.length";
        // Any old index collapses to index 1 of the renamed feature, and track-straightness below
        // does the same.
        featureRef.ValueIndex = 1;
        return true;
      }

      if (featureRef.FeatureId == "calnera.analysis.features.track-straightness")
      {
        featureRef.FeatureId = "calnera.analysis.features.track.straightness";
        featureRef.ValueIndex = 1;
        return true;
      }

      return false;
    }
  }
}
