/*
 * Byte-sized render flags; the only member is zero.
 */
namespace Zenlelio.Micro.Imaging
{
	public enum DataChangedDxRenderSpecificArgsFlags : byte
	{
		ConsiderSubBlocksInAllPyramidLayers = 0
	}
}
