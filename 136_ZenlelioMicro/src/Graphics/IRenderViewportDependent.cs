/*
 * Render viewport set per owner view model, with a way to forget the owner.
 */
using global::System.Windows;

namespace Zenlelio.Micro.Graphics
{
	public interface IRenderViewportDependent
	{
		bool SetRenderViewport(object ownerViewModel, Rect renderViewport);

		void ForgetOwnerViewModel(object ownerViewModel);
	}
}
