/*
 * Rectangle shape given by its top-left corner, width and height.
 */
using global::System.Windows;

namespace Zenlelio.Micro.Graphics
{
	public interface IRectangleShape : IShape
	{
		Point LeftTop { get; }

		double Width { get; }

		double Height { get; }
	}
}
