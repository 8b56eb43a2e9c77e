namespace calnera.analysisoperations.tracking
{
	/// <summary>
	/// Defines which centroid will be used for the track.
	/// </summary>
	public enum CentroidStyle
	{
		/// <summary>
		/// The centroid of the bounding box of the object will be used.
		/// </summary>
		Bounds = 0,

		/// <summary>
		/// The centroid the object based on it´s geometrical form (surface) will be used.
		/// </summary>
		Geometric = 1,

		/// <summary>
		/// The centroid the object based on it´s intensity position will be used.
		/// </summary>
		Intensity = 2
	}
}
