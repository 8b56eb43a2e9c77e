/*
 * Computes an object's intensity-weighted centre of mass in one image channel and exposes it as a
 * CenterFeature. CreateInstance goes through the shared FeatureCache. CalculateFeature computes
 * the value directly. The two cache methods write and read a versioned 33-byte form of the raw
 * centroid. Every path runs through ComputeCentroid, which returns a CenterInfo, and then through
 * CreateFeatureFromCenterInfo, which turns it into pixel coordinates and physical lengths. Markers
 * and segments are the only object types handled.
 */
using System;
using System.Threading;
using calnera.objectstore.features;
using calnera.ImageAbstraction;
using calnera.units;
using calnera.SegmentationEditing;
using System.Drawing;

namespace calnera.objectstore.featureprovider
{
  public class IntensityCentroidFeatureDescriptor : FeatureDescriptor<CenterFeature>, IChannelFeatureDescriptor<CenterFeature>, ICustomFeatureDescriptor<CenterFeature>, ICachableFeatureDescriptor<CenterFeature>
  {
    public int Channel { get; }

    public IntensityCentroidFeatureDescriptor(string featureId, string name, int channel)
        : base(featureId, name)
    {
      Channel = channel;
    }

    public string FactoryID
    {
      get { return IntensityCentroidFeatureDescriptorFactory.ID; }
    }

    public bool CanRename { get { return false; } }

    public override string Group
    {
      get { return "Segments"; }
    }

    public override bool IntensityBased { get { return true; } }

    public bool PixelSizeBased { get { return false; } }

    CustomFeatureParameter ICustomFeatureDescriptor<CenterFeature>.Parameter
    {
      get
      {
        return new ChannelFeatureParameter { Channel = Channel };
      }
    }

    public void Rename(string name)
    {
      // not supported
    }

    public override ObjectParts GetRequiredParts()
    {
      return ObjectParts.Geometries | ObjectParts.NativeData;
    }

    public override bool IsObjectSupported(byte objectTypeID)
    {
      if (objectTypeID == ObjectTypes.Segment ||
          objectTypeID == ObjectTypes.Marker) return true;
      return false;
    }

    /// <summary>
    /// A descriptor for channel 2 needs a scope with at least 3 channels. A null scope is rejected.
    /// </summary>
    public override bool IsScopeSupported(ScopeDescription scope)
    {
      if (scope == null) return false;
      return scope.Channels > Channel;
    }

    public override CenterFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
    {
      return FeatureCache.Instance.GetFeature(this, objectId, context, token);
    }

    /// <summary>
    /// Each length is measured to the middle of its pixel. For example, with center.X = 10 and
    /// pixelSize.X = 0.2, the result is (10 + 0.5) × 0.2 = 2.1, taken as micrometers. The pixel
    /// properties keep the raw coordinate. The image and channel checks repeat those in
    /// ComputeCentroid, because the cache path reaches this method without it.
    /// </summary>
    private CenterFeature CreateFeatureFromCenterInfo(CenterInfo center, IImage5D image)
    {
      if (image == null) return null;
      if (Channel >= image.Bounds.SizeC) return null;
      PixelSize pixelSize = image.PixelSize;

      var feature = new CenterFeature()
      {
        LengthX = Length.Micrometers((center.X + 0.5) * pixelSize.X).Value,
        LengthY = Length.Micrometers((center.Y + 0.5) * pixelSize.Y).Value,
        LengthZ = Length.Micrometers((center.Z + 0.5) * pixelSize.Z).Value,
        PixelX = center.X,
        PixelY = center.Y,
        PixelZ = center.Z
      };
      return feature;
    }

    public CenterFeature CalculateFeature(IFeatureContext context, long objectId, CancellationToken token)
    {
      StorageObject currentObject = context.GetObject(objectId);
      CenterInfo centerInfo = ComputeCentroid(context, currentObject);
      if (centerInfo == null) return null;
      IImage5D image = context.GetDocumentScope(currentObject);
      return CreateFeatureFromCenterInfo(centerInfo, image);
    }

    /// <summary>
    /// Byte 0 holds format version 1. X, Y, Z and Area follow as 8-byte doubles at offsets 1, 9, 17
    /// and 25. Area is stored but not used when the feature is built.
    /// </summary>
    public byte[] CalculateCacheValue(IFeatureContext context, StorageObject storageObject, CancellationToken token)
    {
      CenterInfo centerInfo = ComputeCentroid(context, storageObject);
      if (centerInfo == null) return null;
      var buffer = new byte[1 + 4 * 8];
      buffer[0] = 1; // Version
      utils.ValueConverter.CopyBytes(buffer, 1, centerInfo.X, centerInfo.Y, centerInfo.Z, centerInfo.Area);
      return buffer;
    }

    public CenterFeature CreateFeatureFromCacheValue(IFeatureContext context, long objectId, byte[] cacheValue)
    {
      // Only version 1 is accepted. The offsets below must match the layout written by
      // CalculateCacheValue.
      if (cacheValue[0] != 1) throw new ArgumentException("Unsupported serialization version.", nameof(cacheValue));
      CenterInfo center = new CenterInfo
      {
        X = utils.ValueConverter.ToDouble(cacheValue, 1),
        Y = utils.ValueConverter.ToDouble(cacheValue, 1 + 8),
        Z = utils.ValueConverter.ToDouble(cacheValue, 1 + 8 * 2),
        Area = utils.ValueConverter.ToDouble(cacheValue, 1 + 8 * 3),
      };
      IImage5D image = context.GetDocumentScope(objectId);
      return CreateFeatureFromCenterInfo(center, image);
    }

    /// <summary>
    /// Compute the intensity-based center of the specified object.
    /// </summary>
    /// <param name="context">The object context.</param>
    /// <param name="storageObject">The object whose center of mass is to be computed.</param>
    /// <returns>Returns the location of the centroid (or <c>null</c> if features are not supported for the specified object type).</returns>
    private CenterInfo ComputeCentroid(IFeatureContext context, StorageObject storageObject)
    {
      if (storageObject == null) return null;
      if (storageObject.NumericTypeId != ObjectTypes.Marker &&
          storageObject.NumericTypeId != ObjectTypes.Segment) return null;
      IImage5D image = context.GetDocumentScope(storageObject);
      if (image == null) return null;
      if (Channel >= image.Bounds.SizeC) return null;

      // A marker has no pixel mask, so its centre is the geometric centroid of its bounds and no
      // intensities are read.
      if (storageObject is MarkerObject markerObject)
      {
        var location = Centroid.GetCentroid(markerObject.Bounds);
        return new CenterInfo { X = location.X, Y = location.Y, Z = location.Z };
      }
      else
      {
        // Each geometry's plane is read at the object's first time point (T1) and at the
        // geometry's own Z1. The count of Z planes at that time point bounds which planes can be
        // read.
        int frameCount = image.GetSizeZ(storageObject.Bounds.T1);
        CenterInfo centerSum = new CenterInfo { X = 0, Y = 0, Z = 0, Area = 0 };
        IPixelReader2D reader = image.Get2D();
        // The calculator is created for the image's runtime pixel type, so the generic centroid
        // routine runs on typed pixels. ComputeCentroid still calls it through the non-generic
        // interface.
        var calculator = image.PixelType.Info().CreateNativeInstance<IRegionMaskCentroidCalculator>(typeof(RegionMaskCentroidCalculator<>));
        foreach (var geometry in storageObject.Geometries)
        {
          CenterInfo geometryCenter = new CenterInfo();
          var geometryBounds = geometry.Bounds;
          using (calnera.ImageAbstraction.ImageBuffer storageBuffer = ImageBuffer.CreateNative(image.PixelType, geometryBounds.SizeX, geometryBounds.SizeY))
          {
            storageBuffer.Allocate();
            Rectangle rectSrc = new Rectangle(geometryBounds.X1, geometryBounds.Y1, geometryBounds.SizeX, geometryBounds.SizeY);
            // When a geometry lies on a Z plane that does not exist, the buffer is zeroed and no
            // image data is read, so that geometry's intensities count as zero.
            if (geometryBounds.Z1 >= 0 && geometryBounds.Z1 < frameCount)
              reader.ReadImage(image.Bounds.Bounds2D, rectSrc, storageBuffer, storageObject.Bounds.T1, geometryBounds.Z1, Channel);
            else
              storageBuffer.Clear();
            calculator.ComputeRegionMaskCentroid(geometry, storageBuffer.DataPtr, geometryCenter);
          }
          // The per-geometry centres are combined as an Area-weighted mean. For example, geometry
          // A at X = 10 with Area 2 and geometry B at X = 20 with Area 6 give (20 + 120) / 8 =
          // 17.5.
          centerSum.X += geometryCenter.X * geometryCenter.Area;
          centerSum.Y += geometryCenter.Y * geometryCenter.Area;
          centerSum.Z += geometryCenter.Z * geometryCenter.Area;
          centerSum.Area += geometryCenter.Area;
        }
        // This test is true only for a nonzero total. A total of exactly zero, or NaN, falls to
        // the geometric centroid below, so there is no division by zero.
        if (centerSum.Area < 0 || centerSum.Area > 0)
        {
          centerSum.X /= centerSum.Area;
          centerSum.Y /= centerSum.Area;
          centerSum.Z /= centerSum.Area;
        }
        else
        {
          Centroid.Location location;
          if (storageObject.Geometries.Count > 0)
            location = Centroid.GetCentroid(storageObject.Geometries);
          else
            location = Centroid.GetCentroid(storageObject.Bounds);
          centerSum.X = location.X;
          centerSum.Y = location.Y;
          centerSum.Z = location.Z;
        }
        return centerSum;
      }
    }

    /// <summary>
    /// A mutable holder, so that the calculator can fill it in place. Area is the weight used when
    /// geometries are combined.
    /// </summary>
    private class CenterInfo
    {
      public double X;
      public double Y;
      public double Z;
      public double Area;
    }

    /// <summary>
    /// A non-generic interface, so that ComputeCentroid can call the pixel-typed calculator without
    /// knowing TPixel.
    /// </summary>
    private interface IRegionMaskCentroidCalculator
    {
      void ComputeRegionMaskCentroid(calnera.objectstore.geometry.Geometry geometry, IntPtr buffer, IntensityCentroidFeatureDescriptor.CenterInfo geometryCenter);
    }

    private class RegionMaskCentroidCalculator<TPixel> : IRegionMaskCentroidCalculator
      where TPixel : unmanaged, IPixel<TPixel>
    {
      public void ComputeRegionMaskCentroid(
      calnera.objectstore.geometry.Geometry geometry,
      IntPtr buffer,
      IntensityCentroidFeatureDescriptor.CenterInfo geometryCenter)
      {
        Centroid.CalculateRegionMaskCentroid<TPixel>(geometry, buffer, out double centerX, out double centerY, out double centerZ, out double area);
        geometryCenter.X = centerX;
        geometryCenter.Y = centerY;
        geometryCenter.Z = centerZ;
        geometryCenter.Area = area;
      }
    }

  }
}
