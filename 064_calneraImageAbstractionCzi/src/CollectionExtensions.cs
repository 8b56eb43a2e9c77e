/*
 * Translates between two sets of imaging types: sub-region bounds, channel colors and palettes,
 * gradation curves, pixel types and compression names. The bounds helpers narrow a SubsetBounds to
 * one z plane, one time point and an x/y region. That region can be given in pixels, or in a
 * scaled space that is mapped back to pixels. The channel helpers work in pairs.
 * ApplyColor/ApplyPalette/ApplySplineCurve build ChannelSettings values from colors, palettes and
 * spline points. ApplyGradient/ApplyGradationCurve write those values back onto a ChannelSetting.
 * Each pair undoes the other's changes, such as dropped or re-added curve endpoints.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Media;
using calnera.ImageAbstraction.Czi;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Imaging.View;

namespace calnera.ImageAbstraction.Czi
{
    internal static class BoundsExtensions
    {
        /// <summary>
        /// Maps a region given in the coordinate space of scaledBounds back to source pixels.
        /// Example: bounds StartX=100, SizeX=1000; scaledBounds X=0, Width=500 gives ratio 0.5. A
        /// region at X=50, Width=100 gives offsetFromLeft=100 and right=300, so StartX becomes 200
        /// and SizeX 200.
        /// </summary>
        public static SubsetBounds GetUnscaledSubregionBounds(this SubsetBounds bounds, System.Drawing.Rectangle scaledBounds, System.Drawing.Rectangle region, int t, int z)
        {
            // Clone and set to our desired t and z
            var newBounds = bounds.Clone();
            // Only one z plane and one time point are selected; every other dimension keeps the
            // values taken from bounds.
            newBounds.StartZ = z;

            newBounds.SizeZ = 1;
            newBounds.StartT = t;
            newBounds.SizeT = 1;

            // Compute the ratio between the scaled bounds and actual bounds.
            double scaleRatioX = (double)scaledBounds.Width / newBounds.SizeX;
            double scaleRatioY = (double)scaledBounds.Height / newBounds.SizeY;

            // Get the offsets for the region from the scaled bounds.
            int offsetFromLeft = (int)Math.Round((region.X - scaledBounds.X) / scaleRatioX);
            int offsetFromTop = (int)Math.Round((region.Y - scaledBounds.Y) / scaleRatioY);

            // The far edges are rounded on their own and the size is their difference.
            // Neighbouring regions that share an edge then map to the same pixel boundary, with no
            // one-pixel gap or overlap from rounding.
            int right = (int)Math.Round((region.X - scaledBounds.X + region.Width) / scaleRatioX);
            int bottom = (int)Math.Round((region.Y - scaledBounds.Y + region.Height) / scaleRatioY);

            // Apply those offsets to our new bounds (which are scaled down accordingly).
            newBounds.StartX += offsetFromLeft;
            newBounds.StartY += offsetFromTop;

            newBounds.SizeX = right - offsetFromLeft;
            newBounds.SizeY = bottom - offsetFromTop;

            return newBounds;
        }

        /// <summary>
        /// Like GetUnscaledSubregionBounds, but the region is already in pixel coordinates. X and Y
        /// are replaced outright, not offset from the start of bounds.
        /// </summary>
        public static SubsetBounds GetSubregionBounds(this SubsetBounds bounds, System.Drawing.Rectangle region, int t, int z)
        {
            // Clone and set to our desired t and z
            var newBounds = bounds.Clone();
            newBounds.StartZ = z;
            newBounds.SizeZ = 1;
            newBounds.StartT = t;
            newBounds.SizeT = 1;

            newBounds.StartX = region.X;
            newBounds.StartY = region.Y;
            newBounds.SizeX = region.Width;
            newBounds.SizeY = region.Height;

            return newBounds;
        }

        /// <summary>
        /// Keeps only X and Y; z, t and channel information is dropped.
        /// </summary>
        public static System.Windows.Int32Rect ToRect(this SubsetBounds bounds)
        {
            if (!bounds.ValidX || !bounds.ValidY)
                throw new ArgumentException("Bounds do not have valid X and Y dimensions.");

            return new System.Windows.Int32Rect(bounds.StartX, bounds.StartY, bounds.SizeX, bounds.SizeY);
        }
    }

    public static class ChannelSettingsExtensions
    {
        /// <summary>
        /// Adds one control point per palette entry at position i/255. A 256-entry palette
        /// therefore spans exactly 0 to 1, and entry 128 sits at about 0.502. Colors are built
        /// without alpha, so they are opaque.
        /// </summary>
        public static void ApplyPalette(this ChannelSettings channelSettings, ImagePalette palette)
        {
            var gradient = new ColorGradient
            {
                ControlPoints = palette.Items.Select((p, i) =>
                    new GradientPoint(System.Drawing.Color.FromArgb(p.Red, p.Green, p.Blue), i / 255.0f)).ToArray()
            };
            channelSettings.Gradient = gradient;
        }

        /// <summary>
        /// Builds a two-point gradient from black to the color, keeping its alpha. ApplyGradient
        /// recognises this two-point shape and reads the color back from the second point.
        /// </summary>
        public static void ApplyColor(this ChannelSettings channelSettings, System.Windows.Media.Color color)
        {
            var gradient = new ColorGradient
            {
                ControlPoints =
                [
                    new GradientPoint(System.Drawing.Color.Black, 0),
                    new GradientPoint(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), 1)
                ]
            };
            channelSettings.Gradient = gradient;
        }

        /// <summary>
        /// Counterpart of ApplyGradationCurve, which stores only interior points. Here the
        /// endpoints are added back when missing. Example: {(0.3, 0.4)} becomes (0,0), (0.3,0.4),
        /// (1,1).
        /// </summary>
        public static void ApplySplineCurve(this ChannelSettings channelSettings, PointCollection? splinePoints)
        {
            if (splinePoints is not null && splinePoints.Any())
            {
                var points = splinePoints.Select(p => new System.Drawing.PointF((float)p.X, (float)p.Y)).ToList();

                // Ensure the first point is at (0, 0)
                if (!splinePoints.Any(sp => sp.X == 0))
                {
                    points.Insert(0, new System.Drawing.PointF(0, 0));
                }

                // Ensure the last point is at (1, 1)
                if (!splinePoints.Any(sp => sp.X == 1))
                {
                    points.Add(new System.Drawing.PointF(1, 1));
                }

                // Apply the points
                channelSettings.GradationCurvePoints = [.. points];
            }
            else
            {
                // A null or empty collection gives the identity curve, so channel values pass
                // through unchanged.
                channelSettings.GradationCurvePoints =
                [
                    // Default linear curve
                    new System.Drawing.PointF(0, 0),
                    new System.Drawing.PointF(0.5f, 0.5f),
                    new System.Drawing.PointF(1, 1)
                ];
            }
        }
    }

    internal static class CziCompression
    {
        /// <summary>
        /// Validates the given compression method name.
        /// </summary>
        /// <param name="value">The name, must be an empty string (use default, same as not setting it at all), or one of the valid options: "Uncompressed", "Jpg", "JpgXr", "Zstd0", "Zstd1".</param>
        /// <exception cref="ArgumentException">Throws when the compression method name is unknown</exception>
        public static string? Validate(string? value)
        {
            // Matching is case-sensitive, so "jpg" throws. Null and the empty string both pass
            // through unchanged and mean the default.
            return value switch
            {
                null => value,
                "" => value,
                "Uncompressed" => value,
                "Jpg" => value,
                "JpgXr" => value,
                "Zstd0" => value,
                "Zstd1" => value,
                _ => throw new ArgumentException($"Unknown compression method: {value}")
            };
        }

        /// <summary>
        /// Anything other than null, empty or "Uncompressed" maps to Lossless, including "Jpg" and
        /// "JpgXr". The name is not validated here, so call Validate first if unknown names must be
        /// rejected.
        /// </summary>
        public static SaveCompressionMode GetCompressionMode(string? compressionMethod)
        {
            if (string.IsNullOrEmpty(compressionMethod) || compressionMethod == "Uncompressed")
            {
                return SaveCompressionMode.Uncompressed;
            }
            return SaveCompressionMode.Lossless;
        }
    }

    public static class CziConvert
    {
        /// <summary>
        /// X and Y are copied as they are. An invalid Z, T or C collapses to start 0 with size 1,
        /// so a plain 2D image becomes a single plane, time point and channel.
        /// </summary>
        public static PixelBounds ConvertBounds(SubsetBounds bounds)
        {
            var newBounds = new PixelBounds
            {
                X = bounds.StartX,
                Y = bounds.StartY,
                Z = bounds.ValidZ ? bounds.StartZ : 0,
                T = bounds.ValidT ? bounds.StartT : 0,
                C = bounds.ValidC ? bounds.StartC : 0,

                SizeX = bounds.SizeX,
                SizeY = bounds.SizeY,
                SizeZ = bounds.ValidZ ? bounds.SizeZ : 1,
                SizeT = bounds.ValidT ? bounds.SizeT : 1,
                SizeC = bounds.ValidC ? bounds.SizeC : 1
            };

            return newBounds;
        }

        /// <summary>
        /// Without extended support, only the three gray types convert, and a Bgr24 source throws.
        /// With extended support, the color and complex types are accepted too.
        /// </summary>
        public static PixelType ConvertPixelType(Zenlelio.Micro.Imaging.PixelType pixelType, bool extendedPixelTypeSupport)
        {
            // A null result from either helper means the type has no mapping.
            PixelType? convertedType = extendedPixelTypeSupport ? ConvertPixelTypeExtended(pixelType) : ConvertPixelTypeBasic(pixelType);

            if (convertedType == null)
                throw UnsupportedPixelType(pixelType);
            return (PixelType)convertedType;
        }

        private static ArgumentException UnsupportedPixelType(object pixelType)
        {
            return new ArgumentException("Unsupported pixel type:" + (pixelType != null ? pixelType.ToString() : null), nameof(pixelType));
        }

        /// <summary>
        /// Opposite direction with no basic/extended split. Every listed type maps to its
        /// same-named counterpart, and Invalid or any other value throws.
        /// </summary>
        public static Zenlelio.Micro.Imaging.PixelType ConvertPixelType(PixelType pixelType)
        {
            return pixelType switch
            {
                PixelType.Gray8 => Zenlelio.Micro.Imaging.PixelType.Gray8,
                PixelType.Gray16 => Zenlelio.Micro.Imaging.PixelType.Gray16,
                PixelType.Gray32Float => Zenlelio.Micro.Imaging.PixelType.Gray32Float,

                PixelType.Bgr24 => Zenlelio.Micro.Imaging.PixelType.Bgr24,
                PixelType.Bgr48 => Zenlelio.Micro.Imaging.PixelType.Bgr48,
                PixelType.Bgr96Float => Zenlelio.Micro.Imaging.PixelType.Bgr96Float,
                PixelType.Bgra32 => Zenlelio.Micro.Imaging.PixelType.Bgra32,
                PixelType.Gray64ComplexFloat => Zenlelio.Micro.Imaging.PixelType.Gray64ComplexFloat,
                PixelType.Bgr192ComplexFloat => Zenlelio.Micro.Imaging.PixelType.Bgr192ComplexFloat,

                PixelType.Invalid => throw UnsupportedPixelType(pixelType),
                _ => throw UnsupportedPixelType(pixelType),
            };
        }

        /// <summary>
        /// Falls back to the color and complex types only after the basic gray table returns null.
        /// </summary>
        private static PixelType? ConvertPixelTypeExtended(Zenlelio.Micro.Imaging.PixelType pixelType)
        {
            var basic = ConvertPixelTypeBasic(pixelType);
            if (basic is not null) return basic;

            // For the nullable return type, default is null, which ConvertPixelType turns into an
            // exception.
            return pixelType switch
            {
                Zenlelio.Micro.Imaging.PixelType.Bgr24 => PixelType.Bgr24,
                Zenlelio.Micro.Imaging.PixelType.Bgr48 => PixelType.Bgr48,
                Zenlelio.Micro.Imaging.PixelType.Bgr96Float => PixelType.Bgr96Float,
                Zenlelio.Micro.Imaging.PixelType.Bgra32 => PixelType.Bgra32,
                Zenlelio.Micro.Imaging.PixelType.Gray64ComplexFloat => PixelType.Gray64ComplexFloat,
                Zenlelio.Micro.Imaging.PixelType.Bgr192ComplexFloat => PixelType.Bgr192ComplexFloat,
                _ => default,
            };
        }

        private static PixelType? ConvertPixelTypeBasic(Zenlelio.Micro.Imaging.PixelType pixelType)
        {
            return pixelType switch
            {
                Zenlelio.Micro.Imaging.PixelType.Gray8 => PixelType.Gray8,
                Zenlelio.Micro.Imaging.PixelType.Gray16 => PixelType.Gray16,
                Zenlelio.Micro.Imaging.PixelType.Gray32Float => PixelType.Gray32Float,
                _ => default,
            };
        }
    }

    public static class CziExtensions
    {
        /// <summary>
        /// Samples the gradient at 256 evenly spaced positions, 0, 1/255 … 1, and writes them into
        /// the existing Items in order, dropping alpha. Items must hold at least 256 entries.
        /// </summary>
        public static void LoadGradient(this ImagePalette palette, ColorGradient gradient)
        {
            var arrVals = Enumerable.Range(0, 256).Select(v => v / 255.0f).ToArray();
            var colorGradient = gradient.ToArgb(arrVals)
                .Select(gc => System.Drawing.Color.FromArgb(gc))
                .Select(ConvertToPaletteEntry)
                .ToArray();

            for (int i = 0; i < 256; i++)
            {
                palette.Items[i] = colorGradient[i];
            }
        }

        /// <summary>
        /// Stores only points with X strictly between 0 and 1. The default (0,0)-(1,1) line
        /// therefore leaves an empty collection, and ApplySplineCurve adds the endpoints back when
        /// reading.
        /// </summary>
        public static void ApplyGradationCurve(this ChannelSetting cziSetting, System.Drawing.PointF[]? gradationPoints)
        {
            if (gradationPoints is null)
            {
                // Default linear spline 
                gradationPoints =
[
    new System.Drawing.PointF(0, 0),
                    new System.Drawing.PointF(1, 1)
];
            }

            ((DataMapping)cziSetting).SplinePoints = new PointCollection(gradationPoints.Where(p => p.X > 0 && p.X < 1).Select(p => new System.Windows.Point(p.X, p.Y)).ToArray());
        }

        /// <summary>
        /// With 2 control points, the channel uses a single color taken from the end point, so the
        /// start color and alpha are dropped. With 256 points, the callback may supply a built-in
        /// palette name. Any other count, a null callback or a null name gives a custom palette
        /// sampled from the gradient.
        /// </summary>
        public static void ApplyGradient(this ChannelSetting cziSetting, ColorGradient gradient, Func<string?>? getBuiltInPaletteName)
        {
            var noOfPoints = gradient.ControlPoints.Length;

            // Apply the control points.
            if (noOfPoints == 2)
            {
                cziSetting.ColorMode = ChannelColorModes.Color;
                var gradientColor = gradient.ControlPoints[1].Color;
                cziSetting.Color = System.Windows.Media.Color.FromRgb(gradientColor.R, gradientColor.G, gradientColor.B);
            }
            else
            {
                var paletteName = noOfPoints == 256 ? getBuiltInPaletteName?.Invoke() : null;
                if (paletteName is not null)
                {
                    cziSetting.ColorMode = ChannelColorModes.Palette;
                    cziSetting.PaletteName = paletteName;
                    cziSetting.HasCustomPalette = false;
                }
                else
                {
                    // Set the palette to custom (for our internal CZI document)
                    cziSetting.ColorMode = ChannelColorModes.Palette;
                    cziSetting.PaletteName = "Custom";
                    cziSetting.ActualPalette.LoadGradient(gradient);
                    cziSetting.HasCustomPalette = true;
                }
            }
        }

        /// <summary>
        /// Only red, green and blue are copied; alpha is discarded.
        /// </summary>
        public static ImagePalette.PaletteEntry ConvertToPaletteEntry(System.Drawing.Color color)
        {
            return new ImagePalette.PaletteEntry
            {
                Red = color.R,
                Green = color.G,
                Blue = color.B
            };
        }
    }
}
