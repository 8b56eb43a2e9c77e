using System;
using System.Drawing;
using System.Linq;

namespace calnera.ImageAbstraction
{
	/// <summary>
	/// A colour gradient given by control points with ascending positions in 0..1.
	/// </summary>
	public class ColorGradient
	{
		public GradientPoint[] ControlPoints { get; set; } = new GradientPoint[0];

		/// <summary>
		/// The colour at the given position, linear between the neighbouring control points;
		/// black when the gradient has no points.
		/// </summary>
		public Color GetRgbValue(float position)
		{
			var points = ControlPoints;
			if (points == null || points.Length == 0)
			{
				return Color.Black;
			}
			if (position <= points[0].Position)
			{
				return points[0].Color;
			}
			for (int i = 1; i < points.Length; i++)
			{
				if (position <= points[i].Position)
				{
					var a = points[i - 1];
					var b = points[i];
					float span = b.Position - a.Position;
					float f = span <= 0 ? 1f : (position - a.Position) / span;
					return Color.FromArgb(
						Lerp(a.Color.A, b.Color.A, f),
						Lerp(a.Color.R, b.Color.R, f),
						Lerp(a.Color.G, b.Color.G, f),
						Lerp(a.Color.B, b.Color.B, f));
				}
			}
			return points[points.Length - 1].Color;
		}

		/// <summary>
		/// ARGB values of the colours at the given positions.
		/// </summary>
		public int[] ToArgb(float[] positions)
		{
			return positions.Select(p => GetRgbValue(p).ToArgb()).ToArray();
		}

		public ColorGradient Clone()
		{
			return new ColorGradient { ControlPoints = (GradientPoint[])ControlPoints?.Clone() };
		}

		private static int Lerp(int a, int b, float f)
		{
			return (int)Math.Round(a + (b - a) * f);
		}
	}
}
