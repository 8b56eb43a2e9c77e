using System.Text.Json.Serialization;

using Zenlelio.Micro.Reflection;

#pragma warning disable 1591 // Missing XML comment for publicly visible type or member

namespace Zenlelio.Micro.Processing;

[LocalizedEnum(GroupKey = "ZStackOrientation", ResourcesType = typeof(Imaging.Resources.ResourceStrings))]
public enum ZStackOrientation
{
	/// <summary>
	/// Unknown is zero, so a default value or an unset field reads as an unknown orientation rather
	/// than as a direction.
	/// </summary>
	Unknown,

	/// <summary>
	/// Specifies a descending z-stack, e.g., from near to far from the objective.
	/// </summary>
	Descending,

	/// <summary>
	/// Specifies an ascending z-stack, e.g., from far to near from the objective.
	/// </summary>
	Ascending
}
