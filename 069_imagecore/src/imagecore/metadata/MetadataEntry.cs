using System.Drawing;

namespace imagecore.metadata
{
	/// <summary>
	/// Where in the image a metadata entry belongs: a scope, planes, frames, a channel and an xy
	/// rectangle. Unset parts leave the entry valid everywhere in that dimension.
	/// </summary>
	public class MetadataRegion
	{
		public string ScopeId { get; set; }

		public int Z1 { get; private set; }
		public int Z2 { get; private set; }
		public bool HasPlanes { get; private set; }

		public int T1 { get; private set; }
		public int T2 { get; private set; }
		public bool HasTimepoints { get; private set; }

		public int? Channel { get; set; }

		public Rectangle? Bounds { get; set; }

		public void SetPlanes(int z1, int z2)
		{
			Z1 = z1;
			Z2 = z2;
			HasPlanes = true;
		}

		public void SetTimepoints(int t1, int t2)
		{
			T1 = t1;
			T2 = t2;
			HasTimepoints = true;
		}
	}

	/// <summary>
	/// A metadata entry of an image stack: a name, a text value and tags, optionally bound to a
	/// region of the image. Id 0 marks an entry not yet stored.
	/// </summary>
	public class MetadataEntry
	{
		public const long INVALID_ID = 0; // the id of an entry not yet stored (callers in 009, 047, 063)

		public long Id { get; set; }

		public string Name { get; set; }

		public string StringValue { get; set; }

		public string[] Tags { get; set; }

		public MetadataRegion Region { get; set; }

		/// <summary>The parts loaded from the store.</summary>
		public MetadataEntryParts Parts { get; set; } = MetadataEntryParts.All;
	}

	/// <summary>
	/// Which entries a query finds (all given conditions hold) and which parts it loads.
	/// </summary>
	public class MetadataQuery
	{
		public string Name { get; set; }

		public string Tag { get; set; }

		public string ScopeId { get; set; }

		/// <summary>Leaves out the program's internal entries (tagged MetadataTags.Internal).</summary>
		public bool ExcludeInternal { get; set; }

		public MetadataEntryParts Parts { get; set; } = MetadataEntryParts.Basic;
	}

	public static class MetadataStoreExtensions
	{
		/// <summary>The first entry the query finds, or null.</summary>
		public static MetadataEntry QueryFirst(this IMetadataStore store, MetadataQuery query)
		{
			var result = store.Query(query, 1);
			return result.Length > 0 ? result[0] : null;
		}
	}
}
