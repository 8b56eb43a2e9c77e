/*
 * Builds named graphic layers; the name may be null, the result is never null.
 */
using global::System.Diagnostics.CodeAnalysis;

namespace Zenlelio.Micro.Graphics
{
	public interface IGraphicLayerFactory
	{
		bool CanBuildLayer([MaybeNull] string name);

		[return: NotNull]
		global::Zenlelio.Micro.Graphics.GraphicLayer CreateLayer([MaybeNull] string name);
	}
}
