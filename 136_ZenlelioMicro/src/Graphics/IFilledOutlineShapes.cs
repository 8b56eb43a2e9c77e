/*
 * Shape groups drawn with an outline color and a fill color, each switched on or off by a flag.
 */
using global::System.Windows.Media;

namespace Zenlelio.Micro.Graphics
{
	public interface IFilledOutlineShapes : IShapes
	{
		Color DrawColor { get; }

		bool DrawOutline { get; }

		Color FillColor { get; }

		bool DrawFilled { get; }

		bool DrawDisabled { get; }

		bool DrawSubClass { get; }
	}
}
