/*
 * Gives the current carrier position name, without a block index.
 */
namespace Zenlelio.Micro.Imaging
{
	public interface IMultiCarrierInfoForService
	{
		string ProvideCurrentCarrierPositionName();
	}
}
