/*
 * Gives the carrier position name for a block index.
 */
namespace Zenlelio.Micro.Imaging
{
	public interface IMultiCarrierInfoForClient
	{
		string ProvideCurrentCarrierPositionName(int blockIndex);
	}
}
