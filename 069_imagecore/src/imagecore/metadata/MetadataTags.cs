/*
 * Constant tag strings for metadata, of which Internal is the only one.
 */
namespace imagecore.metadata
{
	public static class MetadataTags
	{
		public const string Internal = "$$calnera.browser.internal";
	}
}
