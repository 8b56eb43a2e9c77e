using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using calnera.eve;
using calnera.eveviewer.core;
using calnera.objectstore;

namespace calnera.eveviewer
{
    /// <summary>
    /// Helpers of the 4D viewer: scene pictures and bitmaps as bytes, colour tables, picture
    /// downsampling and object bounds inside a clipping region.
    /// </summary>
    internal static partial class Utilities
    {
        /// <summary>A 32-bit bitmap of the scene buffer's BGRA rows; null for an empty buffer (nothing rendered).</summary>
        public static Bitmap SceneBufferToBitmap(SceneBuffer buffer)
        {
            if (buffer == null || buffer.Width <= 0 || buffer.Height <= 0 || buffer.Pixels == null)
                return null;
            var bitmap = new Bitmap(buffer.Width, buffer.Height, PixelFormat.Format32bppArgb);
            var data = bitmap.LockBits(new Rectangle(0, 0, buffer.Width, buffer.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < buffer.Height; y++)
                    Marshal.Copy(buffer.Pixels, y * buffer.Width * 4, data.Scan0 + y * data.Stride, buffer.Width * 4);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
            return bitmap;
        }

        /// <summary>The bitmap's pixels as rows of 32-bit BGRA, as the engine's UI images take them.</summary>
        public static byte[] BitmapToBytes(Bitmap bitmap)
        {
            return UIImage.FromBitmap(bitmap).Pixels;
        }

        /// <summary>A table of count entries (blue, green, red, opacity) running through the hues from startHue to endHue degrees, fully opaque.</summary>
        public static byte[] CreateRainbowLookup(int startHue, int endHue, int count)
        {
            var table = new byte[count * 4];
            for (int i = 0; i < count; i++)
            {
                double h = (startHue + (endHue - startHue) * (double)i / Math.Max(1, count - 1)) / 60.0;
                double x = 1 - Math.Abs(h % 2 - 1);
                double r = 0, g = 0, b = 0;
                switch ((int)h % 6)
                {
                    case 0: r = 1; g = x; break;
                    case 1: r = x; g = 1; break;
                    case 2: g = 1; b = x; break;
                    case 3: g = x; b = 1; break;
                    case 4: r = x; b = 1; break;
                    default: r = 1; b = x; break;
                }
                table[i * 4] = (byte)(b * 255);
                table[i * 4 + 1] = (byte)(g * 255);
                table[i * 4 + 2] = (byte)(r * 255);
                table[i * 4 + 3] = 255;
            }
            return table;
        }

        /// <summary>
        /// The picture scaled to width x height (bicubic or bilinear); a picture of that size is
        /// returned as it is, otherwise the source is disposed.
        /// </summary>
        public static Bitmap ApplyDownsampling(Bitmap source, int width, int height, bool bicubic)
        {
            if (source == null || (source.Width == width && source.Height == height) || width <= 0 || height <= 0)
                return source;
            var result = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(result))
            {
                g.InterpolationMode = bicubic ? InterpolationMode.HighQualityBicubic : InterpolationMode.HighQualityBilinear;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.DrawImage(source, new Rectangle(0, 0, width, height));
            }
            source.Dispose();
            return result;
        }

        /// <summary>The brightest colour of the transfer table (largest red + green + blue) times factor; black without a table.</summary>
        public static Color GetBrightestColor(IntensityTransferFunction itf, float factor)
        {
            var table = itf?.getITFBuffer();
            if (table == null || table.Length < 4)
                return Color.Black;
            int best = 0, bestSum = -1;
            for (int i = 0; i + 3 < table.Length; i += 4)
            {
                int sum = table[i] + table[i + 1] + table[i + 2];
                if (sum > bestSum)
                {
                    bestSum = sum;
                    best = i;
                }
            }
            Func<byte, int> scale = v => Math.Min(255, (int)(v * factor));
            return Color.FromArgb(scale(table[best + 2]), scale(table[best + 1]), scale(table[best]));
        }

        /// <summary>The bounds moved into the clipping region: its origin becomes 0.</summary>
        public static ObjectBounds ApplyROI(ObjectBounds bounds, ClippingRegion roi)
        {
            if (bounds == null)
                return null;
            return new ObjectBounds(bounds.X1 - roi.X, bounds.X2 - roi.X, bounds.Y1 - roi.Y, bounds.Y2 - roi.Y, bounds.Z1 - roi.Z, bounds.Z2 - roi.Z, bounds.T1, bounds.T2);
        }

        /// <summary>
        /// Publishes the enabled clipping planes of the viewer as the document's sectional planes of the scope and
        /// frame (point in voxels, normal vector), so the sectional plane view can cut the image along them. A
        /// plane's render-space position is divided by the voxel scaling (z also by the z scaling) and its normal
        /// is the z axis turned by the first angle about x, then by the second about y.
        /// </summary>
        public static void WriteSectionalPlaneInterop(calnera.browser.Document document, calnera.ImageAbstraction.IImage5D scope, DataSlice[] slices, int frame,
            SharpDX.Vector3 voxelScaling, SharpDX.Vector3 volumeDimension, float zScaling)
        {
            var data = calnera.browser.sectionalplane.SectionalPlaneUserData.GetInstance(document);
            if (data == null || scope == null)
                return;
            var planes = new System.Collections.Generic.List<calnera.browser.sectionalplane.SectionalPlane>();
            for (int i = 0; i < slices.Length; i++)
            {
                DataSlice slice = slices[i];
                if (slice == null || !slice.Enabled)
                    continue;
                var scaling = new SharpDX.Vector3(voxelScaling.X, voxelScaling.Y, voxelScaling.Z * (zScaling == 0 ? 1 : zScaling));
                SharpDX.Vector3 voxel = new SharpDX.Vector3(
                    scaling.X != 0 ? slice.Position.X / scaling.X : slice.Position.X,
                    scaling.Y != 0 ? slice.Position.Y / scaling.Y : slice.Position.Y,
                    scaling.Z != 0 ? slice.Position.Z / scaling.Z : slice.Position.Z);
                var rotation = SharpDX.Matrix.RotationX(SharpDX.MathUtil.DegreesToRadians(slice.FirstRotationAngle))
                    * SharpDX.Matrix.RotationY(SharpDX.MathUtil.DegreesToRadians(slice.SecondRotationAngle));
                SharpDX.Vector3 normal = SharpDX.Vector3.TransformNormal(SharpDX.Vector3.UnitZ, rotation);
                planes.Add(new calnera.browser.sectionalplane.SectionalPlane
                {
                    Name = "Clipping Plane " + (i + 1),
                    ScopeId = scope.Id,
                    Frame = frame,
                    X = voxel.X, Y = voxel.Y, Z = voxel.Z,
                    vX = normal.X, vY = normal.Y, vZ = normal.Z
                });
            }
            data.SetPlanes(scope.Id, planes);
        }
    }
}
