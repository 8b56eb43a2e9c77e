/*
 * Holds one stored value's name, unit name and data type.
 */
namespace calnera.objectstore.features;

public record StoredFeatureParameterValue
{
	public string Name { get; set; }
	public string Unit { get; set; }
	public ValueDataType DataType { get; set; }
}
