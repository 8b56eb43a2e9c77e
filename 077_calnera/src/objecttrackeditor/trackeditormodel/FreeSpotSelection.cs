/*
 * Holds an optional object type, a tag list and an all-tags flag.
 */
namespace calnera.objecttrackeditor.trackeditormodel
{
	public class FreeSpotSelection
	{
		public int? ObjectType { get; set; }
		public string[] Tags { get; set; }
		public bool AllTags { get; set; }
	}
}
