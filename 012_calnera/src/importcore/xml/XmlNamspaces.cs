/*
 * Holds the XML namespace string for import/export definition documents.
 */
namespace importcore.xml
{
    static class XmlNamspaces
    {
        public const string ImportExport = "http://www.calnera.com/ImportExportDefinition";
    }
}
