using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore
{
	/// <summary>
	/// A helper class for creating new track layouts.
	/// </summary>
	public static class TrackLayoutFactory
	{
		/// <summary>
		/// Creates an empty track layout.
		/// </summary>
		/// <returns>An empty track layout</returns>
		public static TrackLayout Empty()
		{
			TrackLayout result = new TrackLayout();
			result.InternalUpdate(null, null);
			return result;
		}

		/// <summary>
		/// Creates a track layout with the specified spots and center type.
		/// </summary>
		/// <param name="spots">The spots</param>
		/// <param name="centerType">The center type defaults to "Center of Bounding Box"</param>
		/// <param name="centerChannel">The center channel defaults to 0</param>
		/// <returns>A new track layout</returns>
		public static TrackLayout Default(TrackSpot[] spots, TrackCenterType centerType = TrackCenterType.CenterOfBoundingBox, int centerChannel = 0)
		{
			// The property setters decode empty data first, so this starts from empty lists.
			var result = new TrackLayout
			{
				CenterType = centerType,
				CenterChannel = centerChannel
			};
			result.AddSection(spots);
			result.Connections = new List<TrackConnection>();
			return result;
		}

		public static TrackLayout Default(IEnumerable<StorageObject> objects)
		{
			// Each spot sits at the center of its object's bounds, at the object's first time
			// point. A null object sequence gives a single section with no spots.
			return Default(objects?.Select(x => new TrackSpot
								 {
									 Id = x.Id,
									 X = 0.5 * (x.Bounds.X1 + x.Bounds.X2),
									 Y = 0.5 * (x.Bounds.Y1 + x.Bounds.Y2),
									 Z = 0.5 * (x.Bounds.Z1 + x.Bounds.Z2),
									 T = x.Bounds.T1
								 }).ToArray() ?? Array.Empty<TrackSpot>());
		}
		/// <summary>
		/// Spot ids missing from the mapping become 0. Spots are changed in place through the Spots
		/// array.
		/// </summary>
		public static void Translate(TrackLayout layout, IDictionary<long, long> mapping)
		{
			foreach (var section in layout.Sections)
			{
				var spots = section.Spots;
				for (int i = 0; i < spots.Length; i++)
				{
					if (!mapping.TryGetValue(spots[i].Id, out long newId))
					{
						newId = 0;
					}
					spots[i].Id = newId;
				}
			}
			layout.Invalidate(); // necessary, otherwise the serialized data will not be rebuilt
		}
	}
}
