/*
 * Raises ShapeHit when a shape is hit.
 */
using global::System;

namespace Zenlelio.Micro.Graphics
{
	public interface INotifyShapesHit
	{
		event EventHandler<global::Zenlelio.Micro.Graphics.ShapeGraphics.ShapeHitEventArgs> ShapeHit;
	}
}
