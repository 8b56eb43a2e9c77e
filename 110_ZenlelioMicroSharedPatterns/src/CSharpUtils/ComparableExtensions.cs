/*
 * Clamps comparable values into bounds by composing the Min and Max helpers, which compare only
 * through CompareTo.
 */
namespace Zenlelio.Micro.SharedPatterns.CSharpUtils;

public static class ComparableExtensions {
    public static T LimitTo<T>(this T input, Range<T> limits) where T : IComparable<T> =>
        input.LimitTo(limits.Min, limits.Max);

    /// <summary>
    /// Max first lifts input to lowerLimit, then Min caps it, so 15 with limits 0..10 gives 15 then
    /// 10. If lowerLimit exceeds upperLimit, upperLimit wins.
    /// </summary>
    public static T LimitTo<T>(this T input, T lowerLimit, T upperLimit) where T : IComparable<T> =>
        Min(Max(input, lowerLimit), upperLimit);

    public static T LimitToAtLeast<T>(this T input, T lowerLimit) where T : IComparable<T> =>
        Max(input, lowerLimit);

    public static T LimitToAtMost<T>(this T input, T upperLimit) where T : IComparable<T> =>
        Min(input, upperLimit);

    /// <summary>
    /// On a tie x is returned, here and in Max.
    /// </summary>
    public static T Min<T>(T x, T y) where T : IComparable<T> =>
        x.CompareTo(y) > 0 ? y : x;

    public static T Max<T>(T x, T y) where T : IComparable<T> =>
        x.CompareTo(y) < 0 ? y : x;
}
