/*
 * A style that pairs an outline color with a fill color derived from it: the outline darkened by
 * 20% at alpha 70. UpdateVisuals copies both colors onto a shape.
 */
using System.Drawing;
using calnera.browser.drawing;

namespace calnera.objectstore.figures
{
	public class ShapeStyle : IShapeStyle
	{
		public const int DefaultFillOpacity = 70;
		public const float DefaultFillBightnessCorrection = -0.2f;

		public static readonly Color DefaultShapeColor = Color.FromArgb(255, 0, 127, 255);
		public static readonly ShapeStyle Default = new ShapeStyle(DefaultShapeColor);

		public Color ShapeOutlineColor { get; protected set; }
		public Color ShapeFillColor { get; protected set; }

		public ShapeStyle(Color color)
		{
			ShapeOutlineColor = color;
			// The default blue (0,127,255) gives the fill (70, 0,101,204).
			ShapeFillColor = Color.FromArgb(DefaultFillOpacity, ColorUtils.ChangeColorBrightness(ShapeOutlineColor, DefaultFillBightnessCorrection));
		}

		public virtual void UpdateVisuals(Shape shape)
		{
			shape.ForegroundColor = ShapeOutlineColor;
			shape.BackgroundColor = ShapeFillColor;
		}
	}
}
