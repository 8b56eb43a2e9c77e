/*
 * Holds whether an object touches a frame border and what fraction of the frame it overlaps, with
 * hand-written index accessors instead of a generated one. Index 0 is the touched flag and index 1
 * is the fraction.
 */
using System;
using System.Globalization;
using calnera.objectstore.features;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.featureprovider;

public class IsFrameTouchedFeature : IFeature {
	public bool IsFrameTouchedValue { get; init; }

	[UnitlessFeatureMember("Is Frame Touched", 0)]
	public int IsFrameTouched { get { return this.IsFrameTouchedValue ? 1 : 0; } }

	[UnitlessFeatureMember("Percentage of Frame", 1, ValueDataType.Double)]
	public double PercentageOfFrame { get; init; }

	/// <summary>
	/// Only index 0 has an integer form. Index 1 falls to the exception.
	/// </summary>
	public long? GetInt64Value(int index) {
		switch (index) {
			case 0:
				return this.IsFrameTouched;

			default:
				throw new ArgumentOutOfRangeException(nameof(index));
		}
	}

	public double GetDoubleValue(int index) {
		switch (index) {
			case 0:
				return this.IsFrameTouched;

			case 1:
				return this.PercentageOfFrame;

			default:
				throw new ArgumentOutOfRangeException(nameof(index));
		}
	}

	public string GetStringValue(int index) {
		switch (index) {
			case 0:
				// The string form of index 0 is the bool text, not 0 or 1.
				return this.IsFrameTouchedValue.ToString(CultureInfo.InvariantCulture);

			case 1:
				return this.PercentageOfFrame.ToString(CultureInfo.InvariantCulture);

			default:
				throw new ArgumentOutOfRangeException(nameof(index));
		}
	}
}
