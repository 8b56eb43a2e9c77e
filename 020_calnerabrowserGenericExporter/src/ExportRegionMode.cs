/*
 * Enumerates three export region modes; ImageSet, being first, is the default value.
 */
namespace calnera.browser.GenericExporter
{
    internal enum ExportRegionMode
    {
        ImageSet,
        CurrentPlane,
        Custom
    }
}
