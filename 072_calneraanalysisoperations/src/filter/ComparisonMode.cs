namespace calnera.analysisoperations.filter
{
	/// <summary>
	/// Defines the comparison operators of the filter.
	/// </summary>
	public enum ComparisonMode
	{
		/// <summary>
		/// No operator is selected.
		/// </summary>
		None = 0x0000,

		/// <summary>
		/// the value of the feature needs to be greater than defined 'Greater Then' value.
		/// </summary>
		GreatherThan = 0x0001,

		/// <summary>
		/// the feature value of the object must be greater or equal than the defined 'Greater Equal Than' value.
		/// </summary>
		GreaterEqualThan = 0x0002,

		/// <summary>
		/// the feature value of the object must equal the 'Equal to' value.
		/// </summary>
		EqualTo = 0x0003,

		/// <summary>
		/// the feature value of the object must be less or equal than the defined 'Less Equal Than' value.
		/// </summary>
		LessEqualThan = 0x0004,

		/// <summary>
		/// the value of the feature needs to be less than defined 'Less Then' value.
		/// </summary>
		LessThan = 0x0005,

		/// <summary>
		/// the value of the feature needs to be within the defined 'Minimum' and 'Maximum' range value.
		/// </summary>
		InRange = 0x0006,

		/// <summary>
		/// the feature value must be not within the defined 'Minimum' and 'Maximum' range value.
		/// </summary>
		NotInRange = 0x0007
	}
}
