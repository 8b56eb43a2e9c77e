/*
 * Delegate helpers. They lift a value or an action into a Func; actions return the ReturnUnit
 * default so they fit where a result is expected. They also fix the first argument of a function,
 * combine a list of parameterless functions into one, and negate a predicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro.SharedPatterns.Functional;

public static class FuncExtensions
{
	public static Func<T> ToFunc<T>(this T a)
	{
		return () => a;
	}

	public static Func<ReturnUnit> ToFunc(this Action a)
	{
		return () =>
		{
			a();
			return ReturnUnit.Default;
		};
	}

	public static Func<T, ReturnUnit> ToFunc<T>(this Action<T> a)
	{
		return t =>
		{
			a(t);
			return ReturnUnit.Default;
		};
	}

	public static Func<T1, T2, ReturnUnit> ToFunc<T1, T2>(this Action<T1, T2> a)
	{
		return (t1, t2) =>
		{
			a(t1, t2);
			return ReturnUnit.Default;
		};
	}

	public static Func<IEnumerable<T>> Sequence<T>(this IEnumerable<Func<T>> seq)
	{
		// Nothing runs until the returned function is invoked. Each invocation calls every
		// function once, in list order, and collects the results, so three functions give three
		// values.
		return () =>
			seq.Aggregate(Enumerable.Empty<T>(), (soFar, f) =>
				soFar.Append(f()));
	}

	public static Func<TReturn> Apply<TValue, TReturn>(this Func<TValue, TReturn> f, TValue v)
	{
		return () => f(v);
	}

	public static Func<TValue2, TReturn> Apply<TValue1, TValue2, TReturn>(this Func<TValue1, TValue2, TReturn> f,
		TValue1 value1)
	{
		return value2 => f(value1, value2);
	}

	public static Func<TValue2, TValue3, TReturn> Apply<TValue1, TValue2, TValue3, TReturn>(
		this Func<TValue1, TValue2, TValue3, TReturn> f, TValue1 value1)
	{
		return (value2, value3) => f(value1, value2, value3);
	}

	public static Func<TValue2, TValue3, TValue4, TReturn> Apply<TValue1, TValue2, TValue3, TValue4, TReturn>(
		this Func<TValue1, TValue2, TValue3, TValue4, TReturn> f, TValue1 value1)
	{
		return (value2, value3, value4) => f(value1, value2, value3, value4);
	}

	public static Func<T, bool> Not<T>(this Func<T, bool> predicate)
	{
		return arg => !predicate(arg);
	}
}
