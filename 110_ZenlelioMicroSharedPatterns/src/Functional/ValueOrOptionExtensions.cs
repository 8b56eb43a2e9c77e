/*
 * Maps NaN and infinite doubles to None and other doubles to values.
 */
namespace Zenlelio.Micro.SharedPatterns.Functional;
public static class ValueOrOptionExtensions {
    public static Option<double> ValidOrNone(this double value) =>
        double.IsNaN(value) || double.IsInfinity(value) ? Factories.None : value;
}
