/*
 * Orders sections by ascending LastFrame, comparing them by subtracting one frame number from the
 * other.
 */
namespace calnera.trackeditor;

internal class SortByEndFrame : IComparer<Section>
{
	public static SortByEndFrame Instance = new SortByEndFrame();

	public int Compare(Section x, Section y)
	{
		return x.LastFrame - y.LastFrame;
	}
}
