using System;

namespace calnera.trackeditor
{
	/// <summary>
	/// Class to unique identify a spot within a track, can be <c> null </c> 
	/// </summary>
	public class SpotEntry : IEquatable<SpotEntry>
	{
		//to find the spot a track and a section are necessary

		//for performance rather than property
		public Spot Spot;
		public Section Section;
		public Track Track;

		/// <summary>
		/// Members are compared by reference through ==. Spot and Section do not overload the
		/// operator, so Spot.Equals by Id is not used here.
		/// </summary>
		public bool Equals (SpotEntry other) {
			if (other is null)
				return false;

			return Spot == other.Spot && Section == other.Section && Track == other.Track;
		}

		public override bool Equals (object obj) {

			if (obj is not SpotEntry other)
				return false;

			return Spot == other.Spot && Section == other.Section && Track == other.Track;
		}

		/// <summary>
		/// Throws if any member is null, so entries with a null spot cannot be hashed.
		/// </summary>
		public override int GetHashCode () {
			return Spot.GetHashCode () + Section.GetHashCode () + Track.GetHashCode ();
		}

		public SpotEntry () {

		}
	}
}
