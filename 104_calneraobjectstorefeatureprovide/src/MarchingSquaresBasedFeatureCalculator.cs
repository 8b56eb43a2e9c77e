/*
 * Measures a region mask's area and boundary length in physical units with a marching-squares
 * pass. A 2×2 window slides over every position in and around the mask bounds, and its four
 * inside/outside tests form a 4-bit index. That index picks an area fraction from Areas and a
 * boundary segment type from Lines, which CalculateAreaAndCircumference scales by the pixel size.
 * The per-window parts are summed.
 */
using calnera.objectstore.regionmask;
using calnera.ImageAbstraction;
using System.Threading;

namespace calnera.objectstore.featureprovider;

internal class MarchingSquaresBasedFeatureCalculator
{
    public static void CalculateMarchingSquareFeature(RegionMask mask, PixelSize pixelSize, CancellationToken token, out double area, out double circumference)
    {
        area = 0;
        circumference = 0;

        try
        {
            // Starting one pixel before the lower bounds makes windows that straddle the first row
            // and column count, so edges on every side of the mask are included.
            for (int y = mask.Bounds.Y1 - 1; y <= mask.Bounds.Y2; ++y)
            {
                // A cancelled token makes both results NaN, as any exception does in the catch
                // below, so a partial sum is never returned.
                if (token.IsCancellationRequested)
                {
                    area = double.NaN;
                    circumference = double.NaN;
                    return;
                }

                for (int x = mask.Bounds.X1 - 1; x <= mask.Bounds.X2; ++x)
                {
                    // Bits are 1 for (x,y), 2 for (x+1,y), 4 for (x+1,y+1) and 8 for (x,y+1); for
                    // example, only (x,y) and (x+1,y) inside gives 3, a horizontal segment and
                    // half a pixel of area.
                    int lookupIndex = 0;
                    if (mask.Contains(x, y))
                        lookupIndex |= 0x1;

                    if (mask.Contains(x + 1, y))
                        lookupIndex |= 0x2;

                    if (mask.Contains(x + 1, y + 1))
                        lookupIndex |= 0x4;

                    if (mask.Contains(x, y + 1))
                        lookupIndex |= 0x8;

                    CalculateAreaAndCircumference(Lines[lookupIndex], Areas[lookupIndex], pixelSize, out var subArea, out var subCircumference);

                    area += subArea;
                    circumference += subCircumference;
                }
            }
        }
        catch
        {
            area = double.NaN;
            circumference = double.NaN;
        }
    }

    enum LineType
    {
        Diagonal,
        Horizontal,
        Vertical,
        TwoTimesDiagonal,
        None
    }
    /// <summary>
    /// Indexed by the same 4-bit value as Areas; both tables need all 16 entries.
    /// </summary>
    private static LineType[] Lines = new LineType[] {
        LineType.None,          //0000    None
        LineType.Diagonal,      //0001    0.125
        LineType.Diagonal,      //0010    0.125
        LineType.Horizontal,    //0011    0.500
        LineType.Diagonal,      //0100    0.125
        LineType.TwoTimesDiagonal,//0101    0.750    even
        LineType.Vertical,      //0110    0.500
        LineType.Diagonal,      //0111    0.875
        LineType.Diagonal,      //1000    0.125
        LineType.Vertical,      //1001    0.500
        LineType.TwoTimesDiagonal,//1010    0.750    even
        LineType.Diagonal,      //1011    0.875
        LineType.Horizontal,    //1100    0.500
        LineType.Diagonal,      //1101    0.875
        LineType.Diagonal,      //1110    0.875
        LineType.None           //1111    1.000
    };

    private static double[] Areas = new double[] {
        0.0,        //0000    None
        0.125,      //0001    0.125
        0.125,      //0010    0.125
        0.5,        //0011    0.500
        0.125,      //0100    0.125
        0.75,       //0101    0.750    even
        0.5,        //0110    0.500
        0.875,      //0111    0.875
        0.125,      //1000    0.125
        0.5,        //1001    0.500
        0.75,       //1010    0.750    even
        0.875,      //1011    0.875
        0.5,        //1100    0.500
        0.875,      //1101    0.875
        0.875,      //1110    0.875
        1.00,        //1111    1.000
    };

    private static void CalculateAreaAndCircumference(LineType lines, double area, PixelSize pixelSize, out double subArea, out double subCircumference)
    {
        switch (lines)
        {
            case LineType.Diagonal:
                // A diagonal runs from edge midpoint to edge midpoint, so its length is the
                // hypotenuse of half a pixel in each direction, about 0.707 for 1×1 pixels.
                subCircumference = Math.Sqrt(pixelSize.X * pixelSize.X * 0.25 + pixelSize.Y * pixelSize.Y * 0.25);
                break;
            case LineType.Horizontal:
                subCircumference = pixelSize.X;
                break;
            case LineType.Vertical:
                subCircumference = pixelSize.Y;
                break;
            case LineType.TwoTimesDiagonal:
                subCircumference = Math.Sqrt(pixelSize.X * pixelSize.X * 0.25 + pixelSize.Y * pixelSize.Y * 0.25) * 2.0;
                break;
            default:
                subCircumference = 0;
                break;
        }

        // An isolated pixel of unit size falls in four windows with one bit set, giving area 4 ×
        // 0.125 = 0.5 and circumference about 2.83.
        subArea = area * pixelSize.X * pixelSize.Y;
    }
}
