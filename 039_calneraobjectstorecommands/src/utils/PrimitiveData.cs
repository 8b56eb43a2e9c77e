/*
 * Static helpers for 3D point arithmetic between pixel and world space, and for splitting an
 * object name into a base name and the next free numeric index. PointNumerics treats Point3DD as a
 * vector for differences, lengths and normalization. StorageObjectNameSuffix uses a right-to-left
 * regular expression to find a trailing number.
 */
using System;
using System.Text.RegularExpressions;

namespace calnera.objectstore.commands.utils
{
	public class PointNumerics
	{
		public static geometry.Point3DD ToWorldSpace(geometry.Point3DD p, ImageAbstraction.PixelSize pixelSize)
		{
			return new geometry.Point3DD(p.X * pixelSize.X, p.Y * pixelSize.Y, p.Z * pixelSize.Z);
		}

		public static geometry.Point3DD ToWorldSpace(TracePoint p, ImageAbstraction.PixelSize pixelSize)
		{
			return new geometry.Point3DD(p.X * pixelSize.X, p.Y * pixelSize.Y, p.Z * pixelSize.Z);
		}

		public static geometry.Point3DD FromWorldSpace(geometry.Point3DD p, ImageAbstraction.PixelSize pixelSize)
		{
			// Divides by each pixel dimension, so a zero pixel size yields infinities or NaN
			// rather than an exception.
			return new geometry.Point3DD(p.X / pixelSize.X, p.Y / pixelSize.Y, p.Z / pixelSize.Z);
		}

		public static geometry.Point3DD PointDifference(geometry.Point3DD fromPoint, geometry.Point3DD toPoint)
		{
			// The vector points from fromPoint to toPoint. Swapping the arguments only flips the
			// sign, so distances are unaffected.
			return new geometry.Point3DD(toPoint.X - fromPoint.X, toPoint.Y - fromPoint.Y, toPoint.Z - fromPoint.Z);
		}

		public static double SquaredLength(geometry.Point3DD p)
		{
			return p.X * p.X + p.Y * p.Y + p.Z * p.Z;
		}
		
		public static double Length(geometry.Point3DD p)
		{
			return Math.Sqrt(SquaredLength(p));
		}

		public static double SquaredDistance(geometry.Point3DD p1, geometry.Point3DD p2)
		{
			return SquaredLength(PointDifference(p1, p2));
		}

		public static double Distance(geometry.Point3DD p1, geometry.Point3DD p2)
		{
			return Length(PointDifference(p1, p2));
		}

		public static geometry.Point3DD Normalize(geometry.Point3DD p)
		{
			double len = Length(p);

			// Only an exact zero length throws; any nonzero length, however tiny, is divided
			// through.
			if (len == 0)
			{
				throw new ArgumentOutOfRangeException("A point with equivalent vector length 0 cannot be normalized.");
			}
			else
				return new geometry.Point3DD(p.X / len, p.Y / len, p.Z / len);
		}

		public static geometry.Point3DD MultiplyElementWise(geometry.Point3DD p1, geometry.Point3DD p2)
		{
			return new geometry.Point3DD(p1.X * p2.X, p1.Y * p2.Y, p1.Z * p2.Z);
		}

	}

	public class StorageObjectNameSuffix
	{
		/// <summary>
		/// Extracts the base name of object names (containing indexed suffix).
		/// </summary>
		/// <param name="name">complete original name, including possible index</param>
		/// <param name="baseName">name of column without index suffix</param>
		/// <param name="nextIndex">index of next insertion</param>
		public static void ExtractBaseName(string name, out string baseName, out int nextIndex)
		{
			baseName = name;
			nextIndex = 1;
			// Matches a base name, one or more spaces, an optional "#" and trailing digits. For
			// example, "Cell #3" gives base "Cell" and next index 4. A name without such a suffix
			// keeps itself as the base, with index 1.
			string pattern = @"(.+) +#?(\d+)\s*$";

			System.Text.RegularExpressions.Match match = Regex.Match(name, pattern, RegexOptions.RightToLeft);
			int val;
			// Int32.TryParse rejects digit runs beyond int range, which leaves the defaults in
			// place.
			if (match.Success && match.Groups.Count >= 3 && Int32.TryParse(match.Groups[2].Value, out val))
			{
				baseName = match.Groups[1].Value;
				nextIndex = val + 1;
			}
		}

		/// <summary>
		/// Extracts the base name of object names (containing indexed suffix).
		/// </summary>
		/// <param name="name">complete original name, including possible index</param>
		/// <param name="suffix">description suffix</param>
		/// <param name="baseName">name of column without index suffix</param>
		/// <param name="nextIndex">index of next insertion</param>
		public static void ExtractBaseName(string name, string suffix, out string baseName, out int nextIndex)
		{
			baseName = name;
			nextIndex = 1;
			// suffix is inserted into the pattern as regex text. For example, suffix "copy" turns
			// "Cell copy 2" into base "Cell" and next index 3.
			string pattern = @"(.+) +" + suffix + " +#?(\\d+)\\s*$";

			System.Text.RegularExpressions.Match match = Regex.Match(name, pattern, RegexOptions.RightToLeft);
			int val;
			if (match.Success && match.Groups.Count >= 3 && Int32.TryParse(match.Groups[2].Value, out val))
			{
				baseName = match.Groups[1].Value;
				nextIndex = val + 1;
			}
		}

	}
}
