/*
 * Stores geometries per object and per plane in a plane-sorted map, and turns one plane's entries
 * into draw-tool figures. Callers fill it with Add or ReplaceGeometriesForObject, query planes and
 * object ids, then call CreatePlaneFigures. That method uses the plane's own geometries; if there
 * are none, it can interpolate from all stored planes or propose the geometries of an end plane.
 * Removing geometries can leave empty plane lists behind, so a plane key does not imply that the
 * plane has geometries.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using calnera.objectstore;
using calnera.objectstore.commands.convert;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

namespace calnera.objectstoreui.tools
{
	public class GeometryEditHelper
	{
		public class ObjectGeometry
		{
			public long ObjectId { get; }
			public Geometry Geometry { get; }

			public ObjectGeometry(long objectId, Geometry geometry)
			{
				ObjectId = objectId;
				Geometry = geometry;
			}
		}

		/// <summary>
		/// Keys are plane indices in ascending order, which CreatePlaneFigures relies on to find
		/// the first and last plane.
		/// </summary>
		private readonly SortedDictionary<int, List<ObjectGeometry>> m_geometriesPerPlane = new SortedDictionary<int, List<ObjectGeometry>>();

		/// <summary>
		/// The plane list is created on first use and then appended to, so adding the same object
		/// twice keeps both sets of geometries.
		/// </summary>
		public void Add(long objectId, int plane, params IEnumerable<Geometry> geometries)
		{
			if (!m_geometriesPerPlane.TryGetValue(plane, out var planeEntries))
			{
				planeEntries = new List<ObjectGeometry>();
				m_geometriesPerPlane[plane] = planeEntries;
			}

			foreach (var geom in geometries)
			{
				planeEntries.Add(new ObjectGeometry(objectId, geom));
			}
		}

		public IEnumerable<ObjectGeometry> GetObjectGeometriesForPlane(int plane)
		{
			if (m_geometriesPerPlane.TryGetValue(plane, out var planeEntries))
			{
				return planeEntries;
			}

			return Enumerable.Empty<ObjectGeometry>();
		}

		public void ReplaceGeometriesForObject(long objectId, int plane, IEnumerable<Geometry>? newGeometries)
		{
			RemoveGeometriesForObject(objectId, plane);

			if (newGeometries != null)
			{
				Add(objectId, plane, newGeometries);
			}
		}

		public void RemoveGeometriesForObject(long objectId, int plane)
		{
			if (!m_geometriesPerPlane.TryGetValue(plane, out var planeEntries))
			{
				return;
			}

			// Only the entries are removed; the plane key stays even when its list becomes empty,
			// so GetPlanes, PlaneCount and IsEmpty still count that plane.
			planeEntries.RemoveAll(e => e.ObjectId == objectId);
		}

		public IEnumerable<int> GetPlanes()
		{
			return m_geometriesPerPlane.Keys;
		}

		public int PlaneCount => m_geometriesPerPlane.Count;

		public IEnumerable<int> GetPlanesForObject(long objectId)
		{
			return m_geometriesPerPlane
				.Where(kvp => kvp.Value.Any(e => e.ObjectId == objectId))
				.Select(kvp => kvp.Key);
		}

		public Dictionary<long, List<Geometry>> GetGeometriesByObjectId(IEnumerable<long>? filteredByObjectIds = null)
		{
			var result = new Dictionary<long, List<Geometry>>();
			// Ids in the filter are seeded with empty lists, so an id with no geometry still
			// appears in the result; without a filter, only ids that have geometry appear.
			// Geometries are appended in ascending plane order.
			HashSet<long>? filter = filteredByObjectIds != null ? new HashSet<long>(filteredByObjectIds) : null;

			if (filter != null)
			{
				foreach (var id in filter)
				{
					result[id] = new List<Geometry>();
				}
			}

			foreach (var planeEntries in m_geometriesPerPlane.Values)
			{
				foreach (var entry in planeEntries)
				{
					if (filter != null && !filter.Contains(entry.ObjectId))
						continue;

					if (!result.TryGetValue(entry.ObjectId, out var list))
					{
						list = new List<Geometry>();
						result[entry.ObjectId] = list;
					}
					list.Add(entry.Geometry);
				}
			}

			return result;
		}

		public IEnumerable<long> GetObjectIds()
		{
			return m_geometriesPerPlane.Values
				.SelectMany(entries => entries.Select(e => e.ObjectId))
				.Distinct();
		}

		public void Clear()
		{
			m_geometriesPerPlane.Clear();
		}

		public IEnumerable<DrawToolFigure> CreatePlaneFigures(int plane, bool includeInterpolation = false, bool includeProposals = false, bool allowHoles = false)
		{
			var result = new List<DrawToolFigure>();

			FigureType figureType = FigureType.Normal;

			IEnumerable<ObjectGeometry> planeEntries = GetObjectGeometriesForPlane(plane);

			// Interpolation runs only for a plane with no entries. Every stored plane, including
			// emptied ones, is passed in, and holes are filled unless allowHoles is set.
			if (!planeEntries.Any() && includeInterpolation)
			{
				figureType = FigureType.Calculated;

				var interpolationInput = new SortedDictionary<int, ICollection<Geometry>>();

				interpolationInput = m_geometriesPerPlane.Aggregate(interpolationInput, (a, b) =>
				{
					a[b.Key] = b.Value.Select(e => e.Geometry).ToList();

					return a;
				});

				var interpolator = new GeometriesInterpolator(interpolationInput, fillInclusions: !allowHoles);
				var interpolated = interpolator.InterpolatePlane(plane, CancellationToken.None);

				// Interpolated masks carry DrawToolModel.NewObjectId as their origin instead of a
				// stored object id.
				planeEntries = interpolated.Select(mask => new ObjectGeometry(
					DrawToolModel.NewObjectId,
					new RegionMaskGeometry(mask, plane))
				)
				.ToArray();
			}

			// This branch is also reached when interpolation was requested but returned nothing.
			if (!planeEntries.Any() && includeProposals && !IsEmpty)
			{
				figureType = FigureType.Proposal;
				int lastPlane = GetPlanes().Last();
				int firstPlane = GetPlanes().First();
				// Example: with planes 3 to 7, plane 9 proposes plane 7, while plane 1, or an
				// empty plane inside the range, proposes plane 3.
				int proposalPlane = plane > lastPlane ? lastPlane : firstPlane;

				planeEntries = GetObjectGeometriesForPlane(proposalPlane);
			}

			if (planeEntries.Any())
			{
				foreach (var objGeom in planeEntries)
				{
					if (objGeom is null)
					{
						continue;
					}

					var regionMask = objGeom.Geometry.GetRegionMask();

					// Geometries with no region mask, or with an empty one, produce no figure.
					if (regionMask is null || regionMask.IsEmpty)
					{
						continue;
					}

					var figure = new DrawToolFigure(regionMask)
					{
						Type = figureType,
						Origin = objGeom.ObjectId,
					};

					result.Add(figure);
				}
			}

			return result;
		}

		/// <summary>
		/// IsEmpty is true only when no plane key exists, so a plane emptied by removal keeps it
		/// false.
		/// </summary>
		public bool IsEmpty => !m_geometriesPerPlane.Any();
	}
}
