/*
 * Handle geometry: hit and rectangle tests, rendering with a given brush and pen, and freezing.
 */
using global::System.Windows;
using global::System.Windows.Media;
using global::Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Graphics
{
	public interface IHandle
	{
		bool FillContains(Point hitPoint);

		bool IntersectsWith(RotatedRect rect);

		void Render(DrawingContext drawingContext, Brush brush, Pen pen);

		void Freeze();
	}
}
