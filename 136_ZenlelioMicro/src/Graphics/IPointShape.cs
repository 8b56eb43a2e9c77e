/*
 * Point shape given by position, size and marker style.
 */
using global::System.Windows;

namespace Zenlelio.Micro.Graphics
{
	public interface IPointShape : IShape
	{
		Point Position { get; }

		double Size { get; }

		PointStyle Style { get; }
	}
}
