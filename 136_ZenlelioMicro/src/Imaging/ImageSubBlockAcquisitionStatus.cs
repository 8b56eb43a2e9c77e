/*
 * Sub-block acquisition status: Final (0) or Preview (1).
 */
namespace Zenlelio.Micro.Imaging
{
	public enum ImageSubBlockAcquisitionStatus
	{
		Final = 0,
		Preview = 1
	}
}
