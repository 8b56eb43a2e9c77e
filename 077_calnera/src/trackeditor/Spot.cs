using System;
using calnera.objectstore;

#region Spot

namespace calnera.trackeditor
{
	public class Spot : IComparable<Spot>
	{
		/// <summary>
		/// Gets the identifier, which is uniqe within the whole track configuration/track definition.
		/// </summary>
		/// <value>The identifier.</value>
		public long Id { get; private set; }

		/// <summary>
		/// Gets or sets the frame.
		/// </summary>
		/// <value>The frame.</value>
		public int Frame { get; set; }

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the center point.
		/// </summary>
		/// <value>The center point.</value>
		public calnera.objectstore.geometry.Point3DD CenterPoint { get; set; }

		/// <summary>
		/// Gets the X coordinate of the CenterPoint.
		/// </summary>
		public double X { get { return CenterPoint.X; } }

		/// <summary>
		/// Gets the Y coordinate of the CenterPoint.
		/// </summary>
		public double Y { get { return CenterPoint.Y; } }

		/// <summary>
		/// Gets the Z coordinate of the CenterPoint.
		/// </summary>
		public double Z { get { return CenterPoint.Z; } }

		public Spot(long id) {
			Id = id;
		}

        public Spot(long id, int frame, string name, double x, double y, double z)
        {
            Id = id;
			Frame = frame;
			Name = name;
			CenterPoint = new calnera.objectstore.geometry.Point3DD(x, y, z);
		}

		public Spot(long id, int frame, string name, calnera.objectstore.geometry.Point3DD point) {

			Id = id;
			Frame = frame;
			Name = name;
			CenterPoint = point;
		}

        #region Create ObjectStore Spot data type
        internal TrackSpot ToTrackSpot() {
			TrackSpot trackSpot = new TrackSpot() {
				Id = Id,
				X = X,
				Y = Y,
				Z = Z,
				T = Frame,
			};

			return trackSpot;
		}

        #endregion

        #region Support
        public override string ToString() {
			return string.Format("{{Id={0}, Time Point={1}}}", Id, Frame);
		}

		/// <summary>
		/// A null argument sorts first. Two nulls compare as -1, not 0.
		/// </summary>
		public static int CompareByFrame(Spot a, Spot b) {
			if (a == null)
				return -1;
			if (b == null)
				return 1;

			return a.Frame.CompareTo(b.Frame);
		}

		public static int CompareByFrameThenId(Spot a, Spot b) {
			if (a == null)
				return -1;
			if (b == null)
				return 1;

			int ret = a.Frame.CompareTo(b.Frame);
			if (ret == 0) {
				ret = a.Id.CompareTo(b.Id);
			}
			return ret;
		}

		public int CompareTo(Spot other) {
			return Spot.CompareByFrameThenId(this, other);
		}

		/// <summary>
		/// Linear interpolation, with t = 0 at this spot's frame and t = 1 at the other's. For
		/// example, frames 10 and 20 at frame 15 give the midpoint. Equal frames divide by zero,
		/// which yields NaN or infinity.
		/// </summary>
		public calnera.objectstore.geometry.Point3DD Interpolate(Spot spot, int frame) {
			double t = (frame - this.Frame) / (double)(spot.Frame - this.Frame);
			return new calnera.objectstore.geometry.Point3DD(
				this.X + t * (spot.X - this.X),
				this.Y + t * (spot.Y - this.Y),
				this.Z + t * (spot.Z - this.Z));
		}

		/// <summary>
		/// Identity is by Id alone, so spots with equal Ids are equal whatever their frame or
		/// position.
		/// </summary>
		public override bool Equals(object obj) {
			Spot other = obj as Spot;
			return other != null && Id == other.Id;
		}

		public override int GetHashCode() {
			return (int)Id;
		}
        #endregion
    }
}
#endregion
