/*
 * Describes an integer pixel box by inclusive corners on three axes and derives sizes, centres, an
 * XY area and a volume from them. Each member carries a fixed accessor index: the stored corners
 * use 0–5 and the derived values use 6–13.
 */
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider;

[GenerateIndexAccessor]
public partial record BoundingBoxPixelFeature
{
	[UnitlessFeatureMember(0, ValueDataType.Int)]
	public int X1 { get; init; }

	[UnitlessFeatureMember(1, ValueDataType.Int)]
	public int X2 { get; init; }

	[UnitlessFeatureMember(2, ValueDataType.Int)]
	public int Y1 { get; init; }

	[UnitlessFeatureMember(3, ValueDataType.Int)]
	public int Y2 { get; init; }

	[UnitlessFeatureMember(4, ValueDataType.Int)]
	public int Z1 { get; init; }

	[UnitlessFeatureMember(5, ValueDataType.Int)]
	public int Z2 { get; init; }

	/// <summary>
	/// Inclusive bounds add one: X1 = 2 and X2 = 5 cover 4 pixels, and X1 = X2 gives 1.
	/// </summary>
	[UnitlessFeatureMember(6, ValueDataType.Int)]
	public int SizeX => X2 - X1 + 1;

	[UnitlessFeatureMember(7, ValueDataType.Int)]
	public int SizeY => Y2 - Y1 + 1;

	[UnitlessFeatureMember(8, ValueDataType.Int)]
	public int SizeZ => Z2 - Z1 + 1;

	[UnitlessFeatureMember(9, ValueDataType.Double)]
	public double CenterX => 0.5 * (X1 + X2);

	[UnitlessFeatureMember(10, ValueDataType.Double)]
	public double CenterY => 0.5 * (Y1 + Y2);

	[UnitlessFeatureMember(11, ValueDataType.Double)]
	public double CenterZ => 0.5 * (Z1 + Z2);

	/// <summary>
	/// Casting before multiplying keeps the product in 64 bits, since 100000 × 100000 = 10^10 would
	/// not fit an int.
	/// </summary>
	[UnitlessFeatureMember(12, ValueDataType.Int)]
	public long AreaXY => (long)SizeX * SizeY;

	[UnitlessFeatureMember(13, ValueDataType.Int)]
	public long Volume => (long)SizeX * SizeY * SizeZ;
}
