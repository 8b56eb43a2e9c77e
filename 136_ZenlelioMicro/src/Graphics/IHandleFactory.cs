/*
 * Creates handles for a graphic element: positioned handles with an orientation and cursor, a
 * rotation handle without a position, and a text handle at a point. Each receives its owner and an
 * opaque context object.
 */
using global::System.Windows;
using global::System.Windows.Input;

namespace Zenlelio.Micro.Graphics
{
	public interface IHandleFactory
	{
		global::Zenlelio.Micro.Graphics.Handle CreateHandle(global::Zenlelio.Micro.Graphics.GraphicElement owner, object context, Point position, global::Zenlelio.Micro.Graphics.GraphicElement.GeometryOrientation orientation, Cursor cursor);

		global::Zenlelio.Micro.Graphics.Handle CreateRotationHandle(global::Zenlelio.Micro.Graphics.GraphicElement owner, object context, Cursor cursor);

		global::Zenlelio.Micro.Graphics.Handle CreateTextHandle(global::Zenlelio.Micro.Graphics.GraphicElement owner, object context, Point position, Cursor cursor);
	}
}
