using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Zenlelio.Micro.SharedPatterns.Collections;

namespace Zenlelio.Micro.SharedPatterns.Functional;

[DebuggerStepThrough]
public static class OptionExtensions
{
    #region Primitive Extension 

    /// <summary>
    ///     Projects contained value.
    /// <remarks>LINQ pattern: Select</remarks>
    /// </summary>
    /// <typeparam name="TValue">Value type passed to functional programming next process.</typeparam>
    /// <typeparam name="TReturn">Return value type</typeparam>
    /// <param name="this">Some/None type container.</param>
    /// <param name="f">function for some/none</param>
    /// <returns>wrapped return value</returns>
    public static Option<TReturn> Map<TValue, TReturn>(this Option<TValue> @this, Func<TValue, TReturn> f)
    {
        return @this.Match<Option<TReturn>>(v => Factories.Some(f(v)), () => Factories.None);
    }

    /// <summary>
    ///     Projects contained value.
    /// </summary>
    /// <typeparam name="TValue">Value type passed to functional programming next process.</typeparam>
    /// <typeparam name="TReturn">Return value type</typeparam>
    /// <param name="this">Some/None type container.</param>
    /// <param name="f">function for some/none</param>
    /// <returns>wrapped return value</returns>
    public static Option<TReturn> Select<TValue, TReturn>(this Option<TValue> @this, Func<TValue, TReturn> f)
    {
        return Map(@this, f);
    }

    /// <summary>
    ///     Connect Some or None dependent process.
    /// <remarks>LINQ pattern: SelectMany</remarks>
    /// </summary>
    /// <typeparam name="TValue">Value type passed to functional programming next process.</typeparam>
    /// <typeparam name="TReturn">Value type to return from function.</typeparam>
    /// <param name="this">Some/None type container.</param>
    /// <param name="f">Function for some.</param>
    /// <returns>return value</returns>
    public static Option<TReturn> Bind<TValue, TReturn>(this Option<TValue> @this, Func<TValue, Option<TReturn>> f)
    {
        return @this.Match(f, () => Factories.None);
    }

    /// <summary>
    ///     Connect Some or None dependent process.
    /// </summary>
    /// <typeparam name="TValue">Value type passed to functional programming next process.</typeparam>
    /// <typeparam name="TReturn">Value type to return from function.</typeparam>
    /// <param name="this">some state.</param>
    /// <param name="f">Function for some.</param>
    /// <returns>return value</returns>
    public static Option<TReturn> Bind<TValue, TReturn>(this Option.Some<TValue> @this,
        Func<TValue, Option<TReturn>> f)
    {
        return Bind((Option<TValue>)@this, f);
    }

    public static Option<TReturn> SelectMany<TValue, TReturn>(this Option<TValue> @this,
        Func<TValue, Option<TReturn>> f)
    {
        return Bind(@this, f);
    }

    public static Option<TResult> SelectMany<T, TReturn, TResult>(this Option<T> @this, Func<T, Option<TReturn>> bind,
        Func<T, TReturn, TResult> project)
    {
        return @this.Match(t =>
        {
            var b = bind(t);
            return b.Match<Option<TResult>>(r => Factories.Some(project(t, r)), () => Factories.None);
        }, () => Factories.None);
    }

    public static Option<T> Where<T>(this Option<T> @this, Predicate<T> p)
    {
        return @this.Bind<T, T>(v => p(v) ? Factories.Some(v) : Factories.None);
    }

    #endregion

    #region public method

    /// <summary>
    /// Returns the original value when Some; the alternative factory runs only when the option is
    /// None, and its result is returned unchanged.
    /// </summary>
    public static Option<T> Else<T>(this Option<T> option, Func<Option<T>> alternative)
    {
        return option.Match(some => Factories.Some(some), alternative);
    }

    /// <summary>
    /// The alternative is invoked lazily, only on None, so an expensive or throwing fallback costs
    /// nothing when a value is present.
    /// </summary>
    public static T IfNone<T>(this Option<T> option, [DisallowNull] Func<T> alternative)
    {
        return option.Match(v => v, alternative);
    }

    /// <summary>
    /// The alternative here is evaluated by the caller before the call, even when the option is
    /// Some.
    /// </summary>
    public static T IfNone<T>(this Option<T> option, T alternative)
    {
        return option.IfNone(() => alternative);
    }

    /// <summary>
    /// Runs the action only on Some; the mapped result is discarded, so this exists purely for the
    /// side effect.
    /// </summary>
    public static void IfSome<T>(this Option<T> @this, Action<T> action)
    {
        @this.Map(action.ToFunc());
    }

    /// <summary>
    /// Returns the same option after the side effect, so it can sit mid-chain without changing the
    /// flow.
    /// </summary>
    public static Option<T> Tee<T>(this Option<T> @this, Action<T> action)
    {
        @this.IfSome(action);
        return @this;
    }

    /// <summary>
    /// Mirror of Tee for the None branch: the action runs only when no value is present.
    /// </summary>
    public static Option<T> TeeIfNone<T>(this Option<T> @this, Action action)
    {
        if (!@this.IsSome) action();
        return @this;
    }

    /// <summary>
    /// Both None and Some of an empty sequence yield a one-element sequence holding defaultValue; a
    /// non-empty Some passes through as is.
    /// </summary>
    public static IEnumerable<T> DefaultIfNoneOrEmpty<T>(this Option<IEnumerable<T>> @this, T defaultValue)
    {
        return @this.Match(v => v, Enumerable.Empty<T>).DefaultIfEmpty(defaultValue);
    }

    /// <summary>
    ///     Sequence collection item values from IEnumerable[Option]&lt;T&gt; to Option[IEnumerable&lt;T&gt;]
    /// </summary>
    /// <typeparam name="T">Type of some value.</typeparam>
    /// <param name="input">collection of Some/None value.</param>
    /// <returns>aggregated state</returns>
    public static Option<IEnumerable<T>> Sequence<T>(this IEnumerable<Option<T>> input)
    {
        // Starts from Some(empty); any None in the input makes the accumulator None from then on.
        // Example: [Some 1, Some 2] gives Some [1, 2], [Some 1, None] gives None, an empty input
        // gives Some of an empty sequence.
        return input.Aggregate((Option<IEnumerable<T>>)Factories.Some(Enumerable.Empty<T>()),
            (accumulate, current) =>
                current.SelectMany(
                    some => accumulate,
                    (some, r) => r.Append(some)));
    }

    /// <summary>
    ///     Get collection values if Some from IEnumerable[Option]&lt;T&gt;
    /// </summary>
    /// <typeparam name="T">Type of some value.</typeparam>
    /// <param name="input">collection of Some/None value.</param>
    /// <returns>aggregated state</returns>
    public static IEnumerable<T> Choose<T>(this IEnumerable<Option<T>> input)
    {
        // None items are skipped and Some values appended in input order. The accumulator is
        // materialized to an array before each append, so the appends do not pile up as nested
        // lazy wrappers.
        return input.Aggregate(Enumerable.Empty<T>(),
            (accumulate, current) =>
                current.Match((accumulate as T[] ?? accumulate.ToArray()).Append, () => accumulate));
    }

    /// <summary>
    ///     Project values and Get collection values if Some by applying a transform function to each element
    ///     from IEnumerable[Option]&lt;T&gt;
    /// </summary>
    /// <typeparam name="T">Source Type</typeparam>
    /// <typeparam name="TReturn">Projection type</typeparam>
    /// <param name="input">collection of Some/None value.</param>
    /// <param name="selector">transform function</param>
    /// <returns>aggregated state</returns>
    public static IEnumerable<TReturn> Choose<T, TReturn>(this IEnumerable<T> input,
        Func<T, Option<TReturn>> selector)
    {
        // The selector runs once per element; elements mapping to None are dropped.
        return input.Select(selector).Choose();
    }

    /// <summary>
    ///     Sequence collection item values from IEnumerable[Option]&lt;T&gt; to Option[IEnumerable&lt;T&gt;].
    /// </summary>
    /// <typeparam name="T">value type of Some.</typeparam>
    /// <param name="input">collection of Some/None value.</param>
    public static Option<IEnumerable<T>> ChooseOptional<T>(this IEnumerable<Option<T>> input)
    {
        // Once the accumulator is Some it stays unchanged; only while it is None does the current
        // item get a chance. The result therefore holds at most the first Some value as a
        // one-element sequence, or None when no item is Some.
        return input.Aggregate((Option<IEnumerable<T>>)Factories.None,
            (accumulate, current) =>
                accumulate
                    .Bind(_ => accumulate)
                    .Else(() => accumulate)
                    .Else(() => current.Map<T, IEnumerable<T>>(cur => [cur])));
    }

    /// <summary>
    ///     Evaluates a sequence and returns its single element, returns None if the sequence was empty or if the sequence
    ///     contains more than one element.
    /// </summary>
    /// <typeparam name="T">value type of sequence.</typeparam>
    /// <param name="source">An System.Collections.Generic.IEnumerable[T] to return the single element of.</param>
    /// <returns>
    ///     The single element of the input sequence, or None
    /// </returns>
    public static Option<T> SingleOrNone<T>(this IEnumerable<T> source)
    {
        // A predicate that accepts everything reduces this to: exactly one element gives Some,
        // zero or several give None.
        return source.SingleOrNone(_ => true);
    }

    /// <summary>
    ///     Evaluates a sequence and returns its single element, returns None if the sequence was empty or if the sequence
    ///     contains more than one element.
    /// </summary>
    /// <typeparam name="T">value type of sequence.</typeparam>
    /// <param name="source">An System.Collections.Generic.IEnumerable[T] to return the single element of.</param>
    /// <param name="predicate">A function to test each element</param>
    /// <returns>
    ///     The single element of the input sequence, or None
    /// </returns>
    public static Option<T> SingleOrNone<T>(this IEnumerable<T> source, Func<T, bool> predicate)
    {
        // The enumerator is disposed on every exit path, including the early break.
        using var sourceIterator = source.GetEnumerator();
        var soFar = (Option<T>)Factories.None;
        var foundCount = 0;
        while (sourceIterator.MoveNext())
        {
            var current = sourceIterator.Current;
            // Non-matching elements never count, so several elements with exactly one match still
            // give Some.
            if (!predicate(current)) continue;
            // A second match forces None and stops the scan, so only one element past the first
            // match is read.
            if (foundCount > 0)
            {
                soFar = Factories.None;
                break;
            }

            soFar = current;
            foundCount++;
        }

        return soFar;
    }

    /// <summary>
    ///     If the Option contain value the projects to an enumerable sequence containing item value else
    ///     return an empty collection.
    /// </summary>
    /// <typeparam name="T">Option value type.</typeparam>
    /// <param name="option">Some/None container.</param>
    /// <returns>enumerable type value.</returns>
    public static IEnumerable<T> AsEnumerable<T>(this Option<T> option)
    {
        // None yields an empty sequence, Some a single-element sequence.
        return option.Match(x => x.ToEnumerable(), Enumerable.Empty<T>());
    }

    /// <summary>
    ///     Evaluates a collection of options, returning the first Some value or None when no value exists.
    /// </summary>
    /// <typeparam name="T">the type parameter of the option value.</typeparam>
    /// <param name="options">The collection of options.</param>
    /// <returns>The first option value or None</returns>
    public static Option<T> FirstSomeOrNone<T>(this IEnumerable<Option<T>> options)
    {
        // When nothing is Some, FirstOrDefault yields default(Option<T>); that this means None
        // depends on how Option<T> defines its default.
        return options.FirstOrDefault(option => option.IsSome);
    }

    /// <summary>
    ///     Safe ElementAt implementation.
    /// </summary>
    /// <typeparam name="T">value type of sequence.</typeparam>
    /// <param name="enumerable"> enumerable type.</param>
    /// <param name="index">element index.</param>
    /// <returns>value exists from zero based index.</returns>
    public static Option<T> ElementAtOrNone<T>(this IEnumerable<T> enumerable, int index)
    {
        // Negative indexes return None at once, without enumerating the source.
        if (index < 0) return Factories.None;

        // Counts the index down while enumerating; zero marks the target. Example: index 2 over
        // [a, b, c] returns c. An index past the end yields None after a full pass.
        foreach (var value in enumerable)
            if (index-- == 0)
                return value;

        return Factories.None;
    }

    /// <summary>
    ///     Runs one of two actions depending on whether the option holds a value.
    /// </summary>
    /// <param name="option">The option to match.</param>
    /// <param name="some">The action run with the value when present.</param>
    /// <param name="none">The action run when no value is present.</param>
    public static void Match<T>(this Option<T> option, Action<T> some, Action none)
    {
        // ReturnUnit stands in for a value, so the function-based Match can run action callbacks.
        option.Match(v =>
        {
            some(v);
            return ReturnUnit.Default;
        }, () =>
        {
            none();
            return ReturnUnit.Default;
        });
    }

    /// <summary>
    /// Relies on the implicit conversion from a reference to Option&lt;T&gt;; a failed cast gives
    /// null, whose mapping depends on that conversion.
    /// </summary>
    public static Option<T> SafeCastToOption<T>(this object obj) where T : class
    {
        return obj as T;
    }

    #endregion
}

/// <summary>
/// Unit value for actions used where a result is required; every instance is the same default.
/// </summary>
public readonly struct ReturnUnit
{
    internal static ReturnUnit Default => default;

    public override string ToString()
    {
        return "()";
    }
}
