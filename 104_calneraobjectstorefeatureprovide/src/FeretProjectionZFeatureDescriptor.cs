using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.featureprovider.utils;
using calnera.objectstore.math;
using calnera.objectstore.regionmask;
using calnera.units;

namespace calnera.objectstore.featureprovider
{
  /// <summary>
  /// Provides descriptor for the Feret diameters of the object projected along the z axis
  /// </summary>
  /// <seealso cref="calnera.objectstore.features.FeatureDescriptor{T}" />
  /// <seealso cref="calnera.objectstore.features.ICachableFeatureDescriptor{T}" />
  public class FeretProjectionZFeatureDescriptor : FeatureDescriptor<FeretProjectionZFeature>, ICachableFeatureDescriptor<FeretProjectionZFeature>
  {
    /// <summary>
    /// The identifier
    /// </summary>
    public const string ID = "calnera.analysis.features.feret-projected";
    /// <summary>
    /// The analysis name
    /// </summary>
    public const string Name = "Feret Projection (XY/Z)";
    /// <summary>
    /// Raise this whenever the cached layout or the meaning of a stored value changes, so old cache
    /// entries are rejected instead of misread.
    /// </summary>
    private const byte CurrentVersion = 1;
    /// <summary>
    /// Sixteen 8-byte doubles plus one leading version byte; must match the count written in
    /// CalculateCacheValue and read in CreateFeatureFromCacheValue.
    /// </summary>
    private const int ResultSize = 8 * 16 + 1;

    /// <summary>
    /// Initializes a new instance of the <see cref="FeretProjectionZFeatureDescriptor"/> class.
    /// </summary>
    public FeretProjectionZFeatureDescriptor() : base(ID, Name)
    {
    }

    /// <summary>
    /// Identifies the group a feature belongs to e.g. for UI grouping.
    /// </summary>
    /// <value>
    /// The group.
    /// </value>
    public override string Group => "Segments";
    /// <summary>
  /// Gets a value indicating whether this instance is pixel size based.
  /// </summary>
  /// <value>
  /// <c>true</c> if this instance is pixel size based; otherwise, <c>false</c>.
  /// </value>
    public bool PixelSizeBased => true;

    /// <summary>
    /// Gets the required parts to calculate this analysis.
    /// </summary>
    /// <returns>The required object parts.</returns>
    public override ObjectParts GetRequiredParts() => ObjectParts.Contour;

    /// <summary>
    /// Determines whether this feature descriptor can calculate a specific object type.
    /// </summary>
    /// <param name="objectTypeID">The object type ID.</param>
    /// <returns>
    ///   <c>true</c> if this feature descriptor supports the specified object type; otherwise, <c>false</c>.
    /// </returns>
    public override bool IsObjectSupported(byte objectTypeID)
    {
      // Only object type 30 is offered; CalculateFeature separately rejects types 40 and 50.
      switch (objectTypeID)
      {
        case 30:
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// Creates an instance of a feature for a given object
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="objectId">The object identifier.</param>
    /// <param name="token">The cancellation token</param>
    /// <returns>An instance of a feature for a given object</returns>
    public override FeretProjectionZFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
    {
      // Goes through the shared cache, which may call CalculateCacheValue or
      // CreateFeatureFromCacheValue.
      return FeatureCache.Instance.GetFeature(this, objectId, context, token);
    }

    /// <summary>
    /// Creates the cache value for an object.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="storageObject">The object.</param>
    /// <param name="token">The token.</param>
    /// <returns></returns>
    public byte[]? CalculateCacheValue(IFeatureContext context, StorageObject storageObject, CancellationToken token)
    {
      var feature = CalculateFeature(context, storageObject.Id, token);
      // No cache value is produced for a missing, rejected or empty object.
      if (feature == null)
      {
        return null;
      }
      // Field order here defines the cache layout; it has to stay in step with the extractor reads
      // and ResultSize.
      return ValueConverter.GetBytes(
        CurrentVersion,
        feature.FeretMax,
        feature.FeretPerpendicularMax,
        feature.AngleMax,
        feature.CenterXMax,
        feature.CenterYMax,
        feature.FeretMin,
        feature.FeretPerpendicularMin,
        feature.AngleMin,
        feature.CenterXMin,
        feature.CenterYMin,
        feature.FeretMinBoundingBox,
        feature.FeretPerpendicularMinBoundingBox,
        feature.AngleMinBoundingBox,
        feature.CenterXMinBoundingBox,
        feature.CenterYMinBoundingBox,
        feature.Roundness
        );
    }

    /// <summary>
    /// Recreate an in memory instance of a feature from a cache value
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="objectId">The object identifier.</param>
    /// <param name="cacheValue">The cache value.</param>
    /// <returns>Returns an instance of an <see cref="calnera.objectstore.features.IFeature"/>, if the cacheValue is available.</returns>
    public FeretProjectionZFeature? CreateFeatureFromCacheValue(IFeatureContext context, long objectId, byte[] cacheValue)
    {
      // Reads must follow the exact field order used in CalculateCacheValue; any reorder silently
      // swaps values. An invalid extractor, for example a size or version mismatch, yields null so
      // the feature is recalculated.
      var extractor = new ValueExtractor(cacheValue, CurrentVersion, ResultSize);
      if (!extractor.IsValid)
      {
        return null;
      }
      return new FeretProjectionZFeature()
      {
        FeretMax = extractor.GetDouble(),
        FeretPerpendicularMax = extractor.GetDouble(),
        AngleMax = extractor.GetDouble(),
        CenterXMax = extractor.GetDouble(),
        CenterYMax = extractor.GetDouble(),
        FeretMin = extractor.GetDouble(),
        FeretPerpendicularMin = extractor.GetDouble(),
        AngleMin = extractor.GetDouble(),
        CenterXMin = extractor.GetDouble(),
        CenterYMin = extractor.GetDouble(),
        FeretMinBoundingBox = extractor.GetDouble(),
        FeretPerpendicularMinBoundingBox = extractor.GetDouble(),
        AngleMinBoundingBox = extractor.GetDouble(),
        CenterXMinBoundingBox = extractor.GetDouble(),
        CenterYMinBoundingBox = extractor.GetDouble(),
        Roundness = extractor.GetDouble()
      };
    }

    /// <summary>
    /// Calculates the PixelSize dependent Feret Projection (2D) along the XY & Z axis.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="objectId">The object identifier.</param>
    /// <param name="token">The token.</param>
    /// <returns></returns>
    public FeretProjectionZFeature? CalculateFeature(IFeatureContext context, long objectId, CancellationToken token)
    {
      var obj = context.GetObject(objectId);
      // check  if object exists
      if (obj == null)
      {
        return null;
      }
      // check if type is a valid supported object type
      if (obj.NumericTypeId == 40 || obj.NumericTypeId == 50)
      {
        return null;
      }
      // check if object is empty
      if (obj.Geometries.Count == 0)
      {
        // An object without geometries has no mask to project.
        return null;
      }
      // get pixel size
      var pixelSize = context.GetPixelSize(obj);

      // Flattening along z makes every measurement below two-dimensional in the XY plane.
      var mask = obj.GetRegionMask().ZProjection();

      // Projected area in calibrated units: 100 voxels at 0.5 x 0.5 give 25.
      double area = pixelSize.X * pixelSize.Y * mask.GetVoxelCount();

      // calculate feret diameter
      CalculateFerets(mask, pixelSize, out var maxFeret, out var minFeret, out var minBoundingBoxFeret);

      return new FeretProjectionZFeature
      {
        FeretMax = Length.Micrometers(maxFeret.Length).Value,
        FeretPerpendicularMax = Length.Micrometers(maxFeret.LengthPerpendicular).Value,
        AngleMax = Angle.RadiansHalfAngle(-maxFeret.Angle).Value,
        CenterXMax = Length.Micrometers(maxFeret.CenterX + 0.5 * pixelSize.X).Value,
        CenterYMax = Length.Micrometers(maxFeret.CenterY + 0.5 * pixelSize.Y).Value,
        FeretMin = Length.Micrometers(minFeret.LengthPerpendicular).Value,
        FeretPerpendicularMin = Length.Micrometers(minFeret.Length).Value,
        AngleMin = Angle.RadiansHalfAngle(-minFeret.MinAngle).Value,
        CenterXMin = Length.Micrometers(minFeret.CenterX + 0.5 * pixelSize.X).Value,
        CenterYMin = Length.Micrometers(minFeret.CenterY + 0.5 * pixelSize.Y).Value,
        FeretMinBoundingBox = Length.Micrometers(minBoundingBoxFeret.Length).Value,
        FeretPerpendicularMinBoundingBox = Length.Micrometers(minBoundingBoxFeret.LengthPerpendicular).Value,
        AngleMinBoundingBox = Angle.RadiansHalfAngle(-minBoundingBoxFeret.Angle).Value,
        CenterXMinBoundingBox = Length.Micrometers(minBoundingBoxFeret.CenterX + 0.5 * pixelSize.X).Value,
        CenterYMinBoundingBox = Length.Micrometers(minBoundingBoxFeret.CenterY + 0.5 * pixelSize.Y).Value,
        Roundness = 4.0 * area / (Math.PI * maxFeret.Length * maxFeret.Length)
      };
    }

    internal static void CalculateFerets(RegionMask mask, PixelSize pixelSize, out Feret maxFeret, out Feret minFeret, out Feret minBoundingBoxFeret)
    {
      // The hull is built in calibrated units from pixelSize, so all lengths and centers come out
      // scaled.
      var convexHull = RegionMaskToConvexHullBuilder.GetConvexHull(mask, true, new[] { pixelSize.X, pixelSize.Y }); // the builder takes the pixel size as an X, Y array
      CalculateFerets(convexHull, out maxFeret, out minFeret, out minBoundingBoxFeret);
    }

    internal static void CalculateFerets(ConvexHull2D convexHull, out Feret maxFeret, out Feret minFeret, out Feret minBoundingBoxFeret)
    {
      maxFeret = CalculateMaxFeret(convexHull);
      CalculateFerets(convexHull, out minFeret, out minBoundingBoxFeret);
    }

    internal static Feret CalculateMaxFeret(ConvexHull2D convexHull)
    {
      // A single-point hull has no extent, so an empty Feret is returned instead of searching
      // pairs.
      if (convexHull?.Contour == null || convexHull.Contour.Length == 1)
      {
        return new Feret();
      }

      AntipodalPointPair? maxPair = null;
      // Starting at negative infinity lets the first pair always win, even when its distance is
      // zero.
      double maxSquaredDistance = double.NegativeInfinity;
      foreach (var pair in convexHull.GetAntipodalPointPairs())
      {
        double sqDist = Point2D.SquaredDistance(pair.Point1, pair.Point2);
        if (sqDist > maxSquaredDistance)
        {
          // Only a strictly larger distance replaces the pair, so the first of several equal
          // longest chords is kept.
          maxPair = pair;
          maxSquaredDistance = sqDist;
        }
      }

      // Reached when the hull yields no antipodal pairs.
      if (maxPair == null)
      {
        return new Feret();
      }

      // The angle is negated so the hull is rotated until the longest chord lies on an axis before
      // measuring.
      return Feret.FromRotation(convexHull, -(maxPair.Point1 - maxPair.Point2).Angle);
    }

    internal static void CalculateFerets(ConvexHull2D convexHull, out Feret minFeret, out Feret minBoundingBoxFeret)
    {
      minFeret = new Feret();
      minBoundingBoxFeret = new Feret();

      // Zero width for a degenerate hull, leaving both results as empty Ferets.
      if (convexHull?.Contour == null || convexHull.Contour.Length == 1)
      {
        minFeret.LengthPerpendicular = 0;
        return;
      }

      // All three rectangles begin at the same caliper position, so the starting orientation is
      // also a candidate.
      DualRotatingCaliperRectangle current = new DualRotatingCaliperRectangle(convexHull);
      DualRotatingCaliperRectangle minimum = current;
      DualRotatingCaliperRectangle minimumByArea = current;
      // Rotating through 90 degrees covers every distinct orientation, since a rectangle repeats
      // after a quarter turn.
      do
      {
        current = current.NextRectangle();
        // Strict comparisons keep the first orientation found when several tie.
        if (current.MinSize < minimum.MinSize)
        {
          minimum = current;
        }
        if (current.Area < minimumByArea.Area)
        {
          minimumByArea = current;
        }
      } while (current.Rotation < Angle.NinetyDegreeInRadians);

      minFeret = Feret.FromRectangle(minimum);
      minBoundingBoxFeret = Feret.FromRectangle(minimumByArea);
    }
  }
}
