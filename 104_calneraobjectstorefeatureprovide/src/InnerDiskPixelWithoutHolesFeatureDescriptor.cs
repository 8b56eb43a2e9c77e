/*
 * Computes the same pixel-unit inscribed circle as InnerDiskPixelFeatureDescriptor, except that
 * the combined mask passes through FillInclusions before CalculateDisk runs. Both the cache path
 * and the explicit path union the geometry masks, reject an empty result, fill, check cancellation
 * and then measure with PixelSize.Default. The cache bytes reuse InnerDiskFeatureDescriptor's
 * version and three-double layout, so this descriptor produces the same InnerDiskPixelFeature type
 * from the same byte format.
 */
using calnera.objectstore.features;
using System;
using System.Text;
using System.Threading;
using calnera.objectstore.featureprovider.utils;
using calnera.objectstore.geometry;
using calnera.objectstore.math;
using calnera.processing.data;
using calnera.processing.execution;
using calnera.processing.settings;

using calnera.ImageAbstraction;
using Length = System.Double;
using calnera.objectstore.regionmask;
using RegionMasks = calnera.objectstore.regionmask;
using Geometries = calnera.objectstore.geometry;

namespace calnera.objectstore.featureprovider
{
    public class InnerDiskPixelWithoutHolesFeatureDescriptor : FeatureDescriptor<InnerDiskPixelFeature>, ICachableFeatureDescriptor<InnerDiskPixelFeature>
    {
		public const string ID = "calnera.analysis.features.inner-disk-pixel-without-holes";
		
        public InnerDiskPixelWithoutHolesFeatureDescriptor()
            : base(ID, "Maximum Inscribed Circle Projection (XY/Z, Pixel, Filled Holes)")
        {
            Categories = new string[] { "Advanced", "WithoutHoles" };
        }


        public override string Group => "Segments";

        public bool PixelSizeBased => false;


        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.Geometry;
        }

        public override bool IsObjectSupported(byte objectTypeID)
        {
            // Accepts the same single object type ID as the other inner-disk descriptors.
            if (objectTypeID == 30)
            {
                return true;
            }
            return false;
        }

        public override InnerDiskPixelFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
			return FeatureCache.Instance.GetFeature<InnerDiskPixelFeature>(this, objectId, context, token);
		}

		public byte[] CalculateCacheValue(IFeatureContext context, StorageObject storageObject, CancellationToken token)
		{
			if (storageObject == null || storageObject.Geometries.Count == 0)
			{
				return null;
			}
			
			RegionMasks.RegionMask regionMask = RegionMasks.RegionMask.Empty;
			foreach (Geometries.Geometry geometry in storageObject.Geometries)
			{
				RegionMasks.RegionMask currentMask = geometry.GetRegionMask();
				regionMask = RegionMasks.RegionMaskOperations.Union(regionMask, currentMask);
			}
			if (regionMask.IsEmpty)
			{
				return null;
			}
			// Filling runs after the empty check and before measurement, and its result replaces
			// the mask, so CalculateDisk measures the filled region.
			regionMask = RegionMaskOperations.FillInclusions(regionMask);
			// Checked right after FillInclusions, so a cancelled request returns null before the
			// disk search starts.
			if (token.IsCancellationRequested)
			{
				return null;
			}

			Sphere circle = InnerDiskFeatureDescriptor.CalculateDisk(regionMask, PixelSize.Default, token);
			if (token.IsCancellationRequested || circle == null)
			{
				return null;
			}
            // Stored without a half-pixel shift, in X, Y, radius order, the same layout as the
            // unfilled pixel descriptor.
            return ValueConverter.GetBytes(InnerDiskFeatureDescriptor.CurrentVersion, new double[]
			{
				circle.OriginX,
				circle.OriginY,
				circle.Radius,
			});
		}

		public InnerDiskPixelFeature CreateFeatureFromCacheValue(IFeatureContext context, long objectId, byte[] cacheValue)
		{
			// The version and size checks come from InnerDiskFeatureDescriptor; a mismatched
			// payload gives null.
			ValueExtractor extractor = new ValueExtractor(cacheValue, InnerDiskFeatureDescriptor.CurrentVersion, InnerDiskFeatureDescriptor.ResultSize);
			if (!extractor.IsValid)
			{
				return null;
			}
            return new InnerDiskPixelFeature()
			{
				CenterX = extractor.GetDouble(),
				CenterY = extractor.GetDouble(),
				Radius = extractor.GetDouble(),
			};
		}


		// explicit calculation
		public InnerDiskPixelFeature CalculateFeature(IFeatureContext context, long objectId, CancellationToken token)
        {
			// Uncached path, only for SegmentObject; it repeats the cache path's union, fill and
			// cancellation steps.
			SegmentObject segmentObject = context.GetObject(objectId) as SegmentObject;
			if (segmentObject == null || segmentObject.Geometries.Count == 0)
            {
				return null;
            }

			// combined region mask
			RegionMasks.RegionMask regionMask = RegionMasks.RegionMask.Empty;
			foreach (Geometries.Geometry geometry in segmentObject.Geometries)
			{
				RegionMasks.RegionMask currentMask = geometry.GetRegionMask();
				regionMask = RegionMasks.RegionMaskOperations.Union(regionMask, currentMask);
			}
            if (regionMask.IsEmpty)
            {
                return null;
            }
            regionMask = RegionMaskOperations.FillInclusions(regionMask);
            if (token.IsCancellationRequested)
			{
				return null;
			}

			// get circle
			Sphere circle = InnerDiskFeatureDescriptor.CalculateDisk(regionMask, PixelSize.Default, token);
			if (token.IsCancellationRequested || circle == null)
			{
				return null;
			}
			// Values are taken as CalculateDisk returns them, matching what the cache path stores.
			return new InnerDiskPixelFeature()
			{
				CenterX = circle.OriginX,
				CenterY = circle.OriginY,
				Radius = circle.Radius,
			};
		}

	}
}
