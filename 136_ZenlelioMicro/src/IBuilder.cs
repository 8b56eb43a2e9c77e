/*
 * Builder that loads settings from XML storage and builds a non-null target.
 */
using global::System.Diagnostics.CodeAnalysis;

namespace Zenlelio.Micro
{
	public interface IBuilder<out TTarget>
	{
		[return: NotNull]
		TTarget Build();

		void LoadFromXml([DisallowNull] global::Zenlelio.Micro.IXStorage storage);
	}
}
