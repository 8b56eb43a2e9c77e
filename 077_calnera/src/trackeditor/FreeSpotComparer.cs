/*
 * Orders sections so that null or spot-less ones come first; other sections are compared by their
 * first spots using Spot.CompareByFrameThenId.
 */
namespace calnera.trackeditor;

internal class FreeSpotComparer : IComparer<Section>
{
	public static FreeSpotComparer Instance = new FreeSpotComparer();

	public int Compare(Section a, Section b)
	{
		 bool aEmpty = a == null || a.Spots == null || a.Spots.Length == 0;
		 bool bEmpty = b == null || b.Spots == null || b.Spots.Length == 0;
		 return aEmpty ? (bEmpty ? 0 : -1) : 
				bEmpty ? 1 : 
				   Spot.CompareByFrameThenId(a.Spots[0], b.Spots[0]);
	}
}
