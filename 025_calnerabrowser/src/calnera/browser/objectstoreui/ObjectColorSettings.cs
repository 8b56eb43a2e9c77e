using System.Drawing;
using System.Drawing.Drawing2D;

namespace calnera.visionui
{
    /// <summary>
    /// Shared pictures of the object colour settings: the gradient that time-based track colours
    /// run along (early time points blue, late ones red), drawn once.
    /// </summary>
    public static partial class ObjectColorSettings
    {
        private static Bitmap s_trackGradientImage;

        public static Image TrackGradientImage
        {
            get
            {
                if (s_trackGradientImage == null)
                {
                    var bitmap = new Bitmap(256, 16);
                    using (var g = Graphics.FromImage(bitmap))
                    using (var brush = new LinearGradientBrush(new Rectangle(0, 0, bitmap.Width, bitmap.Height), Color.Blue, Color.Red, LinearGradientMode.Horizontal))
                    {
                        var blend = new ColorBlend
                        {
                            Colors = new[] { Color.Blue, Color.Cyan, Color.Lime, Color.Yellow, Color.Red },
                            Positions = new[] { 0f, 0.25f, 0.5f, 0.75f, 1f }
                        };
                        brush.InterpolationColors = blend;
                        g.FillRectangle(brush, 0, 0, bitmap.Width, bitmap.Height);
                    }
                    s_trackGradientImage = bitmap;
                }
                return s_trackGradientImage;
            }
        }

        /// <summary>The part of <see cref="TrackGradientImage"/> that holds the gradient.</summary>
        public static Rectangle TrackGradientImageSourceBounds
        {
            get { return new Rectangle(0, 0, 256, 16); }
        }
    }
}
