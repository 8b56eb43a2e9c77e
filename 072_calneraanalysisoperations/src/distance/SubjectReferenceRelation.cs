namespace calnera.analysisoperations.distance
{
	/// <summary>
	/// Defines the relationship between the objects in the column `Subject` and `Reference`.
	/// </summary>
	public enum SubjectReferenceRelation
	{
		/// <summary>
		/// Subjects are not related.
		/// </summary>
		None = 0,

		/// <summary>
		/// Subjects are related as parent.
		/// </summary>
		Parent = 1,

		/// <summary>
		/// Subjects are related as siblings.
		/// </summary>
		Sibling = 2,
	}
}
