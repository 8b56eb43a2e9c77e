// Polyfill of the .NET 5 BCL class System.Collections.Generic.ReferenceEqualityComparer for net48.
using System.Runtime.CompilerServices;

namespace System.Collections.Generic;

internal sealed class ReferenceEqualityComparer : IEqualityComparer<object?>, IEqualityComparer
{
	private ReferenceEqualityComparer() { }

	public static ReferenceEqualityComparer Instance { get; } = new ReferenceEqualityComparer();

	public new bool Equals(object? x, object? y) => ReferenceEquals(x, y);

	public int GetHashCode(object? obj) => RuntimeHelpers.GetHashCode(obj!);
}
