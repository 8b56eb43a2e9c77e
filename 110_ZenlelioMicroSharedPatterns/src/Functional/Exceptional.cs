/*
 * Holds either a value or an exception in one readonly struct, and only a non-null exception marks
 * the failure case. Values and exceptions convert into it implicitly, and Match picks the branch
 * to run.
 */
using System.Diagnostics;

namespace Zenlelio.Micro.SharedPatterns.Functional;

[DebuggerStepThrough]
public readonly struct Exceptional<TValue>
{
    private readonly TValue? value;
    private readonly Exception? exception;

    internal Exceptional(TValue? value, Exception? exception)
    {
        this.value = value;
        this.exception = exception;
    }

    public static implicit operator Exceptional<TValue>(TValue val)
        => Factories.Success<TValue>(val);

    public static implicit operator Exceptional<TValue>(Exception ex)
        => Factories.Exception<TValue>(ex);

    /// <summary>
    /// On failure the held exception is rethrown; on success the stored value is returned as is.
    /// </summary>
    public static explicit operator TValue(Exceptional<TValue> value)
        => value.Match(v => v!, ex => throw ex);

    /// <summary>
    /// A default(Exceptional&lt;TValue&gt;) counts as success with a default value, because its
    /// exception field is null.
    /// </summary>
    public TOutput Match<TOutput>(Func<TValue, TOutput> success, Func<Exception, TOutput> failed) =>
        exception is null ? success(value!) : failed(exception);

    public void Match(Action<TValue> success, Action<Exception> failed)
    {
        if (exception is null)
        {
            success(value!);
        }
        else
        {
            failed(exception);
        }
    }
}
