/*
 * An optional value held as a readonly struct with an IsSome flag and a stored value.
 * default(Option<T>) is None because IsSome starts out false. Conversions from None, Some<T> and a
 * T that may be null build it, and Match is how its value is read. Equality compares both the flag
 * and the stored value.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.SharedPatterns.Functional.Option;

namespace Zenlelio.Micro.SharedPatterns.Functional;

[System.Diagnostics.DebuggerStepThrough]
public readonly struct Option<T>
{
	public bool IsSome { get; }
	public bool IsNone => !IsSome;

	private readonly T value;

	private Option(T value)
	{
		IsSome = true;
		this.value = value;
	}

	public static implicit operator Option<T>(None unused)
		=> new();

	public static implicit operator Option<T>(Some<T> some)
		=> new(some.Value);

	/// <summary>
	/// A null value becomes None, so assigning a null reference never yields Some.
	/// </summary>
	public static implicit operator Option<T>(T? value)
		=> value == null ? Factories.None : Factories.Some(value);

	public static explicit operator T(Option<T> option)
		=> option.Match(v => v, () => throw new InvalidOperationException("Cannot cast 'None' to wrapped value."));

	public static implicit operator Some<T>(Option<T> value)
		=> value.Match(Factories.Some, () => throw new InvalidOperationException("Cannot convert 'None' to 'Some' value."));

	public static bool operator ==(Option<T> left, Option<T> right)
		=> left.Equals(right);

	public static bool operator !=(Option<T> left, Option<T> right)
		=> !(left == right);

	public TReturn Match<TReturn>(Func<T, TReturn> some, Func<TReturn> none)
	{
		if (IsNone)
			return none();
		return some(value);
	}

	public TReturn Match<TReturn>(Func<T, TReturn> some, TReturn none)
		=> Match(some, none.ToFunc());

	/// <summary>
	/// Boxed Some&lt;T&gt; and None values are converted to Option&lt;T&gt; and compared with the
	/// private Equals, so each can equal a matching Option.
	/// </summary>
	public override bool Equals(object? obj)
	{
		return obj switch
		{
			null => false,
			Option<T> option when Equals(option) => true,
			Some<T> some when Equals(some) => true,
			None optionNone when Equals(optionNone) => true,
			_ => false,
		};
	}

	/// <summary>
	/// Multiplication binds before XOR, so the flag's hash is scaled by 397 and then mixed with the
	/// value's hash. For None, the value is the default of T.
	/// </summary>
	public override int GetHashCode() => IsSome.GetHashCode() * 397 ^ EqualityComparer<T>.Default.GetHashCode(value);

	public override string ToString()
		=> IsNone ? "None" : $"Some({value})";

	private bool Equals(Option<T> other)
		=> IsSome == other.IsSome && EqualityComparer<T>.Default.Equals(value, other.value);
}
