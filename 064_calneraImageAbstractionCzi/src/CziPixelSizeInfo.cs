/*
 * Converts between a PixelSize in micrometres and the document's scaling metadata, which stores
 * distances in metres. Reading falls back to PixelSize.Default when there is no scaling, and to
 * 1.0 for a single axis that has no distance value. Writing validates each value and marks the
 * document's metadata as modified.
 */
using System;
using Zenlelio.Micro;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Metadata;

namespace calnera.ImageAbstraction.Czi;

internal static class CziPixelSizeInfo
{
    public static PixelSize GetPixelSize(Zenlelio.Micro.Imaging.ImageDocument document) => TryGetPixelSize(document.Metadata, out PixelSize value) ? value : PixelSize.Default;

    public static void SetPixelSize(Zenlelio.Micro.Imaging.ImageDocument doc, PixelSize size)
    {
        SetPixelSize(doc.Metadata.Scaling, size, doc.Bounds.IsZStack);
        doc.IsMetadataModified = true;
    }

    private static void SetPixelSize(Scaling scaling, PixelSize size, bool hasZ)
    {
        CheckPixelSize(size.X);
        CheckPixelSize(size.Y);
        // Example: an X of 0.5 micrometres is stored as 5E-07.
        scaling[ImageDimension.X] = new DistanceUnitItem(size.X * 1E-06);
        scaling[ImageDimension.Y] = new DistanceUnitItem(size.Y * 1E-06);
        // Z is written when the document is a Z stack or a non-zero Z is given; either way it must
        // pass the positive, finite check, so a Z stack with a Z of 0 throws.
        if (hasZ || size.Z != 0.0)
        {
            CheckPixelSize(size.Z);
            scaling[ImageDimension.Z] = new DistanceUnitItem(size.Z * 1E-06);
        }
    }

    /// <summary>
    /// Rejects zero, negative, NaN and infinite values.
    /// </summary>
    private static void CheckPixelSize(double d)
    {
        if (d <= 0.0 || double.IsNaN(d) || double.IsInfinity(d))
        {
            throw new ArgumentException("Not a valid pixel size:" + d);
        }
    }

    public static bool TryGetPixelSize(this ImageMetadataStore metadata, out PixelSize pixelSize)
    {
        if (metadata.HasScaling)
        {
            Scaling scaling = metadata.Scaling;
            pixelSize = new PixelSize
            {
                X = GetPixelSize(scaling, ImageDimension.X),
                Y = GetPixelSize(scaling, ImageDimension.Y),
                Z = GetPixelSize(scaling, ImageDimension.Z)
            };
            return true;
        }
        pixelSize = default;
        return false;
    }

    private static double GetPixelSize(Scaling scaling, ImageDimension dimension)
    {
        if (scaling.HasScalingForDimension(dimension) && scaling[dimension] is DistanceUnitItem distanceUnit)
        {
            // The absolute value is taken, so a negative stored distance reads back as positive.
            return Math.Abs(distanceUnit.TotalMicrometers);
        }
        return 1.0;
    }
}
