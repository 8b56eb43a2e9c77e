/*
 * Holds one integer count as a feature with a single member at index 0. It is readable as a 64-bit
 * integer, a double or an invariant-culture string, and any other index throws
 * ArgumentOutOfRangeException.
 */
using System;
using System.Globalization;

namespace calnera.objectstore.features.impl
{
	[GenerateIndexAccessor]
	public record ObjCountFeature : IFeature
	{
		[UnitlessFeatureMember("Count", 0, ValueDataType.Integer)]
		public long Count { get; init; }

		public long? GetInt64Value(int index)
		{
			if (index == 0)
			{
				return Count;
			}
			throw new ArgumentOutOfRangeException(nameof(index));
		}

		public double GetDoubleValue(int index)
		{
			if (index == 0)
			{
				return Count;
			}
			throw new ArgumentOutOfRangeException(nameof(index));
		}

		public string GetStringValue(int index)
		{
			if (index == 0)
			{
				return Count.ToString(CultureInfo.InvariantCulture);
			}
			throw new ArgumentOutOfRangeException(nameof(index));
		}
	}
}
