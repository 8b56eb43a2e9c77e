/*
 * Line shape given by its start and end points.
 */
using global::System.Windows;

namespace Zenlelio.Micro.Graphics
{
	public interface ILineShape : IShape
	{
		Point Start { get; }

		Point End { get; }
	}
}
