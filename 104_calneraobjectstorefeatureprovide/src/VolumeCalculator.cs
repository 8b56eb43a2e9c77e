/*
 * Counts an object's voxels, either from its geometry region masks or from its bounding box, and
 * turns a count into a VolumeFeature scaled by the image pixel size.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.regionmask;
using calnera.units;
using System.Threading;

namespace calnera.objectstore.featureprovider;

class VolumeCalculator
{
    public static VolumeFeature GetVolume(long voxelCount, IImage5D? image)
    {
        PixelSize pixelSize;
        double volumeInVoxel;
        if (image != null)
        {
            pixelSize = image.PixelSize;
            var bounds = image.Bounds.Bounds2D;
            // Casting to long keeps width × height from overflowing int; 1000 voxels in a 100 ×
            // 100 × 10 image give a relative volume of 0.01.
            volumeInVoxel = (long)bounds.Width * (long)bounds.Height * image.Bounds.SizeZ;
        }
        else
        {
            // Without an image the volume uses a unit pixel size and the relative volume is NaN.
            pixelSize = new PixelSize(1.0, 1.0, 1.0);
            volumeInVoxel = Double.NaN;
        }

        return new VolumeFeature()
        {
            VoxelCount = voxelCount,
            Volume = Volume.CubicMicroMeters(voxelCount * pixelSize.X * pixelSize.Y * pixelSize.Z).Value,
            RelativeVolume = (double)voxelCount / volumeInVoxel
        };
    }

    public static bool GetVoxelCount(StorageObject? storageObject, bool fillHoles, CancellationToken token, out long voxelCount)
    {
        voxelCount = 0;

        if (storageObject == null)
            return false;

        // Only objects with type ID 30 or 20 are counted; others return false with a count of 0.
        if (storageObject.NumericTypeId != 30 &&
            storageObject.NumericTypeId != 20)
            return false;

        if (storageObject.Geometries?.Count > 0)
        {
            if (fillHoles)
            {
                // Filling holes works on the object's single combined mask, while the other branch
                // adds each geometry's count separately.
                var mask = storageObject.GetRegionMask();
                mask = RegionMaskOperations3D.FillInclusions(mask, false, token);
                voxelCount = mask.GetVoxelCount();
            }
            else
            {
                foreach (var geometry in storageObject.Geometries)
                {
                    voxelCount += geometry.GetRegionMask().GetVoxelCount();
                }
            }
        }
        else
        {
            // With no geometries, the count is the bounding box voxel count.
            voxelCount = storageObject.Bounds.SizeX
                       * storageObject.Bounds.SizeY
                       * storageObject.Bounds.SizeZ;
        }

        return true;
    }
}
