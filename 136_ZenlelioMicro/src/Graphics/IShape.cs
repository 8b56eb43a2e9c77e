/*
 * Basic shape with an ID and a bounding box query.
 */
using global::System.Windows;

namespace Zenlelio.Micro.Graphics
{
	public interface IShape
	{
		int ShapeID { get; }

		bool GetBoundingBox(ref Rect boundingBox);
	}
}
