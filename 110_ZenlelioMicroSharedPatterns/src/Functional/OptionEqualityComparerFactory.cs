/*
 * Builds IEqualityComparer<Option<T>> instances from a comparer for T. The comparer can be one
 * that is passed in, the default one, or reference equality. A null comparer throws
 * ArgumentNullException.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.SharedPatterns.Functional;

public static class OptionEqualityComparerFactory
{
	public static IEqualityComparer<Option<T>> GetByRef<T>() where T : class => Get<T>(ReferenceEqualityComparer.Instance);

	public static IEqualityComparer<Option<T>> GetDefault<T>() where T : class => Option(EqualityComparer<T>.Default);

	public static IEqualityComparer<Option<T>> Option<T>(this IEqualityComparer<T> someComparer) => Get(someComparer);

	private static IEqualityComparer<Option<T>> Get<T>(IEqualityComparer<T> someComparer)
	{
		ArgumentNullException.ThrowIfNull(someComparer);
		return new OptionEqualityComparer<T>(someComparer);
	}

	private record OptionEqualityComparer<T>
	(
		IEqualityComparer<T> Core
	) : IEqualityComparer<Option<T>>
	{
		/// <summary>
		/// Two None values are equal, None and Some are never equal, and two Some values are equal
		/// when Core says so.
		/// </summary>
		public bool Equals(Option<T> x, Option<T> y)
		{
			return x.Match(
				a => y.Match(
					b =>
						Core.Equals(a, b),
					() => false),
				() => y.Match(
					_ => false,
					() => true));
		}

		/// <summary>
		/// None hashes to 0, and a Some value combines Core with the hash of its value.
		/// </summary>
		public int GetHashCode(Option<T> obj)
		{
			return obj.Match(x =>
					HashCode.Combine(Core, Core.GetHashCode(x)),
				0);
		}
	}
}
