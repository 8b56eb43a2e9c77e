/*
 * Computes the largest sphere that fits inside a segment's 3D region mask after its enclosed holes
 * are filled, leaving the sphere search to InnerSphereFeatureDescriptor.CalculateSphere.
 * CreateInstance hands the request to the shared FeatureCache. CalculateCacheValue packs the
 * result into bytes, and CreateFeatureFromCacheValue unpacks them. CalculateFeature computes the
 * same values directly without the cache. The byte layout, version and size constants come from
 * InnerSphereFeatureDescriptor, so both descriptors write and read the same cache format.
 */
using System.Threading;
using calnera.objectstore.features;
using calnera.objectstore.featureprovider.utils;
using calnera.objectstore.regionmask;
using calnera.ImageAbstraction;
using calnera.processing.data;
using calnera.units;

namespace calnera.objectstore.featureprovider
{
    public class InnerSphereWithoutHolesFeatureDescriptor : FeatureDescriptor<InnerSphereFeature>, ICachableFeatureDescriptor<InnerSphereFeature>
    {
        public const string ID = "calnera.analysis.features.inner-sphere-without-holes";

        public InnerSphereWithoutHolesFeatureDescriptor()
            : base(ID, "Maximum Inscribed Sphere (Filled Holes)")
        {
            Categories = ["WithoutHoles"];
        }

        public override string Group
        {
            get { return "Segments"; }
        }

        public bool PixelSizeBased
        {
            get { return true; }
        }

        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.RegionMask | ObjectParts.ImageStatistics;
        }

        public override bool IsObjectSupported(byte objectTypeID)
        {
            if (objectTypeID is ObjectTypes.Segment)
            {
                return true;
            }
            return false;
        }

        public override InnerSphereFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            return FeatureCache.Instance.GetFeature(this, objectId, context, token);
        }

        public byte[] CalculateCacheValue(IFeatureContext context, StorageObject storageObject, CancellationToken token)
        {
            if (storageObject is null || storageObject.Geometries.Count == 0)
            {
                return null; // No cache entry will be set, so we have a chance that a more complete object will be here the next time.
            }

            var regionMask = storageObject.GetRegionMask();
            if (regionMask is null)
            {
                return null; // No cache entry will be set, so we have a chance that a more complete object will be here the next time.
            }

            if (regionMask.IsEmpty)
            {
                return null;
            }

            // Filling the enclosed cavities first lets the sphere grow through holes inside the
            // segment; this step is the only difference from the plain inner-sphere calculation.
            // Cancellation is checked right after, so a cancelled fill returns null and no cache
            // entry is written.
            regionMask = RegionMaskOperations3D.FillInclusions(regionMask, false, token);
            if (token.IsCancellationRequested)
            {
                return null;
            }

            PixelSize pixelSize = context.GetPixelSize(storageObject);

            // CalculateSphere returns null when the token is cancelled, so the token is checked
            // together with the null result.
            Sphere sphere = InnerSphereFeatureDescriptor.CalculateSphere(regionMask, pixelSize, token);
            if (token.IsCancellationRequested || sphere is null)
            {
                return null;
            }

            // Adds half a pixel on each axis to the center, just as CalculateFeature does, so
            // cached and directly computed features agree. For example, OriginX 10.0 with a pixel
            // X size of 0.5 gives a stored center X of 10.25. The layout is one version byte
            // followed by four 8-byte doubles, matching ResultSize of 33.
            return ValueConverter.GetBytes(InnerSphereFeatureDescriptor.CurrentVersion, sphere.OriginX + 0.5 * pixelSize.X, sphere.OriginY + 0.5 * pixelSize.Y, sphere.OriginZ + 0.5 * pixelSize.Z, sphere.Radius);  
        }

        public InnerSphereFeature CreateFeatureFromCacheValue(IFeatureContext context, long objectId, byte[] cacheValue)
        {
            // The extractor receives the expected version and the 33-byte size; when it reports
            // the value as invalid, no feature is built and null is returned.
            var extractor = new ValueExtractor(cacheValue, InnerSphereFeatureDescriptor.CurrentVersion, InnerSphereFeatureDescriptor.ResultSize);
            if (!extractor.IsValid)
            {
                return null; // The Feature cannot be created from the given garbage in the cache
            }
            // The doubles must be read in the order they were written: center X, center Y, center
            // Z, then radius.
            double centerX = extractor.GetDouble();
            double centerY = extractor.GetDouble();
            double centerZ = extractor.GetDouble();
            double radius = extractor.GetDouble();

            return new InnerSphereFeature()
            {
                CenterX = Length.Micrometers(centerX).Value,
                CenterY = Length.Micrometers(centerY).Value,
                CenterZ = Length.Micrometers(centerZ).Value,
                Radius = Length.Micrometers(radius).Value
            };
        }

        public InnerSphereFeature CalculateFeature(IFeatureContext context, long objectId, CancellationToken token)
        {
            // Only a SegmentObject with at least one geometry is handled; any other object, or one
            // without geometry, yields null. This matches IsObjectSupported, which accepts only
            // the segment type.
            if (context.GetObject(objectId) is not SegmentObject segmentObject || segmentObject.Geometries.Count == 0)
            {
                return null;
            }

            var regionMask = segmentObject.GetRegionMask();
            if (regionMask is null)
            {
                return null;
            }

            if (regionMask.IsEmpty)
            {
                return null;
            }

            // The same hole filling as the cache path, so both paths measure the same mask.
            regionMask = RegionMaskOperations3D.FillInclusions(regionMask, false, token);
            if (token.IsCancellationRequested)
            {
                return null;
            }

            PixelSize pixelSize = context.GetPixelSize(segmentObject);

            Sphere sphere = InnerSphereFeatureDescriptor.CalculateSphere(regionMask, pixelSize, token);
            if (token.IsCancellationRequested || sphere is null)
            {
                return null;
            }

            // The same half-pixel shift as the cached value, with each number wrapped as
            // micrometers.
            return new InnerSphereFeature()
            {
                CenterX = Length.Micrometers(sphere.OriginX + 0.5 * pixelSize.X).Value,
                CenterY = Length.Micrometers(sphere.OriginY + 0.5 * pixelSize.Y).Value,
                CenterZ = Length.Micrometers(sphere.OriginZ + 0.5 * pixelSize.Z).Value,
                Radius = Length.Micrometers(sphere.Radius).Value
            };
        }
    }    
}
