/*
 * Flag set in which ModifyLossyData includes ModifyImageData, and ModifyAllEvenLossy combines
 * every flag.
 */
using System;

namespace imagecore.interop
{
	[Flags]
	public enum OpenMode
	{
		ReadOnly = 0,
		ModifyImageData = 1,
		ModifyLossyData = 3,
		ModifyMetaData = 4,
		ModifyAnnotations = 8,
		ModifyStructure = 0x10,
		ModifyAllExceptLossy = 0x1D,
		ModifyAllEvenLossy = 0x1F
	}
}
