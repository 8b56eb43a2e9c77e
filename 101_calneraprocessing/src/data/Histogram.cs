/*
 * Spaces bins evenly from Minimum (bin 0) to Maximum (last bin). GetBin truncates values and
 * clamps them into range.
 */
namespace calnera.processing.data;

public class Histogram : Extrema
{
    public int NumberOfBins;
    public long[] Frequencies;

    public double GetValue(int index) => Minimum + (Maximum - Minimum) * index / (NumberOfBins - 1);
    public int GetBin(double value) => Math.Max(0, Math.Min(NumberOfBins - 1, (int)((value - Minimum) / (Maximum - Minimum) * (NumberOfBins - 1))));

    /// <summary>
    /// n is one-based; if fewer than n bins are occupied, or n &lt;= 0, the last bin is returned.
    /// </summary>
    public int GetNthBin(int n)
    {
        for (int i = 0; i < NumberOfBins; i++)
        {
            if (Frequencies[i] > 0)
            {
                n--;
                if (n == 0)
                    return i;
            }
        }

        return NumberOfBins - 1;
    }
}
