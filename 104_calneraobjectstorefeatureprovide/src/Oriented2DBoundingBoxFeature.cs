/*
 * Holds the 2D oriented bounding box of one object: stored side lengths, angle and center, plus
 * area and side ratio computed from the sides on each read. The attribute indices run 0 to 6 but
 * do not follow declaration order.
 */
using calnera.objectstore.features;
using System;

namespace calnera.objectstore.featureprovider
{
	[GenerateIndexAccessor]
	public partial record Oriented2DBoundingBoxFeature : IFeature
	{
		[LengthFeatureMember("Short Side", 0)]
		public double ShortSide { get; init; }

		[LengthFeatureMember("Long Side", 1)]
		public double LongSide { get; init; }

		[UnitlessFeatureMember("Angle", 4, ValueDataType.Double)]
		public double Angle { get; init; }
		
		[LengthFeatureMember("Center X", 5)]
		public double LengthX { get; init; }

		[LengthFeatureMember("Center Y", 6)]
		public double LengthY { get; init; }

		[AreaFeatureMember("Area", 2)]
		public double Area => LongSide * ShortSide;

		/// <summary>
		/// A zero ShortSide makes this double division give infinity, or NaN when LongSide is also
		/// zero.
		/// </summary>
		[UnitlessFeatureMember("Side Ratio", 3, ValueDataType.Double)]
		public double Ratio => LongSide / ShortSide;
	}
}
