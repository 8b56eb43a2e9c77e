namespace calnera.analysisoperations.distance
{
	/// <summary>
	/// Defines the names of the shapes used for distance calculations.
	/// </summary>
	public static class DistanceShape
	{
		/// <summary>
		/// The "BoundingBox" shape.
		/// </summary>
		public const string BoundingBox = "BoundingBox";

		/// <summary>
		/// The "BoundingBoxCenter" shape.
		/// </summary>
		public const string BoundingBoxCenter = "BoundingBoxCenter";

		/// <summary>
		/// The "Geometry" shape.
		/// </summary>
		public const string Geometry = "Geometry";

		/// <summary>
		/// The "GeometryCenter" shape.
		/// </summary>
		public const string GeometryCenter = "GeometryCenter";
	}
}
