namespace calnera.analysisoperations.tracking
{
	/// <summary>
	/// Defines the derivation type of the distance for the detection of objects in follow up frames.
	/// </summary>
	public enum MotionType
	{
		/// <summary>
		/// Handles the centroid motion as pure Brownian motion.
		/// </summary>
		BrownianMotion = 0,

		/// <summary>
		/// Supports drift in a straight line.
		/// </summary>
		LinearRegression = 1,

		/// <summary>
		/// Motion within a conal angle.
		/// </summary>
		ConalAngle = 2
	}
}
