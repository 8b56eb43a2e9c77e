/*
 * A feature record that holds an object's well name, field name and plate ID as three string
 * members, and the index in each attribute matches a case in GetStringValue.
 */
using calnera.ImageAbstraction;

namespace calnera.objectstore.features.impl;

[GenerateIndexAccessor]
public partial record WellPositionFeature : IFeature
{
	[UnitlessFeatureMember("Position", 0, ValueDataType.String)]
	public string WellName { get; init; }
	[UnitlessFeatureMember("Field", 1, ValueDataType.String)]
	public string FieldName { get; init; }
	[UnitlessFeatureMember("Plate ID", 2, ValueDataType.String)]
	public string PlateId { get; init; }

	/// <summary>
	/// No member is numeric, so both numeric getters throw for every index.
	/// </summary>
	public long? GetInt64Value(int index)
		=> throw new ArgumentOutOfRangeException(nameof(index));

	public double GetDoubleValue(int index)
		=> throw new ArgumentOutOfRangeException(nameof(index));

	public string GetStringValue(int index)
		=> index switch
		{
			0 => WellName,
			1 => FieldName,
			2 => PlateId,
			_ => throw new ArgumentOutOfRangeException(nameof(index))
		};
}
