/*
 * Element cursor: Advance returns false when no element follows current.
 */
using global::System.Diagnostics.CodeAnalysis;

namespace Zenlelio.Micro.Graphics
{
	public interface IAccessElements<T>
	{
		bool Advance([AllowNull] T current, [MaybeNullWhen(false)] out T next);
	}
}
