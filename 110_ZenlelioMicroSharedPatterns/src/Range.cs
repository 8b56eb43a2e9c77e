/*
 * Closed interval over any IComparable type, with max required to be at least min when it is
 * constructed. Containment and intersection work through CompareTo, while equality and hashing use
 * the default equality comparer of T. The non-generic Range class adds factory methods that infer
 * T.
 */
using System.Globalization;

namespace Zenlelio.Micro.SharedPatterns;

public readonly struct Range<T> : IEquatable<Range<T>>
    where T : IComparable<T>
{
    public Range(T min, T max)
    {
        // An equal min and max is allowed, so a single-point range is valid.
        if (max.CompareTo(min) < 0)
        {
            string message = string.Format(CultureInfo.InvariantCulture, "Max ({0}) must be greater or equal to min ({1}).", max, min);
            throw new ArgumentOutOfRangeException(nameof(max), max, message);
        }

        Min = min;
        Max = max;
    }

    public T Min { get; }

    public T Max { get; }

    public static bool operator ==(Range<T> left, Range<T> right)
        => left.Equals(right);

    public static bool operator !=(Range<T> left, Range<T> right)
        => !(left == right);

    /// <summary>
    /// Both ends are inclusive, e.g. [1, 5] contains both 1 and 5.
    /// </summary>
    public bool Contains(T value)
        => value.CompareTo(Min) >= 0 && value.CompareTo(Max) <= 0;

    public bool Contains(Range<T> other)
        => Contains(other.Min) && Contains(other.Max);

    /// <summary>
    /// The third test covers a range that spans this one completely, e.g. [0, 10] against [1, 5].
    /// Touching ends such as [1, 5] and [5, 8] also count as intersecting.
    /// </summary>
    public bool Intersects(Range<T> other)
        => Contains(other.Min) ||
            Contains(other.Max) ||
            other.Contains(this);

    public override string ToString()
        => string.Format(CultureInfo.InvariantCulture, "[Min = {0}, Max = {1}]", Min, Max);

    public bool Equals(Range<T> other)
        => EqualityComparer<T>.Default.Equals(Min, other.Min) &&
            EqualityComparer<T>.Default.Equals(Max, other.Max);

    public override bool Equals(object? obj)
        => obj is Range<T> value && Equals(value);

    public override int GetHashCode()
    {
        unchecked
        {
            int hashCode = EqualityComparer<T>.Default.GetHashCode(Min);
            // Multiplying by 397 before the XOR makes [a, b] and [b, a] hash differently in
            // general; the unchecked block lets the product wrap on overflow.
            hashCode = (hashCode * 397) ^ EqualityComparer<T>.Default.GetHashCode(Max);
            return hashCode;
        }
    }
}

/// <summary>
/// Non-generic companion class, so callers can let type inference pick T.
/// </summary>
public static class Range
{
    public static Range<T> Create<T>(T min, T max)
        where T : IComparable<T>
        => new Range<T>(min, max);

    /// <summary>
    /// Both ends are default(T), so for int the result is [0, 0].
    /// </summary>
    public static Range<T> Zero<T>()
      where T : IComparable<T>
      => new Range<T>(default!, default!);
}
