/*
 * Flags for where graphic layers come from, combinable, with no zero member.
 */
using global::System;

namespace Zenlelio.Micro.Graphics
{
	[Flags]
	public enum GraphicLayersSource
	{
		DocumentLayers = 1,
		SubsetLayer = 2,
		FixedLayer = 4
	}
}
