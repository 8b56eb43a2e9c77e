/*
 * A feature wrapping a single double. Every index returns that value or its invariant-culture
 * text, and an Int64 read throws for any index.
 */
namespace calnera.objectstore.features.impl;

public record DoubleValueFeature : IFeature
{
	public double Value { get; init; }

	public DoubleValueFeature(double Value)
	{
		this.Value = Value;
	}

	public double GetDoubleValue(int index)
	{
		return Value;
	}

	public long? GetInt64Value(int index)
	{
		throw new System.ArgumentOutOfRangeException(nameof(index));
	}

	public string GetStringValue(int index)
	{
		return Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
	}

	public void Deconstruct(out double Value)
	{
		Value = this.Value;
	}
}
