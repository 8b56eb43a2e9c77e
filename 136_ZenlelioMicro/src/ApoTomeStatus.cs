/*
 * ApoTome status codes, localized for display through the attribute without a group key, unlike
 * ApoTomeGrid. Undefined is the zero default; Calibrated (17) lies between other codes, so no
 * numeric cutoff separates it from them.
 */
using global::Zenlelio.Micro.Imaging.Resources;
using global::Zenlelio.Micro.Resources;

namespace Zenlelio.Micro
{
	[global::Zenlelio.Micro.Reflection.LocalizedEnumAttribute()]
	public enum ApoTomeStatus
	{
		Undefined = 0,
		UnknownDeviceError = 1,
		SliderDeviceMissing = 2,
		GridChangerDeviceMissing = 3,
		PhaseDeviceMissing = 4,
		FocusDeviceMissing = 5,
		MicroscopeDeviceMissing = 6,
		ObjectiveDeviceMissing = 7,
		ReflectorDeviceMissing = 8,
		OptovarDeviceMissing = 9,
		CameraMissig = 10,
		MicroscopeWrong = 11,
		ObjectiveWrong = 12,
		CameraNotSelected = 13,
		NotCalibrated = 14,
		SliderNotLocked = 15,
		Busy = 16,
		Calibrated = 17,
		UnsupportedCameraAdapter = 18,
		UnsupportedOptovar = 19,
		GridUndefined = 20,
		GridNotConfigured = 21,
		ObjectiveUnsupported = 22,
		FixedDataError = 23,
		RecommendedGridUndefined = 24
	}
}
