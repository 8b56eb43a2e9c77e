/*
 * Lets an extension register its import/export operations with a given registry.
 */
namespace calnera.browser.importexport
{
    public interface IImportExportExtension
    {
        void registerImportExportOperations(ImportExportRegistry importExportRegistry);
    }
}
