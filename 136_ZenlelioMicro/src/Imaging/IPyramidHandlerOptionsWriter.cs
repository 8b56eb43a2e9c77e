/*
 * Sets pyramid limits or enablement, resets defaults, and saves to options.
 */
namespace Zenlelio.Micro.Imaging
{
	public interface IPyramidHandlerOptionsWriter
	{
		void SetNewLimits(int newLowerLimitPixelSide, int newLowerLimitTileCount);

		void SetIsEnabled(bool isEnabled);

		void ResetToDefault();

		void SaveCurrentValuesToOptions();
	}
}
