using System;
using System.Drawing;

namespace calnera.ImageAbstraction
{
	/// <summary>
	/// Pixel extent of an image in its five dimensions: start (X, Y, Z, T, C) and size of each.
	/// </summary>
	public class PixelBounds : IEquatable<PixelBounds>
	{
		public int X { get; set; }
		public int Y { get; set; }
		public int Z { get; set; }
		public int T { get; set; }
		public int C { get; set; }

		public int SizeX { get; set; }
		public int SizeY { get; set; }
		public int SizeZ { get; set; } = 1;
		public int SizeT { get; set; } = 1;
		public int SizeC { get; set; } = 1;

		/// <summary>
		/// The xy part of the bounds.
		/// </summary>
		public Rectangle Bounds2D => new Rectangle(X, Y, SizeX, SizeY);

		public int MaxX => X + SizeX - 1;

		public int MaxY => Y + SizeY - 1;

		public int MaxZ => Z + SizeZ - 1;

		public int MaxT => T + SizeT - 1;

		public int MaxC => C + SizeC - 1;

		public bool IsEmpty => SizeX <= 0 || SizeY <= 0 || SizeZ <= 0 || SizeT <= 0 || SizeC <= 0;

		public PixelBounds Clone()
		{
			return (PixelBounds)MemberwiseClone();
		}

		public bool Equals(PixelBounds other)
		{
			return other != null && X == other.X && Y == other.Y && Z == other.Z && T == other.T && C == other.C
				&& SizeX == other.SizeX && SizeY == other.SizeY && SizeZ == other.SizeZ && SizeT == other.SizeT && SizeC == other.SizeC;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as PixelBounds);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(X, Y, Z, T, C, SizeX, SizeY, HashCode.Combine(SizeZ, SizeT, SizeC));
		}

		public override string ToString()
		{
			return $"[x:{X} y:{Y} z:{Z} t:{T} c:{C} / {SizeX}x{SizeY}x{SizeZ}x{SizeT}x{SizeC}]";
		}
	}
}
