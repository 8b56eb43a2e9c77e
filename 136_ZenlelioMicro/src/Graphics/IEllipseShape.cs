/*
 * Ellipse shape given by its center, width and height.
 */
using global::System.Windows;

namespace Zenlelio.Micro.Graphics
{
	public interface IEllipseShape : IShape
	{
		Point Center { get; }

		double Width { get; }

		double Height { get; }
	}
}
