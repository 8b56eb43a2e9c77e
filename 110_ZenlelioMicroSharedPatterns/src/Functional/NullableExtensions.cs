/*
 * Option-style operations over Nullable<T>. Match picks a branch by HasValue, and Map, Bind, Where
 * and the LINQ methods are built on it. Null therefore flows through as null, and query syntax
 * works over nullable structs.
 */
using System;

namespace Zenlelio.Micro.SharedPatterns.Functional;

public static class NullableExtensions
{
	public static TOut Match<TIn, TOut>(this TIn? @this, Func<TIn, TOut> success, Func<TOut> failed)
		where TIn : struct
	{
		if (!@this.HasValue)
		{
			return failed();
		}
		return success(@this.Value);
	}

	public static void Tee<TIn>(this TIn? @this, Action<TIn> sideEffect)
		where TIn : struct
	{
		if (@this.HasValue)
		{
			sideEffect(@this.Value);
		}
	}

	public static TOut? Map<TIn, TOut>(this TIn? @this, Func<TIn, TOut> f)
		where TIn : struct
		where TOut : struct
	{
		return
			@this.Match(
				v => new TOut?(f(v)),
				() => default);
	}

	public static TOut? Select<TIn, TOut>(this TIn? @this, Func<TIn, TOut> f)
		where TIn : struct
		where TOut : struct
	{
		return @this.Map(f);
	}

	public static TOut? Bind<TIn, TOut>(this TIn? @this, Func<TIn, TOut?> f)
		where TIn : struct
		where TOut : struct
	{
		return @this.Match(
			f,
			() => default
		);
	}

	/// <summary>
	/// A false predicate turns a present value into null, so 5 with p = v &gt; 10 gives null.
	/// </summary>
	public static T? Where<T>(this T? @this, Predicate<T> p)
		where T : struct
	{
		return @this.Bind(v => p(v) ? v : default(T?));
	}

	public static TOut? SelectMany<TIn, TOut>(this TIn? @this, Func<TIn, TOut?> f)
		where TIn : struct
		where TOut : struct
	{
		return @this.Bind(f);
	}

	public static TReturn? SelectMany<T, TIntermediate, TReturn>(this T? @this, Func<T, TIntermediate?> bind, Func<T, TIntermediate, TReturn> project)
		where T : struct
		where TIntermediate : struct
		where TReturn : struct
	{
		// The result is null if either the source or bind's result is null. Project sees both
		// values only when both are present.
		return @this.Match(
			t => bind(t)
				.Match(
					r => project(t, r),
					() => default(TReturn?)),
			() => default);
	}
}
