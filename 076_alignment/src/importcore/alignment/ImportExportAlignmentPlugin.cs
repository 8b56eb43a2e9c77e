/*
 * Connects alignment to the import/export framework: the plugin returns itself for any extension
 * point id and registers a single alignment operator descriptor when the registry asks for
 * operations.
 */
using calnera.browser.importexport;
using calnera.browser.runtime;

namespace importcore.alignment
{
    public class ImportExportAlignmentPlugin : IPlugin, IImportExportExtension
    {
        object IPlugin.getExtensionObject(string extensionPointId)
        {
            return this;
        }

        void IImportExportExtension.registerImportExportOperations(ImportExportRegistry importExportRegistry)
        {
            // Register import-operations
            importExportRegistry.registerOperation(new AlignmentOperatorDescriptor());
        }
    }
}
