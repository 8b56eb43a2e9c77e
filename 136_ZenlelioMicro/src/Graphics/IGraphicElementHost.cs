/*
 * Host that shows a graphic element. It holds selection, highlight and bounding box state,
 * viewport, and container scale and rotation. It also does hit testing that returns the handle
 * under a point, and tests intersection with a rotated rectangle.
 */
using global::System.Windows;
using global::Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Graphics
{
	public interface IGraphicElementHost
	{
		bool IsSelected { get; set; }

		bool IsHighlighted { get; set; }

		bool IsBoundingBoxVisible { get; set; }

		object Content { get; set; }

		double Opacity { get; set; }

		Rect Viewport { get; set; }

		double ContainerScale { get; set; }

		double ContainerRotation { get; set; }

		bool IntersectsRect(RotatedRect rect);

		void ShowSelectionFeedback();

		void HideSelectionFeedback();

		Handle HitTest(Point pt);
	}
}
