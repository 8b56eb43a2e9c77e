namespace calnera.analysisoperations.filter
{
	/// <summary>
	/// Defines the different supported feature filters.
	/// </summary>
	public enum FeatureFilterMode
	{
		/// <summary>
		/// Masks on single feature of an object.
		/// </summary>
		SingleFeature = 0,

		/// <summary>
		/// Masks on features based a mathematical expressing composed of different features of an object.
		/// </summary>
		Ratio = 1,

		/// <summary>
		/// Masks on object tags only.
		/// </summary>
		Tag = 2,

		/// <summary>
		/// Masks on object type only.
		/// </summary>
		Type = 3
	}
}
