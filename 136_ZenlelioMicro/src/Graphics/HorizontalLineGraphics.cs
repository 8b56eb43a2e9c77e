/*
 * Registers a LineGraphics subclass as a graphic element and sets its Category to the class name
 * when constructed.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics;

[GraphicElement(nameof(HorizontalLineGraphics))]
public class HorizontalLineGraphics : LineGraphics
{
	private const string TheCategory = nameof(HorizontalLineGraphics);

	public HorizontalLineGraphics()
	{
		Category = TheCategory;
	}
}
