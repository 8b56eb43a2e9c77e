using System;

namespace imagecore.metadata
{
	[Flags]
	public enum MetadataEntryParts
	{
		/// <summary>
		/// Basic is zero, so it is implied in every combination.
		/// </summary>
		Basic = 0,
		Value = 1,
		Tags = 2,
		Region = 4,
		All = 7,
		/// <summary>
		/// Parts of an entry without its region (value and tags).
		/// </summary>
		Global = Value | Tags
	}
}
