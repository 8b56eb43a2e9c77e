/*
 * Circle shape given by its center point and radius.
 */
using global::System.Windows;

namespace Zenlelio.Micro.Graphics
{
	public interface ICircleShape : IShape
	{
		Point Center { get; }

		double Radius { get; }
	}
}
