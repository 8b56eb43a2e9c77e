/*
 * Static constructors for the functional types. They build Exceptional successes and failures, and
 * Option values from inputs that may be null. They also wrap calls so that cancellation becomes
 * None, and turn thrown exceptions into Exceptional or Option results.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.Micro.SharedPatterns.Functional.Option;
using Unit = Zenlelio.Micro.SharedPatterns.Functional.ReturnUnit;

namespace Zenlelio.Micro.SharedPatterns.Functional;

[System.Diagnostics.DebuggerStepThrough]
public static class Factories
{
	public static Exceptional<TValue> Success<TValue>(TValue val)
	{
		return new Exceptional<TValue>(val, null);
	}

	public static Exceptional<TValue> Exception<TValue>(Exception exception)
	{
		return new Exceptional<TValue>(default, exception);
	}

	public static None None => None.Default;

	public static Some<T> Some<T>(T value)
	{
		return new Some<T>(value);
	}

	public static Option<T> Optional<T>(T? value)
	{
		if (value is null)
			return None;
		return Some(value);
	}

	public static Option<T> ToOption<T>(this T? value)
	{
		return Optional(value);
	}

	/// <summary>
	/// This overload is for nullable value types, so it checks HasValue instead of testing for a
	/// null reference.
	/// </summary>
	public static Option<T> Optional<T>(T? value)
		where T : struct
	{
		if (!value.HasValue)
			return None;
		return Some(value.Value);
	}

	public static Option<T> Optional<T>(bool condition, Func<T?> valueFactory)
	{
		if (!condition)
			return None;
		return Optional(valueFactory());
	}

	/// <summary>
	/// The token is checked both before and after func runs. A cancellation at either point, or an
	/// OperationCanceledException from func, gives None, while any other exception propagates. The
	/// result passes through Option's conversion from T?, so a null result also becomes None.
	/// </summary>
	public static Option<T> NoneIfCanceled<T>(Func<T> func, CancellationToken cancellationToken)
	{
		try
		{
			if (!cancellationToken.IsCancellationRequested)
			{
				var result = func();
				if (!cancellationToken.IsCancellationRequested)
				{
					return result;
				}
			}
		}
		catch (OperationCanceledException)
		{
			// Swallow the canceled exception and return None
		}
		return None;
	}

	public static async Task<Option<T>> NoneIfCanceledAsync<T>(Func<Task<T>> func, CancellationToken cancellationToken)
	{
		try
		{
			if (!cancellationToken.IsCancellationRequested)
			{
				var result = await func();
				if (!cancellationToken.IsCancellationRequested)
				{
					return result;
				}
			}
		}
		catch (OperationCanceledException)
		{
			// Swallow the canceled exception and return None
		}
		return None;
	}

	public static TryExceptional<T> Try<T>(Func<T> f)
	{
		return new TryExceptional<T>(() => f());
	}

	public static Exceptional<T> TryRun<T>(Func<T> f)
	{
		return Try(f).Run();
	}

	/// <summary>
	/// Here f already returns an Exceptional, and an exception of any type thrown by f becomes a
	/// failure through the implicit conversion.
	/// </summary>
	public static Exceptional<T> TryRun<T>(Func<Exceptional<T>> f)
	{
		try
		{
			return f();
		}
		catch (Exception ex)
		{
			return ex;
		}
	}

	/// <summary>
	/// A failed run becomes None, and its exception is dropped.
	/// </summary>
	public static Option<T> TryOrNone<T>(Func<T> f)
	{
		return Try(f)
			.Run()
			.Match<Option<T>>(
				r => Some(r),
				_ => None);
	}

	public static Unit ReturnUnit => Unit.Default;
}
