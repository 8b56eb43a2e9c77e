/*
 * Lists image formation kinds by implicit numbering: Other 0, Coherent 1, Incoherent 2,
 * PartiallyCoherent 3, Phase 4.
 */
using System.Text.Json.Serialization;

using Zenlelio.Micro.Reflection;

#pragma warning disable 1591 // Missing XML comment for publicly visible type or member

namespace Zenlelio.Micro.Processing;

[LocalizedEnum(GroupKey = "ImageFormation", ResourcesType = typeof(Imaging.Resources.ResourceStrings))]
public enum ImageFormation
{
	Other,
	Coherent,
	Incoherent,
	PartiallyCoherent,
	Phase,
}
