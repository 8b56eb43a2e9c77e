/*
 * Lists normalize modes, numbered implicitly from zero: Clip 0, Auto 1, Wrap 2, ShiftClip 3,
 * Absolute 4.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing;

/// <summary>
/// Supported normalize modes.
/// </summary>
[LocalizedEnum(GroupKey = "Normalization")]
public enum NormalizeMode
{
	Clip,
	Auto,
	Wrap,
	ShiftClip,
	Absolute,
}
