/*
 * Shape group with an ID, type, offset and bounding box.
 */
using global::System.Windows;

namespace Zenlelio.Micro.Graphics
{
	public interface IShapes
	{
		int ShapesID { get; }

		ShapeType Type { get; }

		Point Offset { get; }

		bool GetBoundingBox(ref Rect boundingBox);
	}
}
