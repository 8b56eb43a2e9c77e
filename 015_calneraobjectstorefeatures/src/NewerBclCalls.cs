using System.Globalization;

namespace calnera.objectstore.features;

// .NET Framework 4.8 lacks these calls of newer frameworks (MemoryExtensions.IndexOfAnyInRange,
// CompareOptions.NumericOrdering, Math.Acosh/Asinh/Atanh); the feature code calls them here.

internal static class SpanCalls
{
    public static int IndexOfAnyInRange(this ReadOnlySpan<char> span, char lowInclusive, char highInclusive)
    {
        for (int i = 0; i < span.Length; i++)
        {
            if (span[i] >= lowInclusive && span[i] <= highInclusive)
                return i;
        }
        return -1;
    }
}

internal static class MathCalls
{
    public static double Acosh(double x) => Math.Log(x + Math.Sqrt(x * x - 1.0));

    public static double Asinh(double x) => double.IsInfinity(x) ? x : Math.Log(x + Math.Sqrt(x * x + 1.0));

    public static double Atanh(double x) => 0.5 * Math.Log((1.0 + x) / (1.0 - x));
}

/// <summary>
/// Culture comparison in which runs of ASCII digits compare by their numeric value, as
/// CompareOptions.NumericOrdering does: "Image2" sorts before "Image10".
/// </summary>
internal sealed class NumericOrderingComparer : StringComparer
{
    private readonly CompareInfo m_compareInfo;

    public NumericOrderingComparer(CultureInfo culture)
    {
        m_compareInfo = culture.CompareInfo;
    }

    public static int Compare(string strA, string strB, CultureInfo culture) => new NumericOrderingComparer(culture).Compare(strA, strB);

    public override int Compare(string x, string y)
    {
        if (ReferenceEquals(x, y)) return 0;
        if (x is null) return -1;
        if (y is null) return 1;

        int i = 0, j = 0;
        while (i < x.Length && j < y.Length)
        {
            if (IsDigit(x[i]) && IsDigit(y[j]))
            {
                int si = i, sj = j;
                while (si < x.Length && x[si] == '0') si++;
                while (sj < y.Length && y[sj] == '0') sj++;
                int ei = si, ej = sj;
                while (ei < x.Length && IsDigit(x[ei])) ei++;
                while (ej < y.Length && IsDigit(y[ej])) ej++;
                int lengthDiff = (ei - si) - (ej - sj);
                if (lengthDiff != 0) return lengthDiff < 0 ? -1 : 1;
                int digits = string.CompareOrdinal(x, si, y, sj, ei - si);
                if (digits != 0) return digits < 0 ? -1 : 1;
                i = ei;
                j = ej;
            }
            else
            {
                int ei = i, ej = j;
                while (ei < x.Length && !IsDigit(x[ei])) ei++;
                while (ej < y.Length && !IsDigit(y[ej])) ej++;
                int text = m_compareInfo.Compare(x, i, ei - i, y, j, ej - j, CompareOptions.None);
                if (text != 0) return text;
                i = ei;
                j = ej;
            }
        }
        return (x.Length - i).CompareTo(y.Length - j);
    }

    public override bool Equals(string x, string y) => Compare(x, y) == 0;

    public override int GetHashCode(string obj) => obj is null ? 0 : m_compareInfo.GetHashCode(obj, CompareOptions.None);

    private static bool IsDigit(char c) => c >= '0' && c <= '9';
}
