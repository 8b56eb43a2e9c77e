/*
 * Declares a comparable, read-only well plate: its size, counts, wells and lookups by position or
 * image id.
 */
using System.Collections.Generic;

namespace calnera.ImageAbstraction
{
	public interface IWellPlateDescriptor : System.IEquatable<IWellPlateDescriptor>
	{
		int SampleCount { get; }
		IEnumerable<WellDescriptor> Wells { get; }
		WellSize Size { get; }
		int FieldCount { get; }
		WellDescriptor GetWell(WellPos pos);
		WellDescriptor GetWell(string imageId);
		WritableWellPlateDescriptor Clone();
	}
}
