/*
 * Holds the 3D oriented bounding box of one object: three side lengths, an angle in each of the
 * XY, XZ and YZ planes, and a center. The volume is derived from the sides, and the attribute
 * indices 0 to 9 follow declaration order.
 */
using calnera.objectstore.features;
using System;

namespace calnera.objectstore.featureprovider
{
	[GenerateIndexAccessor]
	public partial record Oriented3DBoundingBoxFeature : IFeature
	{
		[LengthFeatureMember("Short Side", 0)]
		public double ShortSide { get; init; }

		[LengthFeatureMember("Middle Side", 1)]
		public double MiddleSide { get; init; }

		[LengthFeatureMember("Long Side", 2)]
		public double LongSide { get; init; }

		[UnitlessFeatureMember("Angle XY", 3, ValueDataType.Double)]
		public double AngleXY { get; init; }

		[UnitlessFeatureMember("Angle XZ", 4, ValueDataType.Double)]
		public double AngleXZ { get; init; }

		[UnitlessFeatureMember("Angle YZ", 5, ValueDataType.Double)]
		public double AngleYZ { get; init; }

		[LengthFeatureMember("Center X", 6)]
		public double CenterX { get; init; }

		[LengthFeatureMember("Center Y", 7)]
		public double CenterY { get; init; }

		[LengthFeatureMember("Center Z", 8)]
		public double CenterZ { get; init; }

		/// <summary>
		/// Volume is not stored, so a copy made with a changed side reports a matching volume.
		/// </summary>
		[VolumeFeatureMember("Volume", 9)]
		public double Volume => LongSide * MiddleSide * ShortSide;
	}
}
