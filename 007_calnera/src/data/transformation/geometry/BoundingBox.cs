/*
 * Axis-aligned 3D boxes in double, float and int form, each defined by a Lower and an Upper corner
 * with sizes and centers derived from them on every read. The three classes carry the same members
 * and differ only in number type and in how the center is divided. Expand, Intersection and clone
 * all return new boxes and leave the original as it was.
 */
using System;

namespace calnera.data.transformation.geometry
{
	/// <summary>
	/// Width, Height and Depth are Upper minus Lower and are never forced positive, so a box with
	/// swapped corners reports negative sizes.
	/// </summary>
	public class BoxDouble
	{
		// The two defining points:
		public TripletDouble Lower { get; private set; }
		public TripletDouble Upper { get; private set; }

		// Derived members:
		public double CenterX { get { return Lower.X + Width  / 2.0; } }
		public double CenterY { get { return Lower.Y + Height / 2.0; } }
		public double CenterZ { get { return Lower.Z + Depth  / 2.0; } }

		public double Width  { get { return Upper.X - Lower.X; } }
		public double Height { get { return Upper.Y - Lower.Y; } }
		public double Depth  { get { return Upper.Z - Lower.Z; } }

		//
		// constructors and methods:
		public BoxDouble()
		{ Lower = new TripletDouble(); Upper = new TripletDouble(); }

		public BoxDouble(double x1, double y1, double z1, double x2, double y2, double z2)
		{ Lower = new TripletDouble(x1, y1, z1); Upper = new TripletDouble(x2, y2, z2); }

		/// <summary>
		/// Stores the two points as given without ordering their coordinates, so the caller decides
		/// which corner is lower.
		/// </summary>
		public BoxDouble(TripletDouble pointLeftTopFront, TripletDouble pointRightBottomBack)
		{ Lower = pointLeftTopFront; Upper = pointRightBottomBack; }

		/// <summary>
		/// Builds new triplets from the coordinates rather than reusing the existing corner
		/// objects. Expand below moves every face outward by border, so a box 0..10 on x with
		/// border 2 spans -2..12; a negative border shrinks it.
		/// </summary>
		public BoxDouble clone()
		{ return new BoxDouble(Lower.X, Lower.Y, Lower.Z, Upper.X, Upper.Y, Upper.Z); }

		//
		// Box modifiers
		//
		public BoxDouble Expand(double border)
		{ return new BoxDouble(Lower.X - border, Lower.Y - border, Lower.Z - border, 
								Upper.X + border, Upper.Y + border, Upper.Z + border); }

		//
		// Operations:
		//
		public BoxDouble Intersection(BoxDouble box)
		{	return new BoxDouble(
				Math.Max(Lower.X, box.Lower.X), Math.Max(Lower.Y, box.Lower.Y), Math.Max(Lower.Z, box.Lower.Z),
				Math.Min(Upper.X, box.Upper.X), Math.Min(Upper.Y, box.Upper.Y), Math.Min(Upper.Z, box.Upper.Z));
		}
	}

	/// <summary>
	/// Same layout as BoxDouble with float arithmetic; centers divide by 2.0f.
	/// </summary>
	public class BoxFloat
	{
		// The two defining points:
		public TripletFloat Lower { get; private set; }
		public TripletFloat Upper { get; private set; }

		// Derived members:
		public float CenterX { get { return Lower.X + Width / 2.0f; } }
		public float CenterY { get { return Lower.Y + Height / 2.0f; } }
		public float CenterZ { get { return Lower.Z + Depth / 2.0f; } }

		public float Width { get { return Upper.X - Lower.X; } }
		public float Height { get { return Upper.Y - Lower.Y; } }
		public float Depth { get { return Upper.Z - Lower.Z; } }

		//
		// constructors and methods:
		public BoxFloat()
		{ Lower = new TripletFloat(); Upper = new TripletFloat(); }

		public BoxFloat(float x1, float y1, float z1, float x2, float y2, float z2)
		{ Lower = new TripletFloat(x1, y1, z1); Upper = new TripletFloat(x2, y2, z2); }

		public BoxFloat(TripletFloat pointLeftTopFront, TripletFloat pointRightBottomBack)
		{ Lower = pointLeftTopFront; Upper = pointRightBottomBack; }

		public BoxFloat clone()
		{ return new BoxFloat(Lower.X, Lower.Y, Lower.Z, Upper.X, Upper.Y, Upper.Z); }

		//
		// Box modifiers
		//
		public BoxFloat Expand(float border)
		{ return new BoxFloat(Lower.X - border, Lower.Y - border, Lower.Z - border, 
								Upper.X + border, Upper.Y + border, Upper.Z + border); }

		//
		// Operations:
		//
		public BoxFloat Intersection(BoxFloat box)
		{
			// Takes the larger lower and smaller upper coordinate per axis; disjoint boxes yield a
			// negative size on the separating axis rather than an empty box.
			return new BoxFloat(
				Math.Max(Lower.X, box.Lower.X), Math.Max(Lower.Y, box.Lower.Y), Math.Max(Lower.Z, box.Lower.Z),
				Math.Min(Upper.X, box.Upper.X), Math.Min(Upper.Y, box.Upper.Y), Math.Min(Upper.Z, box.Upper.Z));
		}
	}

	/// <summary>
	/// In TiledDataTransformation the upper corner of a BoxInt volume is one past the last plane,
	/// as the Planes.Max()+1 there shows.
	/// </summary>
	public class BoxInt
	{
		// The two defining points:
		public TripletInt Lower { get; private set; }
		public TripletInt Upper { get; private set; }

		// Derived members:
		public int CenterX { get { return Lower.X + Width/2; } }
		/// <summary>
		/// Centers use integer division, which truncates toward zero: Lower.X 1 and Upper.X 4 give
		/// width 3 and center 1+1 = 2.
		/// </summary>
		public int CenterY { get { return Lower.Y + Height/2; } }
		public int CenterZ { get { return Lower.Z + Depth / 2; } }

		public int Width  { get { return Upper.X - Lower.X; } }
		public int Height { get { return Upper.Y - Lower.Y; } }
		public int Depth  { get { return Upper.Z - Lower.Z; } }

		//
		// constructors and methods:
		public BoxInt()
		{ Lower = new TripletInt(); Upper = new TripletInt(); }

		public BoxInt(int x1, int y1, int z1, int x2, int y2, int z2)
		{ Lower = new TripletInt(x1, y1, z1); Upper = new TripletInt(x2, y2, z2); }

		public BoxInt(TripletInt pointLeftTopFront, TripletInt pointRightBottomBack)
		{ Lower = pointLeftTopFront; Upper = pointRightBottomBack; }

		public BoxInt clone()
		{ return new BoxInt(Lower.X, Lower.Y, Lower.Z, Upper.X, Upper.Y, Upper.Z); }

		//
		// Box modifiers
		//
		public BoxInt Expand(int border)
		{ return new BoxInt(Lower.X - border, Lower.Y - border, Lower.Z - border, 
								Upper.X + border, Upper.Y + border, Upper.Z + border); }

		//
		// Operations:
		//
		public BoxInt Intersection(BoxInt box)
		{
			// E.g. x spans 0..2 and 5..8 intersect to Lower.X 5 and Upper.X 2, width -3, so
			// callers must check the sizes before using the result.
			return new BoxInt(
				Math.Max(Lower.X, box.Lower.X), Math.Max(Lower.Y, box.Lower.Y), Math.Max(Lower.Z, box.Lower.Z),
				Math.Min(Upper.X, box.Upper.X), Math.Min(Upper.Y, box.Upper.Y), Math.Min(Upper.Z, box.Upper.Z));
		}
	}
}
