/*
 * Extension methods that chain Exceptional<T> results. A success passes its value to the given
 * function, while a failure skips the function and carries its exception through unchanged. Map,
 * Assert, Bind and Tee are built on Match, and Sequence folds a list of results with Bind and Map.
 * The LINQ class sends select and from-from query syntax to Map and Bind, so such queries stop at
 * the first failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro.SharedPatterns.Functional;

[System.Diagnostics.DebuggerStepThrough]
public static class ExceptionalExtensions
{
	public static Exceptional<TOutput> Map<TInput, TOutput>(this Exceptional<TInput> input, Func<TInput, TOutput> function)
	{
		// The lambdas return either a plain value or an exception, and the implicit conversions
		// into Exceptional<TOutput> turn these into a success or a failure.
		return input.Match<Exceptional<TOutput>>(
			v => function(v),
			ex => ex);
	}

	public static Exceptional<TInput> Assert<TInput>(this Exceptional<TInput> input, System.Linq.Expressions.Expression<Predicate<TInput>> predicate)
	{
		// The expression is compiled for each successful input, and its text goes into the
		// message, so a failed check names its condition.
		return input.Match(
			value => predicate.Compile()(value)
				? value
				: Factories.Exception<TInput>(new InvalidOperationException($"Failed to assert condition {predicate}.")),
			ex => ex);
	}

	public static Exceptional<TInput> Assert<TInput>(this Exceptional<TInput> input, Predicate<TInput> predicate, Func<TInput, Exception> exception)
	{
		return input.Match(
			value => predicate(value)
				? value
				: Factories.Exception<TInput>(exception(value)),
			ex => ex);
	}

	public static Exceptional<TOutput> Bind<TInput, TOutput>(this Exceptional<TInput> input, Func<TInput, Exceptional<TOutput>> function)
	{
		return input.Match(
			function,
			ex => ex);
	}

	public static Exceptional<T> Tee<T>(this Exceptional<T> @this, Action<T> action)
	{
		return @this.Map(val =>
		{
			action(val);
			return val;
		});
	}

	public static Exceptional<T> TeeFailed<T>(this Exceptional<T> @this, Action<Exception> exceptionAction)
	{
		return
			@this.Match(
				_ => @this,
				ex =>
				{
					exceptionAction(ex);
					return @this;
				});
	}

	public static Exceptional<IEnumerable<T>> Sequence<T>(this IEnumerable<Exceptional<T>> input)
	{
		// The fold starts from an empty success and appends each value in order. Once a failure is
		// met, Bind skips every later element, so [Success 1, failure A, failure B] gives failure
		// A.
		return input.Aggregate(
			Factories.Success<IEnumerable<T>>(Enumerable.Empty<T>()),
			(soFar, cur) => soFar.Bind(acc => cur.Map(v =>
				acc.Append(v))));
	}
}

public static class ExceptionalLinqExtensions
{
	public static Exceptional<TReturn> Select<TCurrent, TReturn>(this Exceptional<TCurrent> input,
		Func<TCurrent, TReturn> function)
	{
		return input.Map(function);
	}

	public static Exceptional<TReturn> SelectMany<TCurrent, TReturn>(this Exceptional<TCurrent> @this,
		Func<TCurrent, Exceptional<TReturn>> f)
	{
		return @this.Bind(f);
	}

	public static Exceptional<TReturn> SelectMany<TCurrent, TIntermediate, TReturn>(this Exceptional<TCurrent> @this,
		Func<TCurrent, Exceptional<TIntermediate>> bind, Func<TCurrent, TIntermediate, TReturn> project)
	{
		return @this.Match(
			v => bind(v)
				.Match(r => Factories.Success(project(v, r)), ex => ex),
			ex => ex
		);
	}
}
