/*
 * Chains an awaited optional value into a further asynchronous step that also yields an optional
 * value, short-circuiting to None.
 */
using System.Diagnostics;

namespace Zenlelio.Micro.SharedPatterns.Functional;

[DebuggerStepThrough]
public static class AsyncOptionExtensions
{
    /// <summary>
    /// Awaits the source first; Match then runs f on a present value, or returns an already
    /// completed None task without calling f.
    /// </summary>
    public static async Task<Option<TReturn>> BindAsync<TValue, TReturn>(
        this Task<Option<TValue>> @this,
        Func<TValue, Task<Option<TReturn>>> f) =>
        await (await @this).Match(
            f,
            () => Task.FromResult((Option<TReturn>)Factories.None));
}
