/*
 * Lists pupil shapes numbered implicitly from zero; PhaseRing0 comes last, so its value is 6 while
 * PhaseRing1 is 3.
 */
using System.Text.Json.Serialization;

using Zenlelio.Micro.Reflection;

#pragma warning disable 1591 // Missing XML comment for publicly visible type or member

namespace Zenlelio.Micro.Processing;

[LocalizedEnum(GroupKey = "PupilGeometry", ResourcesType = typeof(Imaging.Resources.ResourceStrings))]
public enum PupilGeometry
{
	Other,
	Circular,
	Annular,
	PhaseRing1,
	PhaseRing2,
	PhaseRing3,
	PhaseRing0,
}
