using System.Drawing;
using System.Runtime.InteropServices;

namespace calnera.ImageAbstraction
{
	/// <summary>
	/// A colour at a position (0..1) of a gradient. The layout is the image core's: colour as
	/// b, g, r, a bytes, then the position as float.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct GradientPoint
	{
		private int m_argb;
		private float m_position;

		public GradientPoint(Color color, float position)
		{
			m_argb = color.ToArgb();
			m_position = position;
		}

		public Color Color
		{
			get { return Color.FromArgb(m_argb); }
			set { m_argb = value.ToArgb(); }
		}

		public float Position
		{
			get { return m_position; }
			set { m_position = value; }
		}
	}
}
