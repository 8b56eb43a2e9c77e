namespace calnera.analysisoperations.distance.details
{
	/// <summary>
	/// Defines the overlap of two surfaces.
	/// </summary>
	internal enum OverlapMode
	{
		/// <summary>
		/// There is no overlap.
		/// </summary>
		None = 0,

		/// <summary>
		/// The surfaces intersects each other.
		/// </summary>
		Intersect = 1,

		/// <summary>
		/// Surface <c>A</c> contains surface <c>B</c>.
		/// </summary>
		Contains = 2,

		/// <summary>
		/// Surface <c>B</c> contains surface <c>A</c>.
		/// </summary>
		IsContained = 3,
	}
}
