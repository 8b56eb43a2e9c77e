/*
 * Rasterizes an ellipse, given by its center, semi-axes h and v and a rotation in radians, into a
 * RegionMask with one span per integer row. The constructor expands the rotated ellipse into
 * quadratic coefficients once. For a row at offset y from the center, ExtractScanline solves that
 * quadratic in x to get the left and right boundary. GetRegionMask takes the rows inside the
 * bounding box, fills one Scanline per row and passes them to RegionMask.Trim. GetXRange and
 * GetMaxYRange expose the same math for callers that walk the rows themselves.
 */
using System;
using calnera.objectstore.geometry;

namespace calnera.objectstore.regionmask
{
    public class EllipseRegionMaskBuilder
    {
        private double H;
        private double SqrH;

        private double V;
        private double SqrV;

        private double Sin;
        private double SqrSin;

        private double Cos;
        private double SqrCos;

        /// <summary>
        /// Coefficients of v²(x·cos+y·sin)² + h²(y·cos−x·sin)² = h²v² expanded into x², xy and y²
        /// terms and the right side. The x² and y² coefficients are also the squared half-height
        /// and half-width of the bounding box.
        /// </summary>
        private double SqrVCosHSin;
        private double SqrVSinHCos;
        private double DblCosSinSqrVH;
        private double SqrHV;

        private double CenterX;
        private double CenterY;

        public static RegionMask GetRegionMask(Bounds2D bounds, double rotation = 0.0)
        {
            EllipseRegionMaskBuilder builder = new EllipseRegionMaskBuilder(bounds, rotation);

            return builder.GetRegionMask();
        }

        public static RegionMask GetRegionMask(double centerX, double centerY, double h, double v, double rotation = 0.0)
        {
            EllipseRegionMaskBuilder builder = new EllipseRegionMaskBuilder(centerX, centerY, h, v, rotation);

            return builder.GetRegionMask();
        }

        /// <summary>
        /// Inscribes the ellipse in the bounds: the center is the corners' midpoint and the
        /// semi-axes are half of SizeX and SizeY.
        /// </summary>
        public EllipseRegionMaskBuilder(Bounds2D bounds, double rotation) :
            this((bounds.X1 + bounds.X2) / 2.0, (bounds.Y1 + bounds.Y2) / 2.0, bounds.SizeX / 2.0, bounds.SizeY / 2.0, rotation)
        {
        }

        public EllipseRegionMaskBuilder(double centerX, double centerY, double h, double v, double rotation)
        {
            H = h;
            SqrH = H * H;

            V = v;
            SqrV = V * V;

            Sin = Math.Sin(rotation);
            SqrSin = Sin * Sin;

            Cos = Math.Cos(rotation);
            SqrCos = Cos * Cos;

            SqrVCosHSin = SqrV * SqrCos + SqrH * SqrSin;
            SqrVSinHCos = SqrV * SqrSin + SqrH * SqrCos;
            DblCosSinSqrVH = 2.0 * Cos * Sin * (SqrV - SqrH);
            SqrHV = SqrH * SqrV;

            CenterX = centerX;
            CenterY = centerY;
        }

        public bool GetXRange(double y, out double x1, out double x2)
        {
            bool found = ExtractScanline(y - CenterY, out x1, out x2);
            if (found)
            {
                x1 = x1 + CenterX;
                x2 = x2 + CenterX;
            }
            return found;

        }

        /// <summary>
        /// Rounds both ends of the vertical extent to the nearest row, so the range can reach half
        /// a row past the ellipse. With CenterY 10 and half-height 2.6 it gives rows 7 to 13, where
        /// GetRegionMask keeps rows 8 to 12.
        /// </summary>
        public void GetMaxYRange(out int y1, out int y2)
        {
            double b = Math.Sqrt(SqrVCosHSin);
            y1 = (int)Math.Floor(CenterY - b + 0.5);
            y2 = (int)Math.Ceiling(CenterY + b - 0.5);
        }

        private RegionMask GetRegionMask()
        {
            double a = Math.Sqrt(SqrVSinHCos);
            double b = Math.Sqrt(SqrVCosHSin);

            // Only integer coordinates inside the bounding box count. Center (5,5) with h 2, v 1
            // and no rotation gives columns 3 to 7 and rows 4 to 6.
            int x1 = (int)Math.Ceiling(CenterX - a);
            int y1 = (int)Math.Ceiling(CenterY - b);

            int height = (int)Math.Floor(CenterY + b) - y1 + 1;
            int width = (int)Math.Floor(CenterX + a) - x1 + 1;

            // If no integer row or column lies inside, the mask is empty; the row count is capped
            // before the scanline array is allocated.
            if (height <= 0 || width <= 0)
            {
                return RegionMask.Empty;
            }
            else if (height > 536870912)
            {
                throw new Exception("Creation of sphere failed. Scanline array too big (possibly due to pixel size difference).");
            }
            else if (width == 1 || height == 1)
            {
                return new RectangleRegionMask(new Bounds2D(x1, y1, x1 + width - 1, y1 + height - 1));
            }
            else
            {
                Scanline[] scanlines = new Scanline[height];

                int y = y1;
                for (int i = 0; i < scanlines.Length; i++)
                {
                    // Rows are solved relative to the center, which is the input ExtractScanline
                    // expects.
                    scanlines[i] = ExtractScanline(y - CenterY);
                    y++;
                }

                return RegionMask.Trim(y1, scanlines);
            }
        }

        private Scanline ExtractScanline(double y)
        {
            int scanlineLeft = Int32.MaxValue;
            int scanlineRight = Int32.MinValue;

            double x1;
            double x2;
            if (ExtractScanline(y, out x1, out x2))
            {
                // Ceiling and floor keep only pixels inside the boundary, so a row spanning 3.2 to
                // 3.8 holds no integer X and yields an empty scanline.
                scanlineLeft = (int)Math.Ceiling(x1 + CenterX);
                scanlineRight = (int)Math.Floor(x2 + CenterX);

                if (scanlineRight < scanlineLeft)
                {
                    return Scanline.Empty;
                }

                return Scanline.Full(scanlineLeft, scanlineRight);
            }
            return Scanline.Empty;
        }

        private bool ExtractScanline(double y, out double x1, out double x2)
        {
            double a = SqrVCosHSin;
            double b = y * DblCosSinSqrVH;
            double c = y * y * SqrVSinHCos - SqrHV;

            double num = b * b - 4 * a * c;

            // a is zero only for a degenerate ellipse, and using it would divide by zero. A
            // negative discriminant means the row misses the ellipse. Because a is positive past
            // this check, x1 never exceeds x2.
            if (a == 0 || num < 0)
            {
                x1 = 0;
                x2 = 0;
                return false;
            }

            double discriminant = Math.Sqrt(num);

            x1 = (-b - discriminant) / (2 * a);
            x2 = (-b + discriminant) / (2 * a);
            return true;
        }
    }
}
