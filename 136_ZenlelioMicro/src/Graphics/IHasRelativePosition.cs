/*
 * Gives an element a settable relative position point.
 */
using global::System.Windows;

namespace Zenlelio.Micro.Graphics
{
	public interface IHasRelativePosition
	{
		Point RelativePosition { get; set; }
	}
}
