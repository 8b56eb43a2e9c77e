using calnera.objectstore;

namespace calnera.analysisoperations.tracking.objectIO
{
	/// <summary>
	/// The numeric type ids (StorageObject.NumericTypeId) of the objects the tracker loads: single
	/// spots (markers) and segments become nodes, tracks link their children.
	/// </summary>
	internal static class NumericObjectTypes
	{
		public const byte Cluster = ObjectTypes.Marker;
		public const byte Segment = ObjectTypes.Segment;
		public const byte Track = ObjectTypes.Track;
	}
}
