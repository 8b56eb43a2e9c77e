/*
 * Names PSF dimensionality: Other, a transverse section, two axial sections and a full 3D case,
 * numbered implicitly from zero.
 */
using System.Text.Json.Serialization;

using Zenlelio.Micro.Reflection;

#pragma warning disable 1591 // Missing XML comment for publicly visible type or member

namespace Zenlelio.Micro.Processing;

[LocalizedEnum(GroupKey = "PSFDimension", ResourcesType = typeof(Imaging.Resources.ResourceStrings))]
public enum PsfDimension
{
	Other,
	TransverseSection,
	AxialXZSection,
	AxialZYSection,
	ThreeDimensional,
}
