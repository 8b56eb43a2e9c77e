using System.ComponentModel.DataAnnotations;
using calnera.objectstore.attributes;

namespace calnera.objectstore
{
	/// <summary>
	/// A geometry defining an object representing a track.
	/// </summary>
	public class TrackObject : ParentObject
	{
		#region PropertyMehode
		/// <summary>
		/// The numeric type id representing the object type in the database.
		/// </summary>
		public override byte NumericTypeId
		{
			get
			{
				// Type id stored in the database for tracks.
				return 0x28;
			}
		}
		#endregion

		public virtual TrackLayout Layout
		{
			get; set;
		}
	}
}
