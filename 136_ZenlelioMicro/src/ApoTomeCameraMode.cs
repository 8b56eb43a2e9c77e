/*
 * Camera modes for the ApoTome, with None as the zero default.
 */
namespace Zenlelio.Micro
{
	public enum ApoTomeCameraMode
	{
		None = 0,
		Widefield = 1,
		Sectioned = 2,
		FocusCalibration = 3,
		PhaseCalibration = 4
	}
}
