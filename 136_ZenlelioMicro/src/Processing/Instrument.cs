/*
 * Enumerates microscope instrument kinds numbered implicitly from zero in declaration order, so
 * Other is 0 and SEMMicroscope is 14; inserting a member shifts every later value.
 */
using System.Text.Json.Serialization;

using Zenlelio.Micro.Reflection;

#pragma warning disable 1591 // Missing XML comment for publicly visible type or member

namespace Zenlelio.Micro.Processing;

[LocalizedEnum(GroupKey = "Instrument", ResourcesType = typeof(Imaging.Resources.ResourceStrings))]
public enum Instrument
{
	Other,
	ConventionalMicroscope,
	ConfocalMicroscope,
	SIMMicroscope,
	SPIMMicroscope,
	FourPiMicroscope,
	DICMicroscope,
	WavefrontCodedMicroscope,
	AiryScanMicroscope,
	MultiModalMicroscope,
	AIMMicroscope,
	SimSrMicroscope,
	LightFieldMicroscope,
	LocalizationMicroscope,
	SEMMicroscope
}
