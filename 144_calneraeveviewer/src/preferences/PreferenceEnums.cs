/*
 * Declares preference enumerations; most start at 1, so a zero default value matches no named
 * member, while SamplingQuality starts at 0.
 */
namespace calnera.eveviewer.preferences {
	internal enum OrientationCrossPosition {
		Corner = 1,
		AtAxis = 2
	}

	internal enum RenderModes {
		Mip = 1,
		Volume = 2
	}

	internal enum InputMapping {
		Qwertz = 1,
		Qwerty = 2,
		Azerty = 3
	}

	/// <summary>
	/// The values are not consecutive: None is 1, and each later step adds 5, up to 15 for High.
	/// </summary>
	public enum AccumulationProfile {
		None = 1,
		Low = 5,
		Medium = 10,
		High = 15
	}

	public enum SamplingQuality {
		VeryLow,
		Low,
		Medium,
		High,
		VeryHigh
	}
}
