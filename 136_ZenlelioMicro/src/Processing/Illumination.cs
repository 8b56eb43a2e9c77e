/*
 * Lists illumination kinds, implicitly numbered from zero with Other first, tagged LocalizedEnum
 * with group Illumination and ResourceStrings.
 */
using System.Text.Json.Serialization;

using Zenlelio.Micro.Reflection;

#pragma warning disable 1591 // Missing XML comment for publicly visible type or member

namespace Zenlelio.Micro.Processing;

[LocalizedEnum(GroupKey = "Illumination", ResourcesType = typeof(Imaging.Resources.ResourceStrings))]
public enum Illumination
{
	Other,
	Reflected,
	Transmitted,
	EpiFluorescent,
	MultiPhoton,
	Angular,
}
