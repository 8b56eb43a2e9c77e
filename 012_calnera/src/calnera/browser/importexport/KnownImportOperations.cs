/*
 * Supplies two fixed operation identifier strings as read-only static properties.
 */
namespace calnera.browser.importexport
{
    public static class KnownImportOperations
    {
        public static string TileSorterSetup
        {
            get { return "calnera.browser.importexport.TileSorterSetup"; }
        }

        public static string TileScope
        {
            get { return "calnera.browser.importexport.TileScope"; }
        }
    }
}
