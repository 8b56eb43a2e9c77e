/*
 * Flags for PSF and transfer-function representations: bits 0 to 5 for the types, Polar on bit 8
 * (256), Other as zero.
 */
using System;

using Zenlelio.Micro.Reflection;

#pragma warning disable 1591 // Missing XML comment for publicly visible type or member

namespace Zenlelio.Micro.Processing;

[Flags]
[LocalizedEnum(GroupKey = "PSFType", ResourcesType = typeof(Imaging.Resources.ResourceStrings))]
public enum PsfTypes
{
	Other = 0,
	PSF = 1 << 0,
	OTF = 1 << 1,
	SliceOTF = 1 << 2,
	APSF = 1 << 3,
	CTF = 1 << 4,
	SliceCTF = 1 << 5,
	Polar = 1 << 8,
}
