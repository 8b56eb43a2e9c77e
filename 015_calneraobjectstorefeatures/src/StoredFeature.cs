/*
 * Exposes one object's stored values by position; a null entry reads as NaN, 0 or null, depending
 * on the requested type.
 */
namespace calnera.objectstore.features;

public class StoredFeature : IFeature
{
	public readonly IStoredFeatureDbValue[] Values;

	public StoredFeature(IStoredFeatureDbValue[] values)
	{
		Values = values;
	}

	public double GetDoubleValue(int index)
	{
		return Values[index]?.GetDoubleValue() ?? double.NaN;
	}

	public long? GetInt64Value(int index)
	{
		return Values[index]?.GetInt64Value() ?? 0;
	}

	public string GetStringValue(int index)
	{
		return Values[index]?.GetStringValue() ?? null;
	}
}
