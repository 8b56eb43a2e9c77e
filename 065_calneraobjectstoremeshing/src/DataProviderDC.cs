/*
 * Exposes a region mask as a sampled implicit field whose samples read 1 where the rescaled mask
 * is set and -1 elsewhere. HasZeroCrossing answers occupancy queries against the original mask.
 * PrepareSampling builds a rescaled mask, and Sample, which throws if that step was skipped, fills
 * scalar fields from it.
 */
using System;
using System.Threading;
using calnera.eve.meshing;
using calnera.objectstore.geometry;
using SharpDX;
using Span = System.Span<float>;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.meshing;

public class DataProviderDC : IRasterModel, IImplicitModel 
{
    public DataProviderDC(RegionMask3D regionMask)
    {
        RegionMask = regionMask;
        // Bounds extend one voxel below the mask's low corner and two past its X2/Y2/Z2.
        var min = new Vector3(regionMask.X1 - 1, regionMask.Y1 - 1, regionMask.Z1 - 1);
        var max = new Vector3(regionMask.X2 + 2, regionMask.Y2 + 2, regionMask.Z2 + 2);
        Bounds = new BoundingBox(min, max);
    }

    public RegionMask3D RegionMask { get; }
    public RegionMask3D SamplingRegionMask { get; set; }


    public BoundingBox Bounds { get; }

    public bool HasZeroCrossing(BoundingBox region)
    {
        // Min is truncated by the int cast and max rounded up with Ceiling, so for non-negative
        // coordinates the integer box covers the float region: 3.4..5.2 becomes 3..6.
        var bounds = new GeometryBounds
        {
            X1 = (int)region.Minimum.X,
            Y1 = (int)region.Minimum.Y,
            Z1 = (int)region.Minimum.Z,

            X2 = (int)Math.Ceiling(region.Maximum.X),
            Y2 = (int)Math.Ceiling(region.Maximum.Y),
            Z2 = (int)Math.Ceiling(region.Maximum.Z)
        };

        var hasZeroCrossing = RegionMask.Intersects(bounds);

        return hasZeroCrossing;
    }

    public void PrepareSampling(BoundingBox region, Int3 samplingResolution, CancellationToken cancellationToken)
    {
        // The -2 removes the padding added by GetSamplingResolution, recovering its scale-down:
        // size 200 with resolution 102 gives (102 - 2) / 200 = 0.5.
        var incrementX = (samplingResolution.X - 2.0) / RegionMask.SizeX;
        var incrementY = (samplingResolution.Y - 2.0) / RegionMask.SizeY;
        var incrementZ = (samplingResolution.Z - 2.0) / RegionMask.SizeZ;
        SamplingRegionMask = RegionMaskOperations3D.Zoom(RegionMask, RegionMask.X1, RegionMask.Y1, RegionMask.Z1, 1, 1, 1, incrementX, incrementY, incrementZ);
    }

    public void Sample(ScalarField scalarField)
    {
        if (SamplingRegionMask == null)
            throw new InvalidOperationException("Sampling segment region mask without prepare sampling.");

        var bounds = new GeometryBounds
        {
            X1 = scalarField.Offset.X,
            Y1 = scalarField.Offset.Y,
            Z1 = scalarField.Offset.Z,

            X2 = scalarField.Offset.X + scalarField.Size - 1,
            Y2 = scalarField.Offset.Y + scalarField.Size - 1,
            Z2 = scalarField.Offset.Z + scalarField.Size - 1
        };
        // Every sample starts at -1 and those covered by the rescaled mask within the field's cube
        // become 1, so the field changes sign at the mask boundary.
        scalarField.Fill(-1);
        RegionMaskOperations3D.FillInBuffer(SamplingRegionMask, bounds, scalarField.Span, 1f, CancellationToken.None);
    }
    /// <summary>
    /// Scales each dimension, truncates and adds two samples of padding; w 200 at 0.5 gives 102.
    /// </summary>
    public static Int3 GetSamplingResolution(int w, int h, int d, double scaleDownX, double scaleDownY, double scaleDownZ)
    {
        return new Int3
            {
                X = (int)(w * scaleDownX) + 2,
                Y = (int)(h * scaleDownY) + 2,
                Z = (int)(d * scaleDownZ) + 2
            };
    }
}
