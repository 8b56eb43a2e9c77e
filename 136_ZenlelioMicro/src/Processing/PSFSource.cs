/*
 * Lists PSF sources, scalar or vectorial theory, external input or estimation, numbered implicitly
 * from zero with Other first.
 */
using System.Text.Json.Serialization;

using Zenlelio.Micro.Reflection;

#pragma warning disable 1591 // Missing XML comment for publicly visible type or member

namespace Zenlelio.Micro.Processing;

[LocalizedEnum(GroupKey = "PSFSource", ResourcesType = typeof(Imaging.Resources.ResourceStrings))]
public enum PsfSource
{
	Other,
	ScalarTheory,
	VectorialTheory,
	External,
	Estimated
}
