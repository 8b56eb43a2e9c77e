using System.Text.Json;

using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing;

/// <summary>
/// Type of the DFT window.
/// </summary>
[LocalizedEnum(GroupKey = "DftWindowMode")]
public enum DftWindowMode
{
	/// <summary>
	/// Implicit numbering from zero; reordering changes the persisted value of each window type.
	/// </summary>
	Rectangular,
	Parzen,
	Welch,
	Hamming,
	Blackman
}
