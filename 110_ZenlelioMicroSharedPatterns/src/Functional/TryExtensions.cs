/*
 * Turns thrown exceptions into failed Exceptional results, either from a deferred computation or
 * from a bind step.
 */
namespace Zenlelio.Micro.SharedPatterns.Functional;

[DebuggerStepThrough]
public static class TryExtensions {
    public static Exceptional<T> Run<T>(this TryExceptional<T> @try) {
        try {
            return @try();
        }
        catch (Exception e) {
            return e;
        }
    }
    /// <summary>
    /// f runs only when exceptional holds a value. An exception thrown by f becomes a failed result
    /// through the implicit conversion from Exception.
    /// </summary>
    public static Exceptional<TOut> TryBind<TIn, TOut>(
        this Exceptional<TIn> exceptional, Func<TIn, Exceptional<TOut>> f) =>
        exceptional.Bind((value) => {
            try {
                return f(value);
            }
            catch (Exception e) {
                return e;
            }
        });
}
