/*
 * Typed holders for one stored feature value each, answering double, Int64 and string reads.
 * Numbers format with the invariant culture, a string value reads as NaN and 0 when asked for a
 * number, and the shared empty entry gives NaN, 0 and null.
 */
using System.Globalization;

namespace calnera.objectstore.features;

class EmptyStoredFeatureDbValue : IStoredFeatureDbValue
{
	private EmptyStoredFeatureDbValue()
	{
	}

	public double GetDoubleValue()
	{
		return double.NaN;
	}

	public long GetInt64Value()
	{
		return 0;
	}

	public string GetStringValue()
	{
		return null;
	}

	/// <summary>
	/// The private constructor makes this the only instance; LoadValue returns it for a value type
	/// it does not handle.
	/// </summary>
	public static readonly IStoredFeatureDbValue NullEntry = new EmptyStoredFeatureDbValue();
}

class StoredFeatureDbValueDouble : IStoredFeatureDbValue
{
	public readonly double Value;

	public StoredFeatureDbValueDouble(double value)
	{
		this.Value = value;
	}

	public double GetDoubleValue()
	{
		return Value;
	}

	public long GetInt64Value()
	{
		// The cast truncates toward zero, so 2.9 becomes 2 and -2.9 becomes -2.
		return (long)Value;
	}

	public string GetStringValue()
	{
		// The invariant culture makes 1.5 format as "1.5" whatever the current locale is.
		return Value.ToString(CultureInfo.InvariantCulture);
	}
}

class StoredFeatureDbValueInt32 : IStoredFeatureDbValue
{
	public readonly int Value;

	public StoredFeatureDbValueInt32(int value)
	{
		this.Value = value;
	}

	public double GetDoubleValue()
	{
		return Value;
	}

	public long GetInt64Value()
	{
		return Value;
	}

	public string GetStringValue()
	{
		return Value.ToString(CultureInfo.InvariantCulture);
	}
}

class StoredFeatureDbValueInt64 : IStoredFeatureDbValue
{
	public readonly long Value;

	public StoredFeatureDbValueInt64(long value)
	{
		this.Value = value;
	}

	public double GetDoubleValue()
	{
		return Value;
	}

	public long GetInt64Value()
	{
		return Value;
	}

	public string GetStringValue()
	{
		return Value.ToString(CultureInfo.InvariantCulture);
	}
}

class StoredFeatureDbValueString : IStoredFeatureDbValue
{
	public readonly string Value;

	public StoredFeatureDbValueString(string value)
	{
		this.Value = value;
	}

	public double GetDoubleValue()
	{
		return double.NaN;
	}

	public long GetInt64Value()
	{
		return 0;
	}

	public string GetStringValue()
	{
		return Value;
	}
}
