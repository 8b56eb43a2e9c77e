/*
 * Purposes a graphic layer serves, localized under GraphicsLayerUsage. Values run 0 to 22 without
 * gaps; AutoFocus is 0, so an unset usage reads as AutoFocus, not as a neutral value.
 */
using global::Zenlelio.Micro.Resources;

namespace Zenlelio.Micro.Graphics
{
	[global::Zenlelio.Micro.Reflection.LocalizedEnumAttribute(GroupKey="GraphicsLayerUsage")]
	public enum GraphicLayerUsage
	{
		AutoFocus = 0,
		Acquisition = 1,
		AcquisitionHistory = 2,
		Selection = 3,
		Annotation = 4,
		AutoMeasure = 5,
		Preview = 6,
		Group = 7,
		Linescan = 8,
		TopoProfile = 9,
		TopoIsoline = 10,
		MeanOfRois = 11,
		Temp = 12,
		Crop = 13,
		StageMarks = 14,
		Positions = 15,
		Stage = 16,
		ExperimentRegions = 17,
		InteractiveBleaching = 18,
		BleachingHistory = 19,
		AutofocusPreview = 20,
		Edit = 21,
		Shapes = 22
	}
}
