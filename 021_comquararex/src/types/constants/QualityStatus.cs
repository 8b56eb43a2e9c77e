using System;
using System.Collections.Generic;

namespace com.quararex.types.constants
{
	/// <summary>Quality of a value-time-quality sample (Java-enum style: name(), valueOf()).</summary>
	public sealed class QualityStatus : IComparable
	{
		public static readonly QualityStatus GOOD = new QualityStatus(0, "GOOD");
		public static readonly QualityStatus BAD = new QualityStatus(1, "BAD");
		public static readonly QualityStatus OUT_OF_RANGE = new QualityStatus(2, "OUT_OF_RANGE");
		public static readonly QualityStatus UNKNOWN = new QualityStatus(3, "UNKNOWN");

		public static IEnumerable<QualityStatus> values
		{
			get { yield return GOOD; yield return BAD; yield return OUT_OF_RANGE; yield return UNKNOWN; }
		}

		private readonly int _ordinal;
		private readonly string _name;

		private QualityStatus(int ordinal, string name)
		{
			_ordinal = ordinal;
			_name = name;
		}

		public string name() => _name;

		public override string ToString() => _name;

		public int CompareTo(object obj) => obj is QualityStatus other ? _ordinal.CompareTo(other._ordinal) : 1;

		/// <summary>Case-insensitive name match; an unknown name throws as in Java's Enum.valueOf.</summary>
		public static QualityStatus valueOf(string name)
		{
			foreach (var v in values)
				if (string.Equals(v._name, name, StringComparison.OrdinalIgnoreCase)) return v;
			throw new ArgumentException("No quality status " + name);
		}
	}

	/// <summary>When a property change is pushed (Java-enum style: name(), valueOf()).</summary>
	public sealed class DataChangeType
	{
		public static readonly DataChangeType ALWAYS = new DataChangeType("ALWAYS");
		public static readonly DataChangeType VALUE = new DataChangeType("VALUE");
		public static readonly DataChangeType ON = new DataChangeType("ON");
		public static readonly DataChangeType OFF = new DataChangeType("OFF");
		public static readonly DataChangeType NEVER = new DataChangeType("NEVER");

		public static IEnumerable<DataChangeType> values
		{
			get { yield return ALWAYS; yield return VALUE; yield return ON; yield return OFF; yield return NEVER; }
		}

		private readonly string _name;

		private DataChangeType(string name)
		{
			_name = name;
		}

		public string name() => _name;

		public override string ToString() => _name;

		/// <summary>Case-insensitive name match; an unknown name throws as in Java's Enum.valueOf.</summary>
		public static DataChangeType valueOf(string name)
		{
			foreach (var v in values)
				if (string.Equals(v._name, name, StringComparison.OrdinalIgnoreCase)) return v;
			throw new ArgumentException("No data change type " + name);
		}
	}
}
